/*
 * Adds an action to the search toolbar; each GenerateSearchToolbarPluginInstance call returns a
 * new action with a fixed title and tooltip, and Init and Close do nothing.
 */
using System;
using VideoOS.Platform.Search;

namespace VCASearchAgent.SearchToolbar
{
    public class VCASearchAgentSearchToolbarPlugin : SearchToolbarPlugin
    {
        public override Guid Id { get; protected set; } = new Guid("699f87d3-9407-4e24-8749-684ab2c4a460");

        public override string Name { get; protected set; } = "VCASearchAgent Search Toolbar Action";

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// A new instance is made for each call, and none is kept or reused.
        /// </summary>
        public override SearchToolbarPluginInstance GenerateSearchToolbarPluginInstance()
        {
            var action = new VCASearchAgentSearchToolbarPluginInstance();
            action.Title = "VCASearchAgent Action";
            action.Tooltip = "Click to invoke VCASearchAgent action";
            return action;
        }
    }
}
