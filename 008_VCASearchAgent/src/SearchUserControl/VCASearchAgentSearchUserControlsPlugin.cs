/*
 * Supplies the search client's filter edit controls: a VCASearchAgentFilterConfiguration gets a
 * VCASearchAgentSearchFilterEditHostControl, and any other configuration falls through to the base
 * class. One host is cached with its guid and handed out again while
 * VCASearchAgentSearchFilterEditHostControl.IsExist returns true for that guid. Otherwise a new
 * host replaces the cached one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VCASearchAgent.SearchUserControl.WinForms;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterConfigurations;

namespace VCASearchAgent.SearchUserControl
{
    public class VCASearchAgentSearchUserControlsPlugin : SearchUserControlsPlugin
    {
        public override Guid Id { get; protected set; } = Guid.Parse("621ac4fb-c512-4f89-9339-6a717d402860");
        public override string Name { get; protected set; } = "VCASearchAgentUserControls";
        public override IEnumerable<Guid> SearchResultUserControlTypes { get; protected set; } = Enumerable.Empty<Guid>();
        /// <summary>
        /// This is the only configuration type the plugin claims, and the only one
        /// CreateSearchFilterEditControl handles itself.
        /// </summary>
        public override IEnumerable<Type> SearchFilterConfigurationTypes { get; protected set; } = new[] {typeof(VCASearchAgentFilterConfiguration)};

        private KeyValuePair<Guid, VCASearchAgentSearchFilterEditHostControl> _hostControl;
        public override SearchResultUserControl CreateSearchResultUserControl(Guid searchResultUserControlType)
        {
            return base.CreateSearchResultUserControl(searchResultUserControlType);
        }

        public override SearchFilterEditControl CreateSearchFilterEditControl(FilterConfigurationBase filterConfiguration)
        {
            if (filterConfiguration is VCASearchAgentFilterConfiguration)
            {
                VCASearchAgentSearchFilterEditHostControl host = null;
                // An unset pair, with an empty Guid and a null host, means no host is cached yet;
                // a guid that IsExist rejects also forces a new host.
                if (_hostControl.Equals(default(KeyValuePair<Guid, VCASearchAgentSearchFilterEditHostControl>)) || !VCASearchAgentSearchFilterEditHostControl.IsExist(_hostControl.Key))
                {
                    host = new VCASearchAgentSearchFilterEditHostControl();
                    _hostControl = new KeyValuePair<Guid, VCASearchAgentSearchFilterEditHostControl>(host.guid, host);
                }
                else
                {
                    host = _hostControl.Value;
                }

                return host;
            }

            return base.CreateSearchFilterEditControl(filterConfiguration);
        }
    }
}
