/*
 * Entry point for the search agent. Init builds the filter category shown in the search panel,
 * which holds the one shared deep search filter under an icon from the resources.
 * CreateSearchDefinition returns a new search definition for every scope the platform asks to
 * search.
 */
using DeepSearchClient.Properties;
using System.Collections.Generic;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterCategories;

namespace DeepSearchClient.SearchAgent
{
    public class DeepSearchClientSearchAgentPlugin : SearchAgentPlugin
    {
        /// <summary>
        /// This is static so other code can use the agent's id without an instance, and Id below
        /// takes its initial value from it.
        /// </summary>
        internal static System.Guid PluginId = new System.Guid("63c435bd-1e63-48ca-ba31-ba6025ccbf0b");

        public override System.Guid Id { get; protected set; } = PluginId;

        public override string Name { get; protected set; } = "DeepSearchClientSearchAgentPlugin";

        /// <summary>
        /// This stays null until Init assigns it.
        /// </summary>
        public override SearchFilterCategory SearchFilterCategory { get; protected set; }

        public override SearchDefinition CreateSearchDefinition(SearchScope searchScope)
        {
            return new DeepSearchClientSearchDefinition(searchScope);
        }

        public override void Init()
        {
            var icon = Resource.MeltalixDeepSearch;
            var filters = new List<SearchFilter>
            {
                DeepSearchClientSearchDefinition.DeepSearchFilter
            };
            SearchFilterCategory = new OtherSearchFilterCategory("MELTALIX Deep Search", icon, filters);
        }

        public override void Close()
        {
        }
    }
}
