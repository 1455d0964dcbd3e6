using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// DBQueryManager
    /// </summary>
    public class DBQueryManager
    {
        #region Public Properties and Methods
        /// <summary>
        /// The result size of each query request
        /// </summary>
        public const int QueryBatchResultSize = 500;

        /// <summary>
        /// DBQueryRequestHandler
        /// </summary>
        public IQueryRequestDataHandler DBQueryRequestHandler { get; set; }

        /// <summary>
        /// SearchCompleted
        /// </summary>
        public Action<string> SearchCompleted { get; set; }

        /// <summary>
        /// LogPrint
        /// </summary>
        public Action<string> LogPrint { get; set; } = message => Trace.WriteLine(message);

        /// <summary>
        /// Init
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Close
        /// </summary>
        public void Close()
        {
            // Stop all query tasks
            DeleteAllTokens();
        }

        /// <summary>
        /// StartSearch
        /// </summary>
        /// <param name="senderId">senderId is used to distinguish between query requests from different senders.</param>
        /// <param name="request">Json string of StartSearchRequestData</param>
        /// <returns>
        /// False : Parse requesrt failed or token key is already exist or failed to create new token.
        /// True : Parsing request succeeded and created token successfully then execute search task asynchronously.
        /// </returns>
        public bool StartSearch(string senderId, string request)
        {
            Trace.WriteLine(string.Format("[Thread {0}] Got start search request : {1}", Thread.CurrentThread.ManagedThreadId, request));
            StartSearchRequestData data = DeserializeStartSearchRequestData(request);
            if (data == null)
            {
                Trace.WriteLine(string.Format("[Thread {0}] Fail to start search : invalid request string", Thread.CurrentThread.ManagedThreadId));
                return false;
            }

            // All requests have the same sender id and session id will use the same cancellation token.
            string tokenKey = GetTokenKey(senderId, data.SessionId);

            // Create cancellation token
            Trace.WriteLine(string.Format("[Thread {0}] Try to start a new task : {1}", Thread.CurrentThread.ManagedThreadId, tokenKey));
            var cancelTokenSource = CreateToken(tokenKey);
            if (cancelTokenSource == null)
            {
                Trace.WriteLine(string.Format("[Thread {0}] Fail to start search : invalid token", Thread.CurrentThread.ManagedThreadId));
                return false;
            }

            // Execute search task asynchronously
            var cancellationToken = cancelTokenSource.Token;
            Task.Run(() => RunSearchTask(data, tokenKey, cancellationToken));
            return true;
        }

        /// <summary>
        /// Cancel existed search task.
        /// </summary>
        /// <param name="senderId">senderId is used to distinguish between query requests from different senders.</param>
        /// <param name="request">Json string of StopSearchRequestData</param>
        /// <returns>
        /// False : Parse requesrt failed.
        /// True : Parsing request succeeded then remove token and try to cancel that search task.
        /// </returns>
        public bool StopSearch(string senderId, string request)
        {
            Trace.WriteLine(string.Format("[Thread {0}] Got stop search request : {1}", Thread.CurrentThread.ManagedThreadId, request));
            StopSearchRequestData data = DeserializeStopSearchRequestData(request);
            if (data == null)
            {
                Trace.WriteLine(string.Format("[Thread {0}] Fail to stop search : invalid request string", Thread.CurrentThread.ManagedThreadId));
                return false;
            }

            // All requests have the same sender id and session id will use the same cancellation token.
            string tokenKey = GetTokenKey(senderId, data.SessionId);

            // Remove and cancel token
            Trace.WriteLine(string.Format("[Thread {0}] Try to cancel task : {1}", Thread.CurrentThread.ManagedThreadId, tokenKey));
            DeleteToken(tokenKey);
            return true;
        }
        #endregion

        #region Static Helper Methods
        /// <summary>
        /// Deserialize StartSearchRequestData
        /// </summary>
        /// <param name="request">StartSearchRequestData string</param>
        /// <returns></returns>
        protected static StartSearchRequestData DeserializeStartSearchRequestData(string request)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<StartSearchRequestData>(request);
                if (data == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(data.SessionId))
                {
                    return null;
                }

                if (data.From == DateTime.MinValue || data.To == DateTime.MinValue)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(data.Filter))
                {
                    return null;
                }

                // Try to validate search critirea json string
                try
                {
                    JsonConvert.DeserializeObject<SearchCriteriaModel>(data.Filter);
                }
                catch (Exception)
                {
                    return null;
                }

                return data;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Deserialize StopSearchRequestData
        /// </summary>
        /// <param name="request">StopSearchRequestData string</param>
        /// <returns></returns>
        protected static StopSearchRequestData DeserializeStopSearchRequestData(string request)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<StopSearchRequestData>(request);
                if (data == null)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(data.SessionId))
                {
                    return null;
                }

                return data;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Get token key
        /// </summary>
        /// <param name="senderId">senderId</param>
        /// <param name="sessionId">sessionId</param>
        /// <returns></returns>
        protected static string GetTokenKey(string senderId, string sessionId)
        {
            string tokenKey = "key";
            if (!string.IsNullOrEmpty(senderId))
            {
                tokenKey += "-" + senderId;
            }
            if (!string.IsNullOrEmpty(sessionId))
            {
                tokenKey += "-" + sessionId;
            }
            return tokenKey;
        }
        #endregion
        #region Token Maintentance Methods
        /// <summary>
        /// Create new token
        /// </summary>
        /// <param name="tokenKey">The specified token key</param>
        /// <returns></returns>
        protected CancellationTokenSource CreateToken(string tokenKey)
        {
            // If key is already exist, try to delete it.
            if (_tokens.ContainsKey(tokenKey))
            {
                DeleteToken(tokenKey);
            }

            // Try to create new token
            Trace.WriteLine(string.Format("[Thread {0}] Try to create new token : {1}", Thread.CurrentThread.ManagedThreadId, tokenKey));
            var cancelTokenSource = new CancellationTokenSource();
            if (_tokens.TryAdd(tokenKey, cancelTokenSource))
            {
                return cancelTokenSource;
            }

            // Failed to create new token.
            cancelTokenSource.Dispose();
            return null;
        }

        /// <summary>
        /// Delete existed token
        /// </summary>
        /// <param name="tokenKey">The specified token key</param>
        protected void DeleteToken(string tokenKey)
        {
            if (_tokens.TryRemove(tokenKey, out CancellationTokenSource cts))
            {
                Trace.WriteLine(string.Format("[Thread {0}] Try to remove token : {1}", Thread.CurrentThread.ManagedThreadId, tokenKey));
                cts.Cancel();
                cts.Dispose();
            }
        }

        /// <summary>
        /// Delete all existed tokens
        /// </summary>
        protected void DeleteAllTokens()
        {
            foreach (var pair in _tokens)
            {
                pair.Value.Cancel();
                pair.Value.Dispose();
            }
            _tokens.Clear();
        }
        #endregion
        #region Search
        /// <summary>
        /// RunSearchTask
        /// </summary>
        /// <param name="data">StartSearchRequestData</param>
        /// <param name="tokenKey">Token key is used to mark search task.</param>
        /// <param name="cancellationToken">cancelationToken is used to cancel search task.</param>
        private void RunSearchTask(StartSearchRequestData data, string tokenKey, CancellationToken cancellationToken)
        {
            LogPrint($"[Query] [{tokenKey}] Search task is started");
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Status
            DBQueryStatus status = DBQueryStatus.Success;

            // SearchCriteria
            try
            {
                // Convert SearchCriteriaModel
                var model = JsonConvert.DeserializeObject<SearchCriteriaModel>(data.Filter);

                // Build result filters
                List<IObjectMetaFilter> filters = new List<IObjectMetaFilter>();
                if (model.IsReidSearch)
                {
                    var reidFilter = new PeopleReidFilter(DBQueryRequestHandler);
                    if (reidFilter.SetOptions(model))
                    {
                        filters.Add(reidFilter);
                    }
                }

                // Get the list of database function.
                List<DatabaseInfo> dbs = DatabaseUtils.GetDatabaseNames(data.From, data.To);
                if (!data.IsAscendingOrder)
                {
                    dbs.Reverse();
                }

                // Process query for database function one by one.
                foreach (var db in dbs)
                {
                    // Check if the cancellation token has been canceled.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        status = DBQueryStatus.Canceled;
                        break;
                    }

                    // Divide the day's time window into 10-minute ranges.
                    List<Tuple<DateTime, DateTime>> ranges = DatabaseUtils.DivideTimeRange(db.StartTime, db.EndTime, new TimeSpan(0, 0, 10, 0));
                    if (!data.IsAscendingOrder)
                    {
                        ranges.Reverse();
                    }

                    // Process query for time range one by one.
                    List<string> failedCameraIds = new List<string>();
                    foreach (var range in ranges)
                    {
                        // Check if the cancellation token has been canceled.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            status = DBQueryStatus.Canceled;
                            break;
                        }

                        // Build sql command
                        string query = ObjectTraceTableSQLCommands.QueryDataCommandJoinThumbnailTable(range.Item1, range.Item2, null, model, !data.IsAscendingOrder);

                        // Process query for all cameras one by one.
                        foreach (var cameraId in model.SelectDevices)
                        {
                            // Check if the cancellation token has been canceled.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                status = DBQueryStatus.Canceled;
                                break;
                            }

                            // Don't query for failed camera id until reset start search request.
                            if (!failedCameraIds.Contains(cameraId))
                            {
                                var queryRequestData = new QueryRequestData()
                                {
                                    SessionId = data.SessionId,
                                    CameraId = cameraId,
                                    Database = db.Name,
                                    Query = query,
                                    BatchResultSize = QueryBatchResultSize
                                };

                                // Query from database
                                var result = ExecuteDBQueryRequestDelegate(queryRequestData, filters, cancellationToken);
                                if (result != DBQueryStatus.Success)
                                {
                                    Trace.WriteLine(string.Format("[Thread {0}] Execute DB query request failed : {1}", Thread.CurrentThread.ManagedThreadId, cameraId));
                                    failedCameraIds.Add(cameraId);
                                }
                            }
                        }
                    }

                    // Check every camera failed or not.
                    if (status == DBQueryStatus.Success)
                    {
                        status = failedCameraIds.Count == 0 ? DBQueryStatus.Success : DBQueryStatus.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                status = DBQueryStatus.Failure;
            }

            // Remove token, unless a new search of the same key has replaced it
            if (!cancellationToken.IsCancellationRequested)
            {
                Trace.WriteLine(string.Format("[Thread {0}] Search task is finished: {1}", Thread.CurrentThread.ManagedThreadId, tokenKey));
                if (_tokens.TryGetValue(tokenKey, out CancellationTokenSource cts) && cts.Token == cancellationToken
                    && ((ICollection<KeyValuePair<string, CancellationTokenSource>>)_tokens).Remove(new KeyValuePair<string, CancellationTokenSource>(tokenKey, cts)))
                {
                    cts.Dispose();
                }
            }
            else
            {
                Trace.WriteLine(string.Format("[Thread {0}] Search task is canceled: {1}", Thread.CurrentThread.ManagedThreadId, tokenKey));
            }

            // Send search completed message
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            string runTime = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
            LogPrint($"[Query] [{tokenKey}] Search task completed, runtime = {runTime}");
            this.SendCompletedMessage(data.SessionId, status);
        }

        /// <summary>
        /// Execute DBQueryRequestDelegate
        /// </summary>
        /// <param name="requestData">the query request with an id and database query command.</param>
        /// <param name="filters">The list of IObjectMetaFilter</param>
        /// <param name="cancellationToken">Used to cancel database query task.</param>
        /// <returns></returns>
        private DBQueryStatus ExecuteDBQueryRequestDelegate(QueryRequestData requestData, List<IObjectMetaFilter> filters, CancellationToken cancellationToken)
        {
            DBQueryStatus status = DBQueryStatus.Failure;
            if (DBQueryRequestHandler == null)
            {
                return DBQueryStatus.Failure;
            }

            // Lock for debug
            lock (_lock)
            {
                // Timeout in sconds
                int timeout = 60;

                // Fired to cancel after the specified delay in milliseconds elapsed.
                CancellationTokenSource internalTokenSource = new CancellationTokenSource();
                internalTokenSource.CancelAfter(TimeSpan.FromSeconds(timeout));

                // Creates a new token that will be canceled when the provided token or internal token is canceled.
                CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, internalTokenSource.Token);

                // Start a DatabaseQueryRequest task
                List<Dictionary<string, object>> results;
                QueryResponseMessage responseMessage = DBQueryRequestHandler.QueryDatabase(requestData, out results, linkedTokenSource.Token);
                if (responseMessage == QueryResponseMessage.None || QueryResponseMessage.EmptyQueryResult == responseMessage)
                {
                    status = DBQueryStatus.Success;
                    foreach (IObjectMetaFilter filter in filters)
                    {
                        if (filter.ApplyFilter(results, out List<Dictionary<string, object>> filteredResults))
                        {
                            results = filteredResults;
                        }
                    }
                }
                else
                {
                    LogPrint($"[Query] Execute DB query request on camera {requestData.CameraId} failed. ({responseMessage})");
                }

                // Send DatabaseQueryResponse messages
                DBQueryRequestHandler.SendQueryResponseData(requestData, responseMessage, results);

                // Timeout
                if (internalTokenSource.IsCancellationRequested)
                {
                    Trace.WriteLine(string.Format("[Thread {0}] Execute DB query request timeout. ({1} sec)", Thread.CurrentThread.ManagedThreadId, timeout));
                    LogPrint($"[Query] Execute DB query request on camera {requestData.CameraId} timeout. ({timeout} sec)");
                    status = DBQueryStatus.Canceled;
                }

                // Dispose sources
                internalTokenSource.Dispose();
                linkedTokenSource.Dispose();
                return status;
            }
        }
        #endregion
        #region Send Messages
        /// <summary>
        /// SendCompletedMessage
        /// </summary>
        /// <param name="sessionId">sessionId</param>
        /// <param name="status">search status</param>  
        private void SendCompletedMessage(string sessionId, DBQueryStatus status)
        {
            var completedResponseMessage = new SearchCompletedResponseData()
            {
                SessionId = sessionId,
                Success = (status == DBQueryStatus.Success),
                ErrorMessage = status.ToString()
            };
            this.SearchCompleted?.Invoke(completedResponseMessage.ToString());
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// The collection of tokens
        /// To improve pressure test result based on 1 request per node (Key = requestkey & sendkey, Value = CancellationTokenSource)
        /// </summary>
        protected readonly ConcurrentDictionary<string, CancellationTokenSource> _tokens = new ConcurrentDictionary<string, CancellationTokenSource>();
        private readonly object _lock = new object();
        #endregion
    }
}
