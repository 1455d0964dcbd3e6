/*
 * Checks that metadata stored by the fixture reads back as traces, thumbnails and features. It
 * also checks that the SQL from ObjectTraceTableSQLCommands picks the right objects for region,
 * loitering, line-crossing and attribute criteria. Run executes one query on the fixture database
 * and closes the connection. Search builds the joined query from a SearchCriteriaModel for the
 * fixture's time window and camera, and returns the sorted oids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF.Models;
using Xunit;

namespace MELTALIX.Search.Tests
{
    public class StoreAndSearchTests : IClassFixture<ObjectMetaFixture>
    {
        private readonly ObjectMetaFixture _db;

        public StoreAndSearchTests(ObjectMetaFixture db)
        {
            _db = db;
        }

        private List<Dictionary<string, object>> Run(string query)
        {
            var handler = new DBQueryRequestHandler { DatabaseFolder = _db.Root };
            var message = handler.QueryDatabase(new QueryRequestData { SessionId = "s", CameraId = ObjectMetaFixture.CameraId, Database = _db.DatabaseName, Query = query }, out var results);
            // EmptyQueryResult is accepted along with None, so a search expected to match nothing
            // returns an empty list instead of failing here.
            Assert.True(message == QueryResponseMessage.None || message == QueryResponseMessage.EmptyQueryResult, message.ToString());
            handler.CloseDatabaseConnection(System.IO.Path.Combine(_db.Root, ObjectMetaFixture.CameraId, _db.DatabaseName));
            return results;
        }

        private List<long> Search(SearchCriteriaModel model)
        {
            // The From..To window brackets every stored time, so only the criteria decide which
            // objects match.
            string query = ObjectTraceTableSQLCommands.QueryDataCommandJoinThumbnailTable(_db.From, _db.To, new[] { ObjectMetaFixture.CameraId }, model);
            return Run(query).Select(row => (long)row["oid"]).OrderBy(id => id).ToList();
        }

        [Fact]
        public void StoredObjectMetadata_HasTracesThumbnailsAndFeatures()
        {
            var traces = Run("SELECT oid, camid, obj_type, obj_attribute, first_time, last_time, ST_AsText(obj_trace), thumbnail FROM ObjectTrace ORDER BY oid");
            Assert.Equal(new long[] { 1001, 1002, 1003, 1004 }, traces.Select(r => (long)r["oid"]));
            var first = traces[0];
            Assert.Equal("cam-1", first["camid"]);
            Assert.Equal("Human", first["obj_type"]);
            Assert.Equal(_db.T0, (long)first["first_time"]);
            // 1001 has three points one second apart, so its last time is T0 + 2000.
            Assert.Equal(_db.T0 + 2000, (long)first["last_time"]);
            // The middle point 5000,5000 shows that the diffs are added cumulatively to the base
            // point. The third coordinate is only checked to be numeric.
            Assert.Matches(@"^LINESTRING Z\(5000 8000 [0-9.]+, 5000 5000 [0-9.]+, 5000 2000 [0-9.]+\)$", (string)first["obj_trace"]);
            Assert.Contains("\"Gender\":\"Male\"", (string)first["obj_attribute"]);

            var thumbnails = Run("SELECT oid, thumbnail FROM Thumbnail ORDER BY oid");
            Assert.Equal(new long[] { 1001, 1002 }, thumbnails.Select(r => (long)r["oid"]));
            // The Thumbnail row keeps image and feature in one text column, which is split back
            // apart here. The stored floats compare equal as doubles.
            var columns = ThumbnailTableSQLCommands.CorrelateThumbnailColumnData((string)thumbnails[0]["thumbnail"]);
            Assert.Equal("aW1hZ2Ux", columns.ObjectImage);
            Assert.Equal(ObjectMetaFixture.Feature(0).Select(f => (double)f), columns.ObjectFeature);

            var features = Run(ObjectMetaDBQueryCommands.FindFeatureQueryCommand(1001));
            // The body feature comes back equal to Feature(0), and 1001 stored no face feature.
            // feature_human holds one row because only 1001 carried a feature.
            Assert.True(ObjectMetaDBQueryCommands.TryGetFeatures(features[0], out var body, out var face));
            Assert.Equal(ObjectMetaFixture.Feature(0), body);
            Assert.Null(face);
            Assert.Equal(1L, Run("SELECT COUNT(*) AS n FROM feature_human")[0]["n"]);
        }

        [Fact]
        public void RegionSearch_SelectsPeopleWhoseTraceEntersThePolygon()
        {
            var model = new SearchCriteriaModel
            {
                Object = SearchCriteriaData.ObjectType.People,
                IsRuleTypeSelected = true,
                RuleType = SearchCriteriaData.RuleType.Intrusion,
                RulePoints = new RuleCanvasModel { PointsCount = 4, ScaledPoints = new List<List<int>> { new List<int> { 0, 0 }, new List<int> { 3000, 0 }, new List<int> { 3000, 3000 }, new List<int> { 0, 3000 } } }
            };
            // Intrusion over the square 0..3000: only 1004's points, x 1000..1400 at y 1000, fall
            // inside. 1003 also lies inside but is a vehicle, so the People object type leaves it
            // out.
            Assert.Equal(new long[] { 1004 }, Search(model));
            // Building the query leaves the model's four points as they were.
            Assert.Equal(4, model.RulePoints.ScaledPoints.Count);

            // 1004 stays in the square for 8 seconds, from T0 + 20000 to T0 + 28000. A 5-second
            // stay therefore matches and a 10-second one does not.
            model.RuleType = SearchCriteriaData.RuleType.Loitering;
            model.LoiteringStayTime = 5;
            Assert.Equal(new long[] { 1004 }, Search(model));
            model.LoiteringStayTime = 10;
            Assert.Empty(Search(model));
        }

        [Theory]
        [InlineData(SearchCriteriaData.Direction.OutIn, new long[] { 1001 })]
        [InlineData(SearchCriteriaData.Direction.InOut, new long[] { 1002 })]
        [InlineData(SearchCriteriaData.Direction.Any, new long[] { 1001, 1002 })]
        public void LineCrossingSearch_SelectsByDirection(string direction, long[] expected)
        {
            var model = new SearchCriteriaModel
            {
                Object = SearchCriteriaData.ObjectType.People,
                IsRuleTypeSelected = true,
                RuleType = SearchCriteriaData.RuleType.LineCrossing,
                Direction = direction,
                RulePoints = new RuleCanvasModel { PointsCount = 3, ScaledPoints = new List<List<int>> { new List<int> { 1000, 5000 }, new List<int> { 5000, 5000 }, new List<int> { 9000, 5000 } } }
            };
            // The line runs along y = 5000. 1001 moves from y 8000 to 2000 (OutIn), 1002 from 2000
            // to 8000 (InOut), and 1004 never reaches it.
            Assert.Equal(expected, Search(model));
        }

        [Fact]
        public void AttributeSearch_SelectsByGenderColoursAndVehicleType()
        {
            var model = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.PeopleWithAttribute, PeopleGender = "Male" };
            // Male with upper colour Red matches only 1001.
            model.PeopleUpperColors.Values.Add("Red");
            Assert.Equal(new long[] { 1001 }, Search(model));

            // Under the default combination both Red and Black are needed, which no one has. With
            // OR, 1001 (Red) and 1004 (Black) both match.
            model.PeopleUpperColors.Values.Add("Black");
            Assert.Empty(Search(model));
            model.PeopleUpperColors.Combination = ValueGroupModel.OR;
            Assert.Equal(new long[] { 1001, 1004 }, Search(model));

            // Vehicle attributes select 1003, the only Car with White.
            var vehicle = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.VehicleWithAttribute, VehicleType = "Car" };
            vehicle.VehicleColors.Values.Add("White");
            Assert.Equal(new long[] { 1003 }, Search(vehicle));
        }
    }
}
