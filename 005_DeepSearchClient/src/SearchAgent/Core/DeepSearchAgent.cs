using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MELTALIX.Search.WPF.Models;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.Errors;
using VideoOS.Platform.Search.FilterValues;

namespace DeepSearchClient.SearchAgent.Core
{
    /// <summary>
    /// Runs a deep search: the filter text is the SearchCriteriaModel JSON the filter editor writes; the databases of the
    /// cameras are queried through the IDatabaseQuerier, and the snapshots of the results' cameras are looked up for
    /// the result controls.
    /// </summary>
    internal class DeepSearchAgent
    {
        private readonly IDatabaseQuerier _databaseQuerier = new MessageCommunicationDatabaseQuerier();

        public Action<Guid, List<SearchResultData>> FireEventCallback { get; set; }
        public Action<Guid, SearchError> FireErrorOccurredEventCallback { get; set; }

        public void Init()
        {
            _databaseQuerier.FireEventCallback = OnSearchResults;
            _databaseQuerier.FireErrorOccurredEventCallback = (sessionId, searchError) => FireErrorOccurredEventCallback?.Invoke(sessionId, searchError);
            _databaseQuerier.Init();
        }

        public void Close()
        {
            _databaseQuerier.Close();
        }

        public void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, StringFilterValue filter, bool ascendingSortOrder, CancellationToken cancellationToken)
        {
            // Without criteria the deep search has nothing to look for.
            if (string.IsNullOrEmpty(filter?.Text))
            {
                return;
            }

            SearchCriteriaModel model;
            try
            {
                model = JsonConvert.DeserializeObject<SearchCriteriaModel>(filter.Text);
            }
            catch (JsonException e)
            {
                FireErrorOccurredEventCallback?.Invoke(sessionId, new SearchError("Invalid deep search criteria: " + e.Message));
                return;
            }

            _databaseQuerier.Query(sessionId, from, to, items.ToList(), model, false, ascendingSortOrder, cancellationToken);
        }

        private void OnSearchResults(Guid sessionId, List<SearchResultData> results)
        {
            SnapshotSearcher.Search(results.OfType<DeepSearchClientSearchResultData>());
            FireEventCallback?.Invoke(sessionId, results);
        }
    }
}
