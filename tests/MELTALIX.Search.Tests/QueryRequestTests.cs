/*
 * Drives DBQueryRequestHandler end to end with JSON requests against the shared fixture database.
 * It checks batching, cancellation, which databases and statements are allowed, and the single
 * error answer each failure gives. Handle builds a handler whose result callback collects each
 * deserialized batch, sends the request, then closes the connection to the fixture file. Request
 * wraps a query in request JSON with batches of three rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;
using Newtonsoft.Json;
using Xunit;

namespace MELTALIX.Search.Tests
{
    public class QueryRequestTests : IClassFixture<ObjectMetaFixture>
    {
        private readonly ObjectMetaFixture _db;

        public QueryRequestTests(ObjectMetaFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// Every answer the handler fires is captured in order, so tests can check batch sizes and
        /// which batch is last.
        /// </summary>
        private List<QueryResponseData> Handle(string requestJson, out QueryResponseMessage message)
        {
            var answers = new List<QueryResponseData>();
            var handler = new DBQueryRequestHandler
            {
                DatabaseFolder = _db.Root,
                FireResultCallback = json => answers.Add(JsonConvert.DeserializeObject<QueryResponseData>(json))
            };
            message = handler.HandleQueryRequestMessage(requestJson);
            // The connection to the fixture file is closed after every request, so no handler is
            // left holding it open.
            handler.CloseDatabaseConnection(Path.Combine(_db.Root, ObjectMetaFixture.CameraId, _db.DatabaseName));
            return answers;
        }

        private string Request(string query, string database = null)
        {
            return JsonConvert.SerializeObject(new QueryRequestData
            {
                SessionId = "session-1",
                CameraId = ObjectMetaFixture.CameraId,
                Database = database ?? _db.DatabaseName,
                Query = query,
                BatchResultSize = 3
            });
        }

        [Fact]
        public void QueryRequest_ReturnsStoredObjectsInBatches()
        {
            var answers = Handle(Request("SELECT oid, obj_type, ST_AsText(obj_trace) FROM ObjectTrace ORDER BY oid"), out var message);

            Assert.Equal(QueryResponseMessage.None, message);
            Assert.Equal(new[] { 3, 1 }, answers.Select(a => a.Results.Count));
            Assert.Equal(new[] { false, true }, answers.Select(a => a.IsLastBatch));
            Assert.All(answers, a => Assert.Equal("session-1", a.SessionId));
            var rows = answers.SelectMany(a => a.Results).ToList();
            Assert.Equal(new long[] { 1001, 1002, 1003, 1004 }, rows.Select(r => (long)r["oid"]));
            // The ST_AsText(obj_trace) column is read back under the key obj_trace, and the trace
            // starts at 1001's base point.
            Assert.StartsWith("LINESTRING Z(5000 8000", (string)rows[0]["obj_trace"]);
            Assert.Equal("Vehicle", rows[2]["obj_type"]);
        }

        [Fact]
        public void QueryWithCancellationToken_ReadsRowsUntilCancelled()
        {
            var handler = new DBQueryRequestHandler { DatabaseFolder = _db.Root };
            var request = JsonConvert.DeserializeObject<QueryRequestData>(Request("SELECT oid FROM ObjectTrace ORDER BY oid"));

            using (var live = new CancellationTokenSource())
            {
                // A token that is never cancelled lets every row be read.
                Assert.Equal(QueryResponseMessage.None, handler.QueryDatabase(request, out var rows, live.Token));
                Assert.Equal(new long[] { 1001, 1002, 1003, 1004 }, rows.Select(r => (long)r["oid"]));
            }
            using (var cancelled = new CancellationTokenSource())
            {
                // A token cancelled before the call yields QueryDatabaseCanceled and no rows.
                cancelled.Cancel();
                Assert.Equal(QueryResponseMessage.QueryDatabaseCanceled, handler.QueryDatabase(request, out var rows, cancelled.Token));
                Assert.Empty(rows);
            }
            handler.CloseDatabaseConnection(Path.Combine(_db.Root, ObjectMetaFixture.CameraId, _db.DatabaseName));
        }

        [Fact]
        public void QueryRequest_OnlyReadsDatabasesInTheFolder()
        {
            // The copy sits beside the root folder rather than inside it, so it can only be named
            // through a ../ path.
            string outside = _db.Root + "-outside.db";
            File.Copy(Path.Combine(_db.Root, ObjectMetaFixture.CameraId, _db.DatabaseName), outside, true);
            try
            {
                // Two ../ steps climb out of the camera folder and the root to reach the copy. The
                // request is still refused as InvalidDatabaseName although the file exists.
                Handle(Request("SELECT oid FROM ObjectTrace", "../../" + Path.GetFileName(outside)), out var message);
                Assert.Equal(QueryResponseMessage.InvalidDatabaseName, message);
            }
            finally
            {
                File.Delete(outside);
            }

            // A DELETE is answered with QueryDatabaseFailed. The SELECT after it still reports
            // None rather than EmptyQueryResult, so the stored rows are still there.
            Handle(Request("DELETE FROM ObjectTrace"), out var deleted);
            Assert.Equal(QueryResponseMessage.QueryDatabaseFailed, deleted);
            Handle(Request("SELECT oid FROM ObjectTrace"), out var rows);
            Assert.Equal(QueryResponseMessage.None, rows);
        }

        [Theory]
        [InlineData("not json", QueryResponseMessage.InvalidRequest)]
        [InlineData("{\"SessionId\":\"session-1\",\"CameraId\":\"cam-1\",\"Query\":\"SELECT 1\"}", QueryResponseMessage.InvalidDatabaseName)]
        [InlineData("{\"SessionId\":\"session-1\",\"CameraId\":\"cam-1\",\"Database\":\"19700101.db\",\"Query\":\"SELECT 1\"}", QueryResponseMessage.DatabaseFileNotExist)]
        [InlineData("SELECT nothing FROM NoSuchTable", QueryResponseMessage.QueryDatabaseFailed)]
        [InlineData("SELECT oid FROM ObjectTrace WHERE obj_type = 'Bicycle'", QueryResponseMessage.EmptyQueryResult)]
        public void BadOrEmptyQueryRequest_AnswersOneErrorMessage(string request, QueryResponseMessage expected)
        {
            // Cases starting with SELECT are only query text and get wrapped into a full request;
            // the others are sent as raw request text.
            if (request.StartsWith("SELECT"))
                request = Request(request);

            var answers = Handle(request, out var message);

            Assert.Equal(expected, message);
            // Each failure gives exactly one answer that carries the same message, holds no rows
            // and is marked as the last batch.
            var answer = Assert.Single(answers);
            Assert.Equal(expected, answer.Message);
            Assert.Empty(answer.Results);
            Assert.True(answer.IsLastBatch);
        }
    }
}
