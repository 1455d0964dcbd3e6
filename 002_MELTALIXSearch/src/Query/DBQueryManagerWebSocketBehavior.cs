using Newtonsoft.Json;
using System;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// The message of DBQueryManagerWebSocketBehavior
    /// </summary>
    public class DBQueryManagerWebSocketBehaviorMessage
    {
        /// <summary>
        /// The comamnd of request, "Start" or "Stop"
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// The json string of StartSearchRequestData or StopSearchRequestData of the specified command
        /// </summary>
        public string QueryMessageData { get; set; }
    }

    /// <summary>
    /// DBQueryManagerWebSocketBehavior
    /// </summary>
    public class DBQueryManagerWebSocketBehavior : WebSocketBehavior
    {
        #region Public Properties and Methods
        /// <summary>
        /// The folder path of database folder.
        /// </summary>
        public string DatabaseFolder { get; set; } = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MELTALIX Inc\Milestone\ObjectMetaInfo");

        /// <summary>
        /// Called when the WebSocket gets an error.
        /// </summary>
        /// <param name="e">Error info</param>
        protected override void OnError(ErrorEventArgs e)
        {
            Console.WriteLine("OnError: {0}", e.Message);
        }

        /// <summary>
        /// Called when the WebSocket connection has been closed.
        /// </summary>
        /// <param name="e">Close info</param>
        protected override void OnClose(CloseEventArgs e)
        {
            Console.WriteLine("OnClose: {0}", e.Reason);
        }

        /// <summary>
        /// Called when the <see cref="WebSocket"/> receives a WebSocket frame.
        /// </summary>
        /// <param name="e">Message info</param>
        protected override void OnMessage(MessageEventArgs e)
        {
            lock (_lock)
            {
                _requestCnt++;
                Console.WriteLine(string.Format("OnMessage {0} {1}", _requestCnt, e.Data));
                try
                {
                    // Try to deserialize DBQueryManagerWebSocketBehaviorMessage for verification
                    var data = JsonConvert.DeserializeObject<DBQueryManagerWebSocketBehaviorMessage>(e.Data);
                    if (data != null)
                    {
                        // Setup response handler for QueryDatabase function.
                        _dbQueryRequestHandler.DatabaseFolder = DatabaseFolder;
                        _dbQueryRequestHandler.FireResultCallback = new Action<string>(
                            (jsonResponse) =>
                            {
                                System.Diagnostics.Trace.WriteLine(string.Format("[Thread {0}] _dbQueryRequestHandler.FireResultCallback", Thread.CurrentThread.ManagedThreadId));
                                Send(jsonResponse);
                            });

                        // Setup DBQueryRequestHandler to the query manager.
                        _queryManager.DBQueryRequestHandler = _dbQueryRequestHandler;
                        _queryManager.SearchCompleted = SearchCompleted;

                        // Process the specified command
                        if (data.Command == "Start")
                        {
                            if (!_queryManager.StartSearch(_senderId, data.QueryMessageData))
                            {
                                Send("Invalid start request");
                            }
                        }
                        else if (data.Command == "Stop")
                        {
                            if (!_queryManager.StopSearch(_senderId, data.QueryMessageData))
                            {
                                Send("Invalid stop request");
                            }
                        }
                        else
                        {
                            Send("Request is not supported");
                        }
                    }
                    else
                    {
                        Send("Request is not supported");
                    }
                }
                catch (Exception )
                {
                    Console.WriteLine("Request is not a valid json string: {0}", e.Data);
                    Send("Request is not supported");
                }
            }
        }

        /// <summary>
        /// Called when the search task is completed.
        /// </summary>
        /// <param name="jsonResponse"></param>
        private void SearchCompleted(string jsonResponse)
        {
            Console.WriteLine("SearchCompleted: {0}", jsonResponse);
            Send(jsonResponse);
        }
        #endregion
        #region Private Variables
        private string _senderId = "DemoSender";
        private DBQueryManager _queryManager = new DBQueryManager();
        private DBQueryRequestHandler _dbQueryRequestHandler = new DBQueryRequestHandler();
        private readonly object _lock = new object();    // for debug
        private int _requestCnt = 0;                     // for debug
        #endregion
    }
}
