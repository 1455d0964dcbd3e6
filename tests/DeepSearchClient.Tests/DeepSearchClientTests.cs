/*
 * Runs the server plug-in and the client's capability background together in one process against a
 * camera served by CameraStandIn.Camera. It checks three things: the client's capability polling,
 * its message-communication query of stored object metadata, and its error on criteria that are
 * not JSON. Site first writes the camera's answer files, a host configuration with two cameras on
 * one hardware, the ini and both cameras' stored objects. Only then does it start the host and the
 * plug-ins. Through IClassFixture one Site is built before the three tests and disposed after
 * them, so they share its running plug-ins and capability dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DeepSearchClient.Background;
using DeepSearchClient.SearchAgent;
using DeepSearchClient.SearchAgent.Core;
using DeepSearchServer;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.WPF.Models;
using Newtonsoft.Json;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using Xunit;

namespace DeepSearchClient.Tests
{
    /// <summary>
    /// The server plug-in started as the recording server does, with a camera stand-in on 127.0.0.1, and the client
    /// plug-in's parts beside it in the host stand-in: message communication passes between them in-process.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Both cameras sit on one hardware, OtherCameraId on channel 1, and each gets stored
        /// objects, so the query test can show selection by camera; only CameraId has a metadata
        /// device.
        /// </summary>
        public static readonly Guid CameraId = new Guid("33333333-0000-0000-0000-0000000000c5");
        public static readonly Guid OtherCameraId = new Guid("33333333-0000-0000-0000-0000000001c5");

        /// <summary>Today 00:01 UTC: the stored objects lie in one 10-minute range of today's database.</summary>
        public static readonly DateTime T0 = DateTime.UtcNow.Date.AddMinutes(1);

        /// <summary>
        /// A new folder name per fixture keeps runs apart; it holds the camera files, host.json and
        /// the databases, and Dispose deletes it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "deepsearchclient-" + Guid.NewGuid().ToString("N"));
        private readonly IDisposable _camera;
        private readonly DeepSearchServerDefinition _server;
        private readonly List<BackgroundPlugin> _started;

        public Site()
        {
            var data = Path.Combine(_folder, "camera");
            Directory.CreateDirectory(data);
            // The capability test waits for the value 2 that the server reports for a camera
            // answering with these two features.
            File.WriteAllText(Path.Combine(data, "Capability.json"), "{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\",\"EnableAttribute\"]}");
            File.WriteAllText(Path.Combine(data, "ObjectMeta.json"), "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[]}");
            // The port goes into the hardware address in host.json, which is how the server
            // reaches the camera on 127.0.0.1.
            int port = FreePort.Next();
            _camera = new CameraStandIn.Camera(port, data, false);

            // Both camera ids are configured here, so their database folders survive start-up; the
            // server test shows that folders of unconfigured cameras are deleted. The storage
            // keeps 4320 minutes, three days, which covers today's database.
            File.WriteAllText(Path.Combine(_folder, "host.json"), $@"{{
  ""ManagementServer"": ""127.0.0.1"",
  ""RecordingServers"": [ {{ ""Id"": ""11111111-0000-0000-0000-0000000000c5"", ""Name"": ""Recording Server"",
    ""Storages"": [ {{ ""Path"": ""recordings"", ""RetainMinutes"": 4320 }} ],
    ""Hardware"": [ {{ ""Id"": ""22222222-0000-0000-0000-0000000000c5"", ""Model"": ""MELTALIX VCA Camera"", ""Address"": ""http://127.0.0.1:{port}/"",
      ""Cameras"": [ {{ ""Id"": ""{CameraId}"", ""Name"": ""MELTALIX Camera"" }}, {{ ""Id"": ""{OtherCameraId}"", ""Name"": ""MELTALIX Camera 2"", ""Channel"": 1 }} ],
      ""Metadata"": [ {{ ""Id"": ""44444444-0000-0000-0000-0000000000c5"", ""Name"": ""MELTALIX Metadata"", ""Camera"": ""{CameraId}"", ""RecordingStorage"": ""recordings"" }} ] }} ] }} ]
}}");
            var databaseFolder = Path.Combine(_folder, "db");
            // The server reads its database folder from this ini. FreeSpacePercentage 0 asks for
            // no free space; in the server test, 100 makes it delete databases at start.
            File.WriteAllText(new SettingsIniManager().IniFilePath, $"[Database]\nPath={databaseFolder}\nFreeSpacePercentage=0\n");

            // Object metadata stored as the server stores the camera's answers.
            Store(databaseFolder, CameraId, Obj(501, "Human", "{\"Gender\":\"Male\",\"UpperColor\":[\"Red\"]}", 0),
                Obj(502, "Human", "{\"Gender\":\"Female\",\"UpperColor\":[\"Red\"]}", 2000),
                Obj(503, "Vehicle", "{\"Type\":\"Car\",\"Color\":[\"White\"]}", 4000));
            // A male human at T0, like 501: it matches the gender criterion too, so only the
            // device selection keeps it out of the query test's single row.
            Store(databaseFolder, OtherCameraId, Obj(601, "Human", "{\"Gender\":\"Male\"}", 0));

            HostStandIn.Start(Path.Combine(_folder, "host.json"), EnvironmentType.RecordingServer);
            _server = new DeepSearchServerDefinition();
            _server.Init();
            // The background plug-ins a recording server runs; the client's
            // BackgroundCapabilityPlugin joins the same list so it is initialised and closed with
            // them.
            _started = _server.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(EnvironmentType.RecordingServer)).ToList();
            _started.Add(new BackgroundCapabilityPlugin());
            _started.ForEach(background => background.Init());
        }

        /// <summary>
        /// One object record as the camera sends it: trajectory from point (1000, 2000) with one
        /// step (500, 100), time base T0 in Unix milliseconds plus offset, with one 400 ms step.
        /// For id 501 and offset 0 the base is T0 itself, read back as first_time. The id goes into
        /// the thumbnail string so a row's thumbnail can be matched to its object.
        /// </summary>
        private static string Obj(long id, string type, string attribute, long offset) =>
            $"{{\"ID\":\"{id}\",\"Type\":\"{type}\",\"Attribute\":{attribute},\"Thumbnail\":[{{\"image\":\"aW1hZ2U{id}\"}}]," +
            $"\"Trajectory\":{{\"2d_point\":{{\"base\":[1000,2000],\"diff\":[[500,100]]}},\"time\":{{\"base\":{new DateTimeOffset(T0).ToUnixTimeMilliseconds() + offset},\"diff\":[400]}}}}}}";

        /// <summary>
        /// Writes a camera's objects into today's database, where T0 falls, wrapped in the ObjMeta
        /// record the camera sends; the asserts stop the fixture if the database cannot be created
        /// or filled.
        /// </summary>
        private static void Store(string databaseFolder, Guid camera, params string[] objects)
        {
            var handler = new ObjectMetaDBHandler { DatabaseRootFolderPath = databaseFolder, CameraInfo = new CameraInfo { Id = camera.ToString(), Name = "camera" } };
            Assert.True(handler.CreateTodayDatabase());
            Assert.True(handler.InsertObjectMetadata(camera.ToString(), "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[" + string.Join(",", objects) + "]}"));
            handler.CloseDatabaseConnection();
        }

        /// <summary>
        /// Closes in reverse order of start: background plug-ins, then the definition, then the
        /// camera. An IOException from the delete is ignored and leaves the folder behind.
        /// </summary>
        public void Dispose()
        {
            _started.ForEach(background => background.Close());
            _server.Close();
            _camera.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    public class DeepSearchClientTests : IClassFixture<Site>
    {
        private static List<Item> Cameras() =>
            Configuration.Instance.GetItemsByKind(Kind.Camera).SelectMany(folder => folder.GetChildren()).ToList();

        [Fact]
        public void CapabilityBackground_FillsCameraCapabilityDict_FromServerAnswer()
        {
            // The server learns the camera's capability (attribute search = 2) once it has its state, within its
            // second look at the configuration; the client asks every 30 s.
            string cameraId = Site.CameraId.ToString();
            // Polls once a second for up to 150 s; until the server answers, the entry may be
            // missing or hold another value, and the assert below fails if 2 never arrives.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(150) &&
                   !(BackgroundCapabilityPlugin.CameraCapabilityDict.TryGetValue(cameraId, out int capability) && capability == 2))
                Thread.Sleep(1000);

            Assert.Equal(2, BackgroundCapabilityPlugin.CameraCapabilityDict[cameraId]);
        }

        [Fact]
        public void AgentQuery_ReturnsStoredObjectsOfSelectedCameras_MatchingCriteria()
        {
            var model = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.PeopleWithAttribute, PeopleGender = "Male" };
            model.SelectDevices.Add(Site.CameraId.ToString());
            // Round-trips through the model's JSON text, so the querier gets the criteria in their
            // serialised form.
            model = JsonConvert.DeserializeObject<SearchCriteriaModel>(model.ToString());
            var querier = new MessageCommunicationDatabaseQuerier();
            var errors = new List<string>();
            querier.FireErrorOccurredEventCallback = (session, error) => errors.Add(error.Message);
            querier.Init();
            var rows = new List<Tuple<Item, Dictionary<string, object>>>();
            try
            {
                // Yesterday has no database: skipped without an error.
                bool done = querier.QueryRows(Guid.NewGuid(), Site.T0.Date.AddDays(-1), Site.T0.Date.AddDays(1).AddMilliseconds(-1), Cameras(), model,
                    false, true, CancellationToken.None, (camera, batch) => rows.AddRange(batch.Select(row => Tuple.Create(camera, row))));
                Assert.True(done);
            }
            finally
            {
                querier.Close();
            }

            Assert.Empty(errors);
            var found = Assert.Single(rows);
            Assert.Equal(Site.CameraId, found.Item1.FQID.ObjectId);
            var row = found.Item2;
            Assert.Equal(501L, Convert.ToInt64(row["oid"]));
            Assert.Equal("Human", row["obj_type"]);
            Assert.Equal("{\"Gender\":\"Male\",\"UpperColor\":[\"Red\"]}", row["obj_attribute"]);
            // first_time is the trajectory's time base, T0 plus offset 0.
            Assert.Equal(new DateTimeOffset(Site.T0).ToUnixTimeMilliseconds(), Convert.ToInt64(row["first_time"]));
            Assert.Contains("\"aW1hZ2U501\"", (string)row["thumbnail"]);
            Assert.StartsWith("LINESTRING", (string)row["obj_trace"]);
        }

        [Fact]
        public void Search_WithCriteriaThatAreNoJson_FiresAnError()
        {
            var agent = new DeepSearchClientSearchAgentPlugin();
            agent.Init();
            var definition = agent.CreateSearchDefinition(new SearchScope(Cameras()));
            var filter = agent.SearchFilterCategory.SearchFilters.Single();
            var value = (StringFilterValue)filter.CreateValue();
            // Free text, not JSON criteria, so the search must reject it.
            value.Text = "Male people";
            definition.SearchCriteria.Add(filter, value);
            var errors = new List<string>();
            definition.ErrorOccurred += (session, error) => errors.Add(error.Message);
            definition.Init();

            definition.RunSearch(new SearchInput { SessionId = Guid.NewGuid(), From = Site.T0.Date, To = Site.T0.Date.AddDays(1), Items = Cameras() }, CancellationToken.None);
            definition.Close();

            Assert.StartsWith("Invalid deep search criteria", Assert.Single(errors));
        }
    }
}
