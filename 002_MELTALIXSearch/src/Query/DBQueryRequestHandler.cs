/*
 * Runs read-only SQL queries against SQLite files stored under DatabaseFolder, optionally in a
 * per-camera subfolder, and turns each result into a list of column-name-to-value dictionaries.
 * QueryDatabase validates the request, resolves and checks the file path, reuses or opens a cached
 * connection keyed by that full path, then reads either synchronously or through GetDataAsync when
 * a cancellation token is given. SendQueryResponseData then hands the rows, or an error code, to a
 * QueryResponseDataSender wired to FireResultCallback. HandleQueryRequestMessage chains parsing,
 * querying and sending; DBQueryManager calls QueryDatabase and SendQueryResponseData separately so
 * it can filter rows in between. Cached connections stay open until CloseDatabaseConnection
 * removes them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MELTALIX.Search.QueryMessage;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// DBQueryRequestHandler
    /// </summary>
    public class DBQueryRequestHandler : IQueryRequestDataHandler
    {
        #region Public Properties and Methods
        /// <summary>
        /// The folder path of database folder.
        /// </summary>
        public string DatabaseFolder { get; set; } = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MELTALIX Inc\Milestone\ObjectMetaInfo");

        /// <summary>
        /// Call back function
        /// </summary>
        public Action<string> FireResultCallback { get; set; }

        /// <summary>
        /// Get the count of database connections.
        /// </summary>
        public int ConnectionCount { get => _databaseConnections.Count(); }

        /// <summary>
        /// Close database connection forcedly.
        /// </summary>
        /// <param name="databaseFullName">The database full name that was used to open db connection</param>
        /// <returns></returns>
        public bool CloseDatabaseConnection(string databaseFullName)
        {
            // An empty name is the only case reported as false; a name with no cached connection
            // still returns true, so the result does not say whether anything was closed.
            if (string.IsNullOrEmpty(databaseFullName))
            {
                return false;
            }

            // Close database connection forcedly
            if (_databaseConnections.TryRemove(databaseFullName, out SQLiteConnection connection))
            {
                // Removing the entry before closing means a later QueryDatabase call for the same
                // path opens a fresh connection instead of reusing the closed one.
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// Handle query request message
        /// </summary>
        /// <param name="requestJson">requestJson</param>
        /// <returns></returns>
        public QueryResponseMessage HandleQueryRequestMessage(string requestJson, CancellationToken cancellationToken = default)
        {
            // Parse requesrt
            QueryRequestData requestData = ParseQueryRequest(requestJson);

            // Query from database
            QueryResponseMessage result = QueryDatabase(requestData, out List<Dictionary<string, object>> results, cancellationToken);

            // Send query response data back
            SendQueryResponseData(requestData, result, results);
            // This is the same code SendQueryResponseData used to choose between sending an error
            // message and sending batched rows.
            return result;
        }

        /// <summary>
        /// Parse query request message
        /// </summary>
        /// <param name="requestJson">requestJson</param>
        /// <returns></returns>
        public QueryRequestData ParseQueryRequest(string requestJson)
        {
            try
            {
                // Unknown JSON properties are ignored rather than rejected; malformed JSON lands
                // in the catch below.
                return JsonConvert.DeserializeObject<QueryRequestData>(requestJson,
                    new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore });
            }
            catch
            {
                Console.WriteLine("Request is not a valid json string: {0}", requestJson);
                // A null request is not raised as an error here; QueryDatabase turns it into
                // InvalidRequest, and that error then goes out with a null session id.
                return null;
            }
        }

        /// <summary>
        /// Query database
        /// </summary>
        /// <param name="request">request data</param>
        /// <param name="results">[Out] query results</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns></returns>
        public QueryResponseMessage QueryDatabase(QueryRequestData request, out List<Dictionary<string, object>> results, CancellationToken cancellationToken = default)
        {
            // Check request
            results = new List<Dictionary<string, object>>();
            // results is set to an empty list before any early return, so callers and filters
            // always get a list, never null, from this method.
            if (request == null)
            {
                return QueryResponseMessage.InvalidRequest;
            }

            // Prepare database and query string
            string cameraId = request.CameraId;
            string databaseName = request.Database;
            string sqlQueryCommand = request.Query;
            if (string.IsNullOrEmpty(databaseName))
            {
                Trace.WriteLine("Database name is null or empty.");
                return QueryResponseMessage.InvalidDatabaseName;
            }
            if (string.IsNullOrEmpty(sqlQueryCommand))
            {
                Trace.WriteLine("Query command is null or empty.");
                return QueryResponseMessage.InvalidQueryCommand;
            }

            // Open the database
            string databaseFullName = Path.Combine(DatabaseFolder, databaseName);
            // With a camera id the file is looked up as DatabaseFolder\cameraId\databaseName, for
            // example folder\cam1\day.db; without one it sits directly under the folder.
            if (!string.IsNullOrEmpty(cameraId))
            {
                databaseFullName = Path.Combine(DatabaseFolder, cameraId, databaseName);
            }
            // Both paths are made absolute and the folder gets exactly one trailing separator, so
            // a database name or camera id containing ".." that resolves outside the folder, or a
            // sibling folder whose name merely starts with the same text, fails this prefix test.
            if (!Path.GetFullPath(databaseFullName).StartsWith(Path.GetFullPath(DatabaseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
            {
                Trace.WriteLine("The specified database is outside the database folder.");
                return QueryResponseMessage.InvalidDatabaseName;
            }
            // Checked before opening so that a missing file is reported as DatabaseFileNotExist
            // instead of surfacing as an open failure.
            if (!File.Exists(databaseFullName))
            {
                Trace.WriteLine("The specified database file doesn't exist.");
                return QueryResponseMessage.DatabaseFileNotExist;
            }

            // Get an opened SQLiteConnection connection
            if (!_databaseConnections.ContainsKey(databaseFullName))
            {
                // The connection is opened read-only and extensions are enabled to load them
                // through SqliteExtensionLoader; if that load fails the connection is closed and
                // the thrown exception becomes OpenDatabaseFailed in the catch, so no unusable
                // connection is cached.
                try
                {
                    var connection = new SQLiteConnection("Data Source=" + databaseFullName + ";Version=3;New=False;Compress=True;Read Only=True;");
                    connection.Open();
                    connection.EnableExtensions(true);
                    if (!ObjectDB.SqliteExtensionLoader.Load(connection))
                    {
                        connection.Close();
                        throw new InvalidOperationException("Cannot load the SQLite extensions");
                    }
                    // Cached by full path and reused by every later request for the same file
                    // until CloseDatabaseConnection removes it.
                    _databaseConnections.TryAdd(databaseFullName, connection);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Fail to open database or to load spatialite because {0}", ex.Message));
                    return QueryResponseMessage.OpenDatabaseFailed;
                }
            }

            // Execute a query
            var resultTable = new DataTable();
            // A default token means no cancellation was supplied, so the query runs through a data
            // adapter in one blocking fill; any other token takes the reader-based path that can
            // stop between rows.
            if (cancellationToken == default(CancellationToken))
            {
                DataSet dataSet = new DataSet();
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQueryCommand, _databaseConnections[databaseFullName]))
                {
                    try
                    {
                        adapter.Fill(dataSet);
                    }
                    catch
                    {
                        Trace.WriteLine("Fail to collect object information from database");
                        return QueryResponseMessage.QueryDatabaseFailed;
                    }
                }
                // When the statement produces no result set, the empty table created above is kept
                // and the method later returns EmptyQueryResult.
                resultTable = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : resultTable;
            }
            else
            {
                try
                {
                    // Run the asynchronous operation
                    Task<DataTable> task = GetDataAsync(sqlQueryCommand, _databaseConnections[databaseFullName], cancellationToken);
                    // Blocking on the task wraps reader failures in an AggregateException, which
                    // the catch below turns into QueryDatabaseFailed.
                    task.Wait();
                    resultTable = task.Result;
                }
                catch (AggregateException exs)
                {
                    Trace.WriteLine("Exception messages:");
                    foreach (var ex in exs.InnerExceptions)
                    {
                        Trace.WriteLine(string.Format("   {0}: {1}", ex.GetType().Name, ex));
                    }
                    Trace.WriteLine("Fail to collect object information from database");
                    return QueryResponseMessage.QueryDatabaseFailed;
                }

                // Check if the cancellation token has been canceled.
                if (cancellationToken.IsCancellationRequested)
                {
                    // GetDataAsync swallows TaskCanceledException and returns the rows read so
                    // far, so this check keeps a partial table from being reported as a complete
                    // result.
                    Trace.WriteLine("Collect object information from database is canceled.");
                    return QueryResponseMessage.QueryDatabaseCanceled;
                }
            }

            // Rename obj_trace columns
            foreach (DataColumn column in resultTable.Columns)
            {
                // Only the first column whose name contains obj_trace is renamed, and only when
                // none is already named exactly obj_trace; a column named a_obj_trace, for
                // example, becomes obj_trace, the key LineCrossingDirectionFilter reads.
                if (column.ColumnName.Contains("obj_trace") && !resultTable.Columns.Contains("obj_trace"))
                {
                    column.ColumnName = "obj_trace";
                    break;
                }
            }

            // Convert result to dictory format
            if (resultTable.Rows.Count == 0)
            {
                // results stays the empty list here; DBQueryManager counts this code as success,
                // while SendQueryResponseData sends it as an error message because it is not None.
                return QueryResponseMessage.EmptyQueryResult;
            }

            // Convert result
            results = resultTable.AsEnumerable().Select(row =>
                resultTable.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName, col => row[col])).ToList();
            // None marks a non-empty result; each row becomes a dictionary keyed by column name,
            // so two rows of three columns give two three-entry dictionaries.
            return QueryResponseMessage.None;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Get Data by sql command async.
        /// </summary>
        /// <param name="query">query</param>
        /// <param name="connection">connection</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns></returns>
        async private Task<DataTable> GetDataAsync(string query, SQLiteConnection connection, CancellationToken cancellationToken)
        {
            // Columns are built from the reader's names and field types before any row is read,
            // and each row is then copied field by field into a new DataRow.
            var table = new DataTable();
            using (var command = new SQLiteCommand(query, connection))
            try
            {
                using (DbDataReader reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    int fieldCount = reader.FieldCount;
                    for (int i = 0; i < fieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }

                    // ReadAsync observes the token between rows, so cancellation stops the copy
                    // partway through the result.
                    while (await reader.ReadAsync(cancellationToken))
                    {
                        var row = table.NewRow();
                        for (int i = 0; i < fieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        table.Rows.Add(row);
                    }
                    reader.Close();
                }
            }
            catch (TaskCanceledException ex)
            {
                // Cancellation is logged and the partly filled table is returned instead of
                // rethrowing; QueryDatabase then checks the token itself to report it.
                Trace.WriteLine(string.Format(" DbDataReader is canceled. {0}", ex));
            }
            return table;
        }

        /// <summary>
        /// Send query response data back to search panel
        /// </summary>
        /// <param name="request">request data</param>
        /// <param name="message">query response message</param>
        /// <param name="results">query results</param>
        public void SendQueryResponseData(QueryRequestData request, QueryResponseMessage message, List<Dictionary<string, object>> results)
        {
            // A new sender is built on each call with the current callback, so a
            // FireResultCallback assigned later is used by the next response.
            var responseSender = new QueryResponseDataSender()
            {
                FireResultCallback = this.FireResultCallback
            };

            // Check request
            if (message != QueryResponseMessage.None)
            {
                // request can be null here when parsing failed, hence the null-conditional session
                // id.
                responseSender.SendErrorMessageResults(request?.SessionId, message);
                return;
            }

            // Send DatabaseResponse
            responseSender.SendQueryBatchResults(request.SessionId, results, request.BatchResultSize);
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// The opened database connections, keyed by database full name.
        /// </summary>
        private readonly ConcurrentDictionary<string, SQLiteConnection> _databaseConnections = new ConcurrentDictionary<string, SQLiteConnection>();

        #endregion
    }
}
