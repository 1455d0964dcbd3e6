/*
 * A toolbar action plugin with no state of its own. Init and Close do nothing, and each
 * GenerateSearchToolbarPluginInstance call returns a fresh instance carrying the button title and
 * tooltip.
 */
using DeepSearchClient.SearchAgent;
using System;
using VideoOS.Platform.Search;

namespace DeepSearchClient.SearchToolbar
{
    public class DeepSearchClientSearchToolbarPlugin : SearchToolbarPlugin
    {
        public override Guid Id { get; protected set; } = new Guid("79c45744-600b-49c5-b4ae-3213509a784b");

        public override string Name { get; protected set; } = "DeepSearchClient Search Toolbar Action";

        public override void Init()
        {
        }

        public override void Close()
        {
        }

        public override SearchToolbarPluginInstance GenerateSearchToolbarPluginInstance()
        {
            return new DeepSearchClientSearchToolbarPluginInstance
            {
                Title = "DeepSearchClient Action",
                Tooltip = "Click to invoke DeepSearchClient action"
            };
        }
    }
}
