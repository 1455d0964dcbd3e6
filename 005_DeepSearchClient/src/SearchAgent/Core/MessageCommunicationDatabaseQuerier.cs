/*
 * Runs a deep search over the object databases the server plug-in keeps, by message exchange. Init
 * registers OnQueryResponse for QueryResponse messages, and QueryRows walks databases, time ranges
 * and cameras, sending one QueryRequest at a time through Request. Each request gets a fresh id,
 * under which Request parks a BlockingCollection in _pendingRequests; OnQueryResponse, on the
 * messaging thread, drops each answer into the collection of its id, and Request takes batches
 * from it until the last one, an error, a timeout or cancellation. Query turns the rows into
 * results, dropping objects already found in the same search; Init must run before any query.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF.Models;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.Errors;

namespace DeepSearchClient.SearchAgent.Core
{
    /// <summary>
    /// Queries the cameras' object databases kept by the server plug-in: one QueryRequest message per database, time
    /// range and camera over the host's message communication, answered by QueryResponse messages carrying the rows in
    /// batches; each batch becomes DeepSearchClientSearchResultData.
    /// </summary>
    public class MessageCommunicationDatabaseQuerier : IDatabaseQuerier
    {
        /// <summary>
        /// Rows per batch the server is asked for, so an answer of 1,200 rows comes as batches of
        /// 500, 500 and 200.
        /// </summary>
        public const int QueryBatchResultSize = 500;

        /// <summary>
        /// Length of the slices each database's time span is cut into when queryOnlyOnce is false;
        /// each slice costs one request per camera.
        /// </summary>
        private static readonly TimeSpan QueryTimeRange = new TimeSpan(0, 0, 10, 0);
        /// <summary>
        /// Longest wait for each single batch in Request, restarted after every batch; when it
        /// passes, the camera's query counts as unanswered and fails.
        /// </summary>
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        private readonly CommunicationIdFilter _communicationIdFilter = new CommunicationIdFilter(QueryMessageId.QueryResponse);
        private readonly ConcurrentDictionary<string, BlockingCollection<QueryResponseData>> _pendingRequests = new ConcurrentDictionary<string, BlockingCollection<QueryResponseData>>();
        private MessageCommunication _messageCommunication;
        private object _filterRegistration;

        public Action<Guid, List<SearchResultData>> FireEventCallback { get; set; }
        public Action<Guid, SearchError> FireErrorOccurredEventCallback { get; set; }

        public void Init()
        {
            try
            {
                // A second Init while connected does nothing, so the filter is never registered
                // twice.
                if (_messageCommunication == null)
                {
                    MessageCommunicationManager.Start(EnvironmentManager.Instance.MasterSite.ServerId);
                    _messageCommunication = MessageCommunicationManager.Get(EnvironmentManager.Instance.MasterSite.ServerId);
                    _filterRegistration = _messageCommunication.RegisterCommunicationFilter(OnQueryResponse, _communicationIdFilter);
                }
            }
            catch (Exception e)
            {
                // A failure is only logged, not thrown, so the caller carries on.
                EnvironmentManager.Instance.Log(true, nameof(MessageCommunicationDatabaseQuerier), $"MessageCommunication: connection failed: {e.Message}");
            }
        }

        public void Close()
        {
            if (_messageCommunication != null)
            {
                // Clearing the fields lets a later Init start and register again.
                _messageCommunication.UnRegisterCommunicationFilter(_filterRegistration);
                _messageCommunication = null;
                _filterRegistration = null;
            }
        }

        public bool Query(Guid sessionId, DateTime from, DateTime to, List<Item> cameraList, SearchCriteriaModel model, bool queryOnlyOnce, bool ascendingSortOrder, CancellationToken cancellationToken)
        {
            // Shared by every batch of this one search, so an object answered in several ranges or
            // databases is reported once; each Query call starts a fresh set.
            var foundObjects = new HashSet<string>();
            return QueryRows(sessionId, from, to, cameraList, model, queryOnlyOnce, ascendingSortOrder, cancellationToken, (camera, rows) =>
            {
                var results = CreateSearchResults(camera, rows, foundObjects);
                // A batch made only of objects already found fires nothing.
                if (results.Count > 0)
                {
                    FireEventCallback?.Invoke(sessionId, results);
                }
            });
        }

        /// <summary>
        /// Sends the query requests of the search and hands each batch of rows answered to onRows with its camera. The
        /// cameras are those of cameraList selected in the criteria; the time from..to is cut into the UTC days of the
        /// databases and, unless queryOnlyOnce, into ranges of 10 minutes, in the order asked. False when the search was
        /// canceled or a camera's query failed (the failure is fired as an error).
        /// </summary>
        public bool QueryRows(Guid sessionId, DateTime from, DateTime to, List<Item> cameraList, SearchCriteriaModel model, bool queryOnlyOnce, bool ascendingSortOrder, CancellationToken cancellationToken, Action<Item, List<Dictionary<string, object>>> onRows)
        {
            // Waits up to ConnectTimeout; a cancellation also ends the wait, after which the
            // search returns false at its first check or at the end.
            if (_messageCommunication == null || !SpinWait.SpinUntil(() => _messageCommunication.IsConnected || cancellationToken.IsCancellationRequested, ConnectTimeout))
            {
                FireErrorOccurredEventCallback?.Invoke(sessionId, new SearchError("Deep search: no connection to the server"));
                return false;
            }

            // Cameras are matched by the text of their object id Guid, so SelectDevices must hold
            // ids in that same form; a camera not listed is not queried.
            var cameras = cameraList.Where(camera => model.SelectDevices.Contains(camera.FQID.ObjectId.ToString())).ToList();
            var failedCameras = new HashSet<Item>();
            var missingDatabases = new HashSet<string>();

            List<DatabaseInfo> databases = DatabaseUtils.GetDatabaseNames(from, to);
            // Reversing both the database list and each database's ranges makes a descending
            // search go newest first throughout.
            if (!ascendingSortOrder)
            {
                databases.Reverse();
            }

            foreach (var database in databases)
            {
                List<Tuple<DateTime, DateTime>> ranges = queryOnlyOnce
                    ? new List<Tuple<DateTime, DateTime>> { Tuple.Create(database.StartTime, database.EndTime) }
                    : DatabaseUtils.DivideTimeRange(database.StartTime, database.EndTime, QueryTimeRange);
                if (!ascendingSortOrder)
                {
                    ranges.Reverse();
                }

                foreach (var range in ranges)
                {
                    // The SQL depends only on the range and the criteria, so it is built once per
                    // range and sent to every camera; the last argument asks for descending order
                    // to match the walk.
                    string query = ObjectTraceTableSQLCommands.QueryDataCommandJoinThumbnailTable(range.Item1, range.Item2, null, model, !ascendingSortOrder);

                    foreach (var camera in cameras)
                    {
                        // Checked before every request, so a cancellation sends no further
                        // messages.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        string cameraId = camera.FQID.ObjectId.ToString();
                        // A camera that failed once is skipped for the rest of the search, and a
                        // camera with no database file for a day is skipped for that day's
                        // remaining ranges.
                        if (failedCameras.Contains(camera) || missingDatabases.Contains(cameraId + "/" + database.Name))
                        {
                            continue;
                        }

                        // A fresh id per request, not the search session id, keys
                        // _pendingRequests, so the answers of one request never reach another.
                        var request = new QueryRequestData
                        {
                            SessionId = Guid.NewGuid().ToString(),
                            CameraId = cameraId,
                            Database = database.Name,
                            Query = query,
                            BatchResultSize = QueryBatchResultSize
                        };

                        // Blocks until this request is fully answered; onRows runs for each batch
                        // as it arrives, before Request returns.
                        var message = Request(request, rows =>
                        {
                            EnvironmentManager.Instance.Log(false, nameof(MessageCommunicationDatabaseQuerier), $"QueryResponse of {camera.Name} in {database.Name}: {rows.Count} object(s)");
                            onRows(camera, rows);
                        }, cancellationToken);
                        switch (message)
                        {
                            // Both mean the request was answered to its end, with rows or without,
                            // so the walk carries on.
                            case QueryResponseMessage.None:
                            case QueryResponseMessage.EmptyQueryResult:
                                break;
                            case QueryResponseMessage.DatabaseFileNotExist:
                                // No object was stored for the camera that day.
                                missingDatabases.Add(cameraId + "/" + database.Name);
                                break;
                            case QueryResponseMessage.QueryDatabaseCanceled:
                                return false;
                            // Covers null (timeout or send failure) and any other server message;
                            // the error is fired once per camera, since the camera is skipped
                            // afterwards, while the other cameras go on.
                            default:
                                failedCameras.Add(camera);
                                string reason = message == null ? "no answer from the server" : message.ToString();
                                EnvironmentManager.Instance.Log(true, nameof(MessageCommunicationDatabaseQuerier), $"Query of {camera.Name} in {database.Name} failed: {reason}");
                                FireErrorOccurredEventCallback?.Invoke(sessionId, new SearchError($"Deep search on {camera.Name} failed: {reason}"));
                                break;
                        }
                    }
                }
            }

            // True only when no camera failed and the search was not canceled.
            return failedCameras.Count == 0 && !cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Sends one query request and hands the rows of each answered batch to onRows until the last batch. The answer's
        /// message: None for rows, the server's error message, QueryDatabaseCanceled on cancellation, null with no answer.
        /// </summary>
        private QueryResponseMessage? Request(QueryRequestData request, Action<List<Dictionary<string, object>>> onRows, CancellationToken cancellationToken)
        {
            var responses = new BlockingCollection<QueryResponseData>();
            // Registered before sending, so an answer that comes back at once finds its
            // collection.
            _pendingRequests[request.SessionId] = responses;
            try
            {
                _messageCommunication.TransmitMessage(new Message(QueryMessageId.QueryRequest, JsonConvert.SerializeObject(request)), null, null, MessageCommunicationManager.EndPointFQID);

                // Each take waits up to 60 s for the next batch and throws
                // OperationCanceledException on cancellation; a timeout ends the loop with null.
                while (responses.TryTake(out QueryResponseData response, (int)ResponseTimeout.TotalMilliseconds, cancellationToken))
                {
                    // An error message ends the request at once; rows of earlier batches have
                    // already gone to onRows.
                    if (response.Message != QueryResponseMessage.None)
                    {
                        return response.Message;
                    }

                    if (response.Results != null && response.Results.Count > 0)
                    {
                        onRows(response.Results);
                    }

                    // A last batch that carries rows delivers them before the request ends.
                    if (response.IsLastBatch)
                    {
                        return QueryResponseMessage.None;
                    }
                }
                return null;
            }
            catch (OperationCanceledException)
            {
                return QueryResponseMessage.QueryDatabaseCanceled;
            }
            catch (MIPException e)
            {
                EnvironmentManager.Instance.Log(true, nameof(MessageCommunicationDatabaseQuerier), $"Send QueryRequest failed: {e.Message}");
                return null;
            }
            finally
            {
                // With the id removed, OnQueryResponse drops any late batch of this request.
                _pendingRequests.TryRemove(request.SessionId, out _);
            }
        }

        private object OnQueryResponse(Message message, FQID destination, FQID sender)
        {
            string responseData = message.Data as string;
            if (string.IsNullOrEmpty(responseData))
                return null;

            var queryResponseData = JsonConvert.DeserializeObject<QueryResponseData>(responseData);
            // Answers whose id no Request waits on, such as late ones after a timeout, are
            // ignored.
            if (queryResponseData?.SessionId != null && _pendingRequests.TryGetValue(queryResponseData.SessionId, out var responses))
            {
                // Adding wakes the TryTake of the Request waiting on the querying thread.
                responses.Add(queryResponseData);
            }

            return null;
        }

        /// <summary>
        /// One result per object (oid) of the camera not found before in the search: an object whose trace spans
        /// several time ranges is answered for each of them.
        /// </summary>
        private static List<SearchResultData> CreateSearchResults(Item camera, List<Dictionary<string, object>> rows, HashSet<string> foundObjects)
        {
            var results = new List<SearchResultData>();
            foreach (var row in rows)
            {
                // Rows are read by column name; first_time and last_time are Unix milliseconds in
                // UTC, so values 1000 and 6000 give a result spanning 5 seconds.
                long objectId = Convert.ToInt64(row["oid"]);
                // The key joins camera id and oid, so the same oid on two cameras gives two
                // results; HashSet.Add returns false for a repeat, which is skipped.
                if (!foundObjects.Add(camera.FQID.ObjectId + "/" + objectId))
                {
                    continue;
                }

                var beginTime = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(row["first_time"])).UtcDateTime;
                var endTime = DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(row["last_time"])).UtcDateTime;
                var objectType = row["obj_type"] as string;
                // Title and ObjectType both take obj_type, and the trigger time is the begin time.
                results.Add(new DeepSearchClientSearchResultData(GetResultId(camera, objectId))
                {
                    Title = objectType,
                    Item = camera,
                    BeginTime = beginTime,
                    TriggerTime = beginTime,
                    EndTime = endTime,
                    ObjectType = objectType,
                    ObjectAttribute = row["obj_attribute"] as string,
                    ObjectTrace = row["obj_trace"] as string,
                    ObjectThumbnail = ThumbnailTableSQLCommands.CorrelateThumbnailColumnData(row["thumbnail"] as string).ObjectImage
                });
            }
            return results;
        }

        /// <summary>
        /// The same object of a camera gets the same result id in every search.
        /// </summary>
        private static Guid GetResultId(Item camera, long objectId)
        {
            // The 8 bytes of the oid are XORed into bytes 8 to 15 of the camera's 16 Guid bytes,
            // so the id depends only on camera and oid. On a little-endian machine, oid 1 flips
            // the low bit of byte 8 and oid 256 the low bit of byte 9, while oid 0 leaves the
            // camera's own id.
            byte[] bytes = camera.FQID.ObjectId.ToByteArray();
            byte[] objectIdBytes = BitConverter.GetBytes(objectId);
            for (int i = 0; i < objectIdBytes.Length; i++)
            {
                bytes[8 + i] ^= objectIdBytes[i];
            }
            return new Guid(bytes);
        }
    }
}
