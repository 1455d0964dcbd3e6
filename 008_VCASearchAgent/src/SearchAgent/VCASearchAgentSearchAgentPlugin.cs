/*
 * Registers the VCA search with the platform: CreateSearchDefinition makes a fresh definition for
 * each search scope, and Init builds a filter category holding the shared VCA filter and its icon.
 * Close has nothing to release.
 */
using System;
using System.Collections.Generic;
using VCASearchAgent.SearchToolbar;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterCategories;
using PluginLog = VideoOS.Platform.Log;

namespace VCASearchAgent.SearchAgent
{
    public class VCASearchAgentSearchAgentPlugin : SearchAgentPlugin
    {
        public override Guid Id { get; protected set; } = new Guid("a559721f-7068-4dfd-ae88-74456d376f07");
        public override string Name { get; protected set; } = "VCASearchAgentSearchAgentPlugin";
        public override SearchFilterCategory SearchFilterCategory { get; protected set; }

        private bool _initialized = false;

        public override SearchDefinition CreateSearchDefinition(SearchScope searchScope)
        {
            return new VCASearchAgentSearchDefinition(searchScope);
        }

        public override void Init()
        {
            // The flag keeps repeated Init calls from rebuilding the category and replacing its
            // filter list.
            if (!_initialized)
            {
                var icon = VCASearchAgent.Properties.Resources.VCA;
                var filters =
                    new List<SearchFilter> { VCASearchAgentSearchDefinition.VCASearchFilter };
                SearchFilterCategory =
                    new OtherSearchFilterCategory("MELTALIX Smart Search", icon, filters);
                _initialized = true;
            }
        }

        public override void Close()
        {
        }
    }
}
