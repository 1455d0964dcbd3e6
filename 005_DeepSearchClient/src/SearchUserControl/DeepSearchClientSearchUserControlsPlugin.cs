/*
 * Supplies the WPF controls for deep search. It creates a new result control for every result of
 * DeepSearchClientSearchResultData.ResultType, and the custom edit control for filters whose
 * configuration is DeepSearchClientFilterConfiguration. Other types fall back to the base
 * implementation.
 */
using System;
using System.Collections.Generic;
using DeepSearchClient.SearchAgent;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;

namespace DeepSearchClient.SearchUserControl
{
    public class DeepSearchClientSearchUserControlsPlugin: SearchUserControlsPlugin
    {
        public override Guid Id { get; protected set; } = new Guid("4345311f-d59a-4e5a-8dd4-1d908322907f");

        public override string Name { get; protected set; } = "DeepSearchClientUserControls";

        /// <summary>
        /// These two lists declare the result types and filter configuration types that the Create
        /// methods below handle.
        /// </summary>
        public override IEnumerable<Guid> SearchResultUserControlTypes { get; protected set; } = new[] { DeepSearchClientSearchResultData.ResultType };

        public override IEnumerable<Type> SearchFilterConfigurationTypes { get; protected set; } = new[] { typeof(DeepSearchClientFilterConfiguration) };

        /// <summary>
        /// The edit control is created on first request and then reused for the plugin's lifetime.
        /// Every deep search filter therefore shares one edit control, along with its criteria and
        /// snapshot cache.
        /// </summary>
        private DeepSearchClientSearchFilterEditControl _filterEditControl;

        public override SearchResultUserControl CreateSearchResultUserControl(Guid searchResultUserControlType)
        {
            if (searchResultUserControlType == DeepSearchClientSearchResultData.ResultType)
            {
                return new DeepSearchClientResultUserControl();
            }

            return base.CreateSearchResultUserControl(searchResultUserControlType);
        }

        public override SearchFilterEditControl CreateSearchFilterEditControl(FilterConfigurationBase filterConfiguration)
        {
            if (filterConfiguration is DeepSearchClientFilterConfiguration)
            {
                if (_filterEditControl == null)
                {
                    _filterEditControl = new DeepSearchClientSearchFilterEditControl();
                }
                return _filterEditControl;
            }

            return base.CreateSearchFilterEditControl(filterConfiguration);
        }
    }
}
