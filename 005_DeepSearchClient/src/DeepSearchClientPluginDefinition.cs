/*
 * Registers the plug-in with the VideoOS platform and exposes the four plugin objects it
 * contributes: a search agent, the search user controls, a toolbar action and a background
 * capability plugin. Init fills one private list per kind with a single new instance, and Close
 * empties the lists again. The platform reads those lists through the overriding properties, so
 * they are empty before Init and after Close. Identity, name, manufacturer, version and icon are
 * fixed values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Search;
using VideoOS.Platform.UI;

namespace DeepSearchClient
{
    public class DeepSearchClientPluginDefinition : PluginDefinition
    {
        private readonly List<SearchAgentPlugin> _searchAgentPlugins = new List<SearchAgentPlugin>();
        private readonly List<SearchUserControlsPlugin> _searchUserControlsPlugins = new List<SearchUserControlsPlugin>();
        private readonly List<SearchToolbarPlugin> _searchToolbarPlugins = new List<SearchToolbarPlugin>();
        private readonly List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();

        /// <summary>
        /// Each call appends one more instance to every list, so a second Init without a Close in
        /// between would expose every plugin twice.
        /// </summary>
        public override void Init()
        {
            _searchAgentPlugins.Add(new SearchAgent.DeepSearchClientSearchAgentPlugin());
            _searchUserControlsPlugins.Add(new SearchUserControl.DeepSearchClientSearchUserControlsPlugin());
            _searchToolbarPlugins.Add(new SearchToolbar.DeepSearchClientSearchToolbarPlugin());
            _backgroundPlugins.Add(new Background.BackgroundCapabilityPlugin());
        }

        /// <summary>
        /// Clearing keeps the same list objects that the properties hand out, so the platform then
        /// sees those lists as empty.
        /// </summary>
        public override void Close()
        {
            _searchAgentPlugins.Clear();
            _searchUserControlsPlugins.Clear();
            _searchToolbarPlugins.Clear();
            _backgroundPlugins.Clear();
        }

        public override Guid Id
        {
            get { return new Guid("c8c01ae4-637a-47a9-bf8b-ce1471526a73"); }
        }

        public override string Name
        {
            get { return "MELTALIX Deep Search Plug-in"; }
        }

        public override string Manufacturer
        {
            get { return "MELTALIX Inc."; }
        }

        public override string VersionString
        {
            get { return "1.0.1.4"; }
        }

        /// <summary>
        /// The icon is read from Util.ImageList at the position given by Util.SDK_VSIx.
        /// </summary>
        public override Image Icon
        {
            get
            {
                return Util.ImageList.Images[Util.SDK_VSIx];
            }
        }

        public override IEnumerable<SearchAgentPlugin> SearchAgentPlugins
        {
            get
            {
                return _searchAgentPlugins;
            }
        }

        public override IEnumerable<SearchUserControlsPlugin> SearchUserControlsPlugins
        {
            get
            {
                return _searchUserControlsPlugins;
            }
        }

        public override IEnumerable<SearchToolbarPlugin> SearchToolbarPlugins
        {
            get { return _searchToolbarPlugins; }
        }

        /// <summary>
        /// Unlike the other three properties, this one returns the List itself rather than an
        /// IEnumerable, so a caller can change its contents.
        /// </summary>
        public override List<BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }
    }
}
