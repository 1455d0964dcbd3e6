/*
 * Runs searches against the deep-search service over the shared database data and checks the exact
 * result rows and the completion. A search is a Start command with a session id, a time range and
 * a SearchCriteriaModel serialized as the filter. The service answers with result batches for that
 * session and ends with a completion message. Other tests cover Stop, malformed requests and a
 * camera without databases. All tests share one database set and server, and each opens its own
 * client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELTALIX.Search.Query.Tests
{
    public class DeepSearchServiceTests : IClassFixture<DeepSearchFixture>
    {
        /// <summary>
        /// Built once for the class through IClassFixture and shared by every test here.
        /// </summary>
        private readonly DeepSearchFixture _db;

        public DeepSearchServiceTests(DeepSearchFixture db)
        {
            _db = db;
        }

        private static RuleCanvasModel Points(params int[] xy)
        {
            // Turns flat x,y pairs into points: Points(0,0,3000,0,3000,3000,0,3000) gives the four
            // corners of a square from 0 to 3000. An odd count throws IndexOutOfRangeException.
            var points = new List<List<int>>();
            for (int i = 0; i < xy.Length; i += 2)
                points.Add(new List<int> { xy[i], xy[i + 1] });
            return new RuleCanvasModel { PointsCount = points.Count, ScaledPoints = points };
        }

        public static IEnumerable<object[]> Searches()
        {
            // Males: A1, A3 and B1; A2 and B3 are female.
            var attribute = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.PeopleWithAttribute, PeopleGender = "Male" };
            // Intrusion into the 0..3000 square: only inSquare objects lie there, and of these A3
            // and B1 are humans while B4 is a vehicle.
            var region = new SearchCriteriaModel
            {
                Object = SearchCriteriaData.ObjectType.People, IsRuleTypeSelected = true, RuleType = SearchCriteriaData.RuleType.Intrusion,
                RulePoints = Points(0, 0, 3000, 0, 3000, 3000, 0, 3000)
            };
            // Line along y=5000 from x 1000 to 9000, with OutIn: up trajectories cross it at x
            // 5000. A1 and B3 are humans moving up, A2 moves down, and B2 is a vehicle.
            var line = new SearchCriteriaModel
            {
                Object = SearchCriteriaData.ObjectType.People, IsRuleTypeSelected = true, RuleType = SearchCriteriaData.RuleType.LineCrossing,
                Direction = SearchCriteriaData.Direction.OutIn, RulePoints = Points(1000, 5000, 5000, 5000, 9000, 5000)
            };
            // Re-identification from A1's feature F0: A1 and A2 score 1, B3 scores 0.8, and B1
            // (F1) scores 0 and is absent from the expected rows.
            var reid = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.People, IsReidSearch = true };
            yield return new object[] { "attribute", attribute };
            yield return new object[] { "region", region };
            yield return new object[] { "line", line };
            yield return new object[] { "reid", reid };
        }

        [Theory]
        [MemberData(nameof(Searches))]
        public void Search_OverTwoDaysAndTwoCameras_ReturnsExactlyTheMatchingObjectsThenCompletion(string kind, SearchCriteriaModel model)
        {
            string a1 = "cam-a:" + _db.A1, a2 = "cam-a:" + _db.A2, a3 = "cam-a:" + _db.A3, b1 = "cam-b:" + _db.B1, b3 = "cam-b:" + _db.B3;
            // Expected rows in ascending time order: yesterday's objects first, then today's, each
            // by time.
            var expected = new Dictionary<string, string[]>
            {
                { "attribute", new[] { a1, a3, b1 } },
                { "region", new[] { a3, b1 } },
                { "line", new[] { a1, b3 } },
                { "reid", new[] { a1, a2, b3 } },
            }[kind];
            // Both cameras are selected, and the re-identification target is set on every model,
            // though only the reid model has IsReidSearch.
            model.SelectDevices = new List<string> { "cam-a", "cam-b" };
            model.ReidSearchCriteria = new ReidSearchCriteriaModel { CameraID = "cam-a", ObjectID = _db.A1.ToString() };

            using (var client = _db.Connect())
            {
                // From yesterday 00:00 to the last millisecond of today, covering both days of
                // data.
                client.Send("Start", new StartSearchRequestData
                {
                    SessionId = kind, From = _db.Yesterday, To = _db.Today.AddDays(1).AddMilliseconds(-1), Filter = JsonConvert.SerializeObject(model), IsAscendingOrder = true
                });
                var messages = client.UntilCompleted(kind);

                // The last message is the completion, because UntilCompleted stops there.
                var completed = JsonConvert.DeserializeObject<SearchCompletedResponseData>(messages.Last());
                Assert.True(completed.Success, messages.Last());
                var batches = messages.Take(messages.Count - 1).Select(JsonConvert.DeserializeObject<QueryResponseData>).ToList();
                Assert.All(batches, batch => Assert.Equal(kind, batch.SessionId));
                // A batch may report EmptyQueryResult, and the rows check below still expects only
                // the listed objects.
                Assert.All(batches, batch => Assert.Contains(batch.Message, new[] { QueryResponseMessage.None, QueryResponseMessage.EmptyQueryResult }));
                var rows = batches.SelectMany(batch => batch.Results).ToList();
                // Compares the whole ordered sequence, so a missing, extra or misordered row
                // fails.
                Assert.Equal(expected, rows.Select(row => row["camid"] + ":" + row["oid"]));

                // Scores rounded to 3 places: 1.0 for A1 and A2, and 0.8 for B3.
                if (kind == "reid")
                    Assert.Equal(new[] { 1.0, 1.0, 0.8 }, rows.Select(row => Math.Round(Convert.ToDouble(row["human_score"]), 3)));
            }
        }

        [Fact]
        public void Stop_EndsARunningSearch_WithACanceledCompletion()
        {
            using (var client = _db.Connect())
            {
                // Default criteria with only the two cameras set.
                var filter = JsonConvert.SerializeObject(new SearchCriteriaModel { SelectDevices = new List<string> { "cam-a", "cam-b" } });
                // The range from 1990 spans decades of days; the test relies on the search still
                // running when Stop, sent right after, arrives.
                client.Send("Start", new StartSearchRequestData { SessionId = "long", From = new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc), To = _db.Today, Filter = filter });
                client.Send("Stop", new StopSearchRequestData { SessionId = "long" });

                // A stopped session's completion has Success false and ErrorMessage "Canceled".
                var completed = JsonConvert.DeserializeObject<SearchCompletedResponseData>(client.UntilCompleted("long").Last());
                Assert.False(completed.Success);
                Assert.Equal("Canceled", completed.ErrorMessage);
            }
        }

        [Fact]
        public void BadRequests_GetTheServiceErrorAnswers()
        {
            using (var client = _db.Connect())
            {
                // Each bad request gets one plain-text answer, read in order; non-JSON text and
                // the unknown command "Pause" are both unsupported.
                client.SendRaw("not json");
                Assert.Equal("Request is not supported", client.Next());
                client.Send("Pause", new StopSearchRequestData { SessionId = "s" });
                Assert.Equal("Request is not supported", client.Next());
                // An empty Filter, and a Start payload with only SessionId, both count as invalid
                // start requests.
                client.Send("Start", new StartSearchRequestData { SessionId = "s", From = _db.Yesterday, To = _db.Today, Filter = "" });
                Assert.Equal("Invalid start request", client.Next());
                client.Send("Start", "{\"SessionId\":\"s\"}");
                Assert.Equal("Invalid start request", client.Next());
                // A Stop payload without a SessionId is an invalid stop request.
                client.Send("Stop", "{}");
                Assert.Equal("Invalid stop request", client.Next());
            }
        }

        [Fact]
        public void Search_OnACameraWithoutDatabase_AnswersFileNotExistAndCompletesWithFailure()
        {
            using (var client = _db.Connect())
            {
                // cam-x has no folder under the database root.
                var filter = JsonConvert.SerializeObject(new SearchCriteriaModel { SelectDevices = new List<string> { "cam-x" } });
                client.Send("Start", new StartSearchRequestData { SessionId = "x", From = _db.Today, To = _db.Today.AddHours(1), Filter = filter });
                var messages = client.UntilCompleted("x");

                Assert.Equal(QueryResponseMessage.DatabaseFileNotExist, JsonConvert.DeserializeObject<QueryResponseData>(messages[0]).Message);
                // Exactly two messages: the DatabaseFileNotExist batch and a failed completion.
                Assert.Equal(2, messages.Count);
                Assert.False(JsonConvert.DeserializeObject<SearchCompletedResponseData>(messages[1]).Success);
            }
        }
    }
}
