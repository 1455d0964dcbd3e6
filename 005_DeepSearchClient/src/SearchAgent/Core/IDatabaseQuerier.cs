/*
 * Contract for a component that runs search queries over a time range and camera list. It reports
 * results and errors through settable callbacks, each keyed by a session Guid.
 */
using System;
using System.Collections.Generic;
using MELTALIX.Search.WPF.Models;
using VideoOS.Platform;
using VideoOS.Platform.Search.Errors;
using VideoOS.Platform.Search;
using System.Threading;

namespace DeepSearchClient.SearchAgent.Core
{
    internal interface IDatabaseQuerier
    {
        void Init();
        void Close();
        Action<Guid, List<SearchResultData>> FireEventCallback { get; set; }
        Action<Guid, SearchError> FireErrorOccurredEventCallback { get; set; }
        /// <summary>
        /// The cancellation token lets the caller stop a running query.
        /// </summary>
        bool Query(Guid sessionId, DateTime from, DateTime to, List<Item> cameraList, SearchCriteriaModel model, bool queryOnlyOnce, bool ascendingSortOrder, CancellationToken cancellationToken);
    }
}
