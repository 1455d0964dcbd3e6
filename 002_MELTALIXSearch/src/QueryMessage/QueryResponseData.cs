using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELTALIX.Search.QueryMessage
{
    /// <summary>
    /// One answer to a QueryRequestData: a batch of rows, or an error Message with no rows.
    /// IsLastBatch marks the final answer of the request.
    /// </summary>
    public class QueryResponseData
    {
        public string SessionId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public QueryResponseMessage Message { get; set; }

        public List<Dictionary<string, object>> Results { get; set; } = new List<Dictionary<string, object>>();
        public bool IsLastBatch { get; set; }
    }
}
