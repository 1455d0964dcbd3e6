using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MELTALIX.Search.QueryMessage
{
    /// <summary>
    /// Starts a search of the databases between From and To; Filter is a SearchCriteriaModel JSON.
    /// </summary>
    public class StartSearchRequestData
    {
        public string SessionId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string Filter { get; set; }
        public bool IsAscendingOrder { get; set; }
    }

    public class StopSearchRequestData
    {
        public string SessionId { get; set; }
    }

    public class SearchCompletedResponseData
    {
        public string SessionId { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class VCACapsRequestData
    {
        public List<string> CameraIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Each result holds "CameraId" and "Capability".
    /// </summary>
    public class VCACapsResponseData
    {
        public List<Dictionary<string, object>> Results { get; set; } = new List<Dictionary<string, object>>();
    }
}
