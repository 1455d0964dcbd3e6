/*
 * Runs one deep search per scope. Both platform Search overloads reduce their input to a session
 * id, a time range, the cameras, the sort direction and the single string filter value, and pass
 * these to a DeepSearchAgent owned by this definition. The agent reports back through two
 * callbacks that forward results and errors to the base class events under the same session id.
 * Init and Close are passed straight through to the agent.
 */
using DeepSearchClient.SearchAgent.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace DeepSearchClient.SearchAgent
{
    public class DeepSearchClientSearchDefinition : SearchDefinition
    {
        /// <summary>
        /// One static filter instance is shared by every definition and by the agent plugin's
        /// filter category, so GetFilterValues below finds the values entered against that same
        /// object.
        /// </summary>
        internal static readonly DeepSearchClientSearchFilter DeepSearchFilter = new DeepSearchClientSearchFilter();

        private readonly DeepSearchAgent _deepSearchAgent = new DeepSearchAgent();

        public DeepSearchClientSearchDefinition(SearchScope searchScope) : base(searchScope)
        {
        }

        public override void Init()
        {
            _deepSearchAgent.Init();
        }

        public override void Close()
        {
            _deepSearchAgent.Close();
        }

        protected override void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CancellationToken cancellationToken)
        {
            // The overload without a SearchInput carries no sort order, so it always searches
            // ascending.
            SearchInternal(sessionId, from, to, items, true, cancellationToken);
        }

        protected override void Search(SearchInput searchInput, CancellationToken cancellationToken)
        {
            // Relevance and best-match-first count as ascending; any other order, such as
            // descending, passes false.
            var ascendingSortOrder = searchInput.SortOrder == SearchSortOrder.Ascending ||
                                     searchInput.SortOrder == SearchSortOrder.Relevance ||
                                     searchInput.SortOrder == SearchSortOrder.BestMatchFirst;
            SearchInternal(searchInput.SessionId, searchInput.From, searchInput.To, searchInput.Items,
                ascendingSortOrder, cancellationToken);
        }

        private void SearchInternal(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, bool ascendingSortOrder, CancellationToken cancellationToken)
        {
            // Takes the first value set for the deep search filter. If there is no value,
            // FirstOrDefault yields null and the agent receives null. The text holds the
            // serialized criteria that the filter edit control writes.
            var filter = (StringFilterValue)SearchCriteria.GetFilterValues(DeepSearchFilter).FirstOrDefault();

            // The callbacks are assigned on every search, before the agent starts, so results and
            // errors are raised through this definition's events.
            _deepSearchAgent.FireEventCallback = FireSearchResults;
            _deepSearchAgent.FireErrorOccurredEventCallback = FireErrorMessage;

            _deepSearchAgent.Search(sessionId, from, to, items, filter, ascendingSortOrder, cancellationToken);
        }

        private void FireSearchResults(Guid sessionId, List<SearchResultData> results)
        {
            FireSearchResultsReadyEvent(sessionId, results);
        }

        private void FireErrorMessage(Guid sessionId, VideoOS.Platform.Search.Errors.SearchError searchError)
        {
            FireErrorOccurredEvent(sessionId, searchError);
        }
    }
}
