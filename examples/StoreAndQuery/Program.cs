// Example: store a camera's object metadata in today's database, then search it through a query request.
using System;
using System.Collections.Generic;
using System.IO;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF.Models;
using Newtonsoft.Json;

class Program
{
    static int Main(string[] args)
    {
        // The database folder is the first argument, else a StoreAndQuery folder under the temp
        // folder; the query handler below is given the same root, so it reads what the store
        // writes.
        string root = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "StoreAndQuery");
        const string cameraId = "camera-1";
        // Trajectories start five minutes ago, in epoch milliseconds, so both fall inside the
        // ten-minute query window built below; each second point is 2000 ms after the first.
        long t0 = DateTimeOffset.UtcNow.AddMinutes(-5).ToUnixTimeMilliseconds();

        // Object metadata as the camera answers VCA/Data/DB/ObjectMeta: two people, one walks up across y=5000, one down.
        string objectMetadata = "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[" +
            "{\"ID\":\"1\",\"Type\":\"Human\",\"Attribute\":{\"Gender\":\"Male\",\"UpperColor\":[\"Red\"]}," +
            "\"Trajectory\":{\"2d_point\":{\"base\":[5000,8000],\"diff\":[[0,-6000]]},\"time\":{\"base\":" + t0 + ",\"diff\":[2000]}}}," +
            "{\"ID\":\"2\",\"Type\":\"Human\",\"Attribute\":{\"Gender\":\"Female\",\"UpperColor\":[\"Blue\"]}," +
            "\"Trajectory\":{\"2d_point\":{\"base\":[6000,2000],\"diff\":[[0,6000]]},\"time\":{\"base\":" + t0 + ",\"diff\":[2000]}}}]}";

        var store = new ObjectMetaDBHandler
        {
            DatabaseRootFolderPath = root,
            CameraInfo = new CameraInfo { Name = "Camera 1", Id = cameraId },
            PrintMessage = Console.WriteLine
        };
        // The insert runs only if creating today's database succeeds; a false from either ends the
        // program with exit code 1 before any query is made.
        if (!store.CreateTodayDatabase() || !store.InsertObjectMetadata(cameraId, objectMetadata))
            return 1;
        // The store's connection is closed before the query handler opens the same database
        // folder.
        store.CloseDatabaseConnection();

        // People crossing the line from Out to In.
        var criteria = new SearchCriteriaModel
        {
            Object = SearchCriteriaData.ObjectType.People,
            IsRuleTypeSelected = true,
            RuleType = SearchCriteriaData.RuleType.LineCrossing,
            Direction = SearchCriteriaData.Direction.OutIn,
            RulePoints = new RuleCanvasModel { PointsCount = 3, ScaledPoints = new List<List<int>> { new List<int> { 1000, 5000 }, new List<int> { 5000, 5000 }, new List<int> { 9000, 5000 } } }
        };
        // The window runs from ten minutes ago to now in UTC, which covers the trajectory times
        // set five minutes back.
        var from = DateTime.UtcNow.AddMinutes(-10);
        var to = DateTime.UtcNow;
        // The SQL text is built from the time window, the single camera and the line-crossing
        // criteria; the database name is derived from the current UTC time.
        var request = new QueryRequestData
        {
            SessionId = "example",
            CameraId = cameraId,
            Database = DatabaseUtils.GetDatabaseName(DateTime.UtcNow),
            Query = ObjectTraceTableSQLCommands.QueryDataCommandJoinThumbnailTable(from, to, new[] { cameraId }, criteria),
            BatchResultSize = 100
        };

        var query = new DBQueryRequestHandler { DatabaseFolder = root, FireResultCallback = Console.WriteLine };
        // The request is handed over as JSON, the form a query message arrives in; result rows go
        // to FireResultCallback, which prints them.
        var message = query.HandleQueryRequestMessage(JsonConvert.SerializeObject(request));
        Console.WriteLine("Query: " + message);
        // Exit code 0 only when the handler answers QueryResponseMessage.None; any other answer
        // gives 1, as does a failed store step.
        return message == QueryResponseMessage.None ? 0 : 1;
    }
}
