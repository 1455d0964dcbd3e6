using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MELTALIX.Enhancer.DllLoader;
using MELTALIX.Search;
using MELTALIX.Search.CameraDriver;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;
using static MELTALIX.Search.CameraDriver.VCAPackage;

namespace MELTALIX.Search.Query
{
    interface IObjectMetaFilter
    {
        string FilterName { get; }
        bool SetOptions(object options);
        bool ApplyFilter(List<Dictionary<string, object>> inputObjects, out List<Dictionary<string, object>> outputObjects);
    }

    // Interface for platform-specific query request data handlers (Milestone, etc.).
    public interface IQueryRequestDataHandler
    {
        Action<string> FireResultCallback { get; set; }

        // Data query from a specific database (SQLite, etc.) and save to 'results', return result status.
        QueryResponseMessage QueryDatabase(QueryRequestData request, out List<Dictionary<string, object>> results, CancellationToken cancellationToken = default(CancellationToken));

        // Send query response with message and results if the response queue is enabled.
        void SendQueryResponseData(QueryRequestData request, QueryResponseMessage message, List<Dictionary<string, object>> results);
    }
}
