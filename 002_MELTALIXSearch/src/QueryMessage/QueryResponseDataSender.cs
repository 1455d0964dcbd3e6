/*
 * Serializes query results and errors into QueryResponseData JSON and passes each message to
 * FireResultCallback, splitting rows into batches and flagging the final one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MELTALIX.Search.QueryMessage
{
    /// <summary>
    /// Turns query results into QueryResponseData JSON strings and hands each to FireResultCallback.
    /// </summary>
    public class QueryResponseDataSender
    {
        public Action<string> FireResultCallback { get; set; }

        public void SendErrorMessageResults(string sessionId, QueryResponseMessage message)
        {
            Send(new QueryResponseData { SessionId = sessionId, Message = message, IsLastBatch = true });
        }

        public void SendQueryBatchResults(string sessionId, List<Dictionary<string, object>> results, int batchSize)
        {
            // A zero or negative batchSize sends everything at once; Math.Max keeps size at least
            // 1, so an empty list doesn't divide by zero.
            int size = batchSize > 0 ? batchSize : Math.Max(results.Count, 1);
            // Ceiling division with at least one batch: 5 rows at size 2 give batches of 2, 2 and
            // 1, and no rows still give one empty batch marked IsLastBatch.
            int batchCount = Math.Max((results.Count + size - 1) / size, 1);
            for (int i = 0; i < batchCount; i++)
            {
                Send(new QueryResponseData
                {
                    SessionId = sessionId,
                    Message = QueryResponseMessage.None,
                    Results = results.Skip(i * size).Take(size).ToList(),
                    IsLastBatch = i == batchCount - 1
                });
            }
        }

        private void Send(QueryResponseData data)
        {
            FireResultCallback?.Invoke(JsonConvert.SerializeObject(data));
        }
    }
}
