using System;
using System.Collections.Generic;
using System.Drawing;
using VCASearchAgent.SearchAgent;
using VCASearchAgent.SearchToolbar;
using VCASearchAgent.SearchUserControl;
using VideoOS.Platform;
using VideoOS.Platform.Search;

namespace VCASearchAgent
{
    /// <summary>
    /// Entry point the client loads; it registers the search agent, the filter user controls and
    /// the toolbar contributions.
    /// </summary>
    public class VCASearchAgentPluginDefinition : PluginDefinition
    {

        #region Public Methods

        /// <summary>
        /// Get a Guid to uniquely identify this plugin definition.
        /// </summary>
        public override Guid Id => Guid.Parse("571198e6-3c9d-4c2c-a13f-0185893d2386");

        /// <summary>
        /// Get the Name, used for display.
        /// </summary>
        public override string Name => "MELTALIX Smart Search Plug-in";

        /// <summary>
        /// Get the manufacturer name.
        /// </summary>
        public override string Manufacturer => "MELTALIX Inc.";

        /// <summary>
        /// Get a version string.
        /// </summary>
        public override string VersionString => "1.0.2.0";

        /// <summary>
        /// Get a icon to be used in client UserInterface elements for this plugin instance.
        /// </summary>
        public override Image Icon => VideoOS.Platform.UI.Util.ImageList.Images[VideoOS.Platform.UI.Util.SDK_VSIx];


        #endregion

        #region SearchAgentPlugins related

        /// <summary>
        /// Get one or more SearchAgentPlugins to contribute to the client.
        /// </summary>
        /// <returns>List of services</returns>
        public override IEnumerable<SearchAgentPlugin> SearchAgentPlugins { get; } = new SearchAgentPlugin[] { new VCASearchAgentSearchAgentPlugin() };

        #endregion

        #region SearchUserControlsPlugins related

        /// <summary>
        /// Get the plugins that provide the user controls used by the search.
        /// </summary>
        /// <returns>List of user interface elements</returns>
        public override IEnumerable<SearchUserControlsPlugin> SearchUserControlsPlugins { get; } = new SearchUserControlsPlugin[]
        {
            new VCASearchAgentSearchUserControlsPlugin()
        };

        #endregion

        #region SearchToolbarPlugins related

        /// <summary>
        /// Get the plugins that contribute to the search toolbar.
        /// </summary>
        /// <returns>List of user interface elements</returns>
        public override IEnumerable<SearchToolbarPlugin> SearchToolbarPlugins { get; } = new SearchToolbarPlugin[]
        {
            new VCASearchAgentSearchToolbarPlugin()
        };

        #endregion
    }
}
