/*
 * Defines the toolbar button behaviour: Activate ignores the selected results, shows a modal
 * message box, and returns the default result once the box is closed.
 */
using System.Collections.Generic;
using System.Windows;
using VideoOS.Platform.Search;
using DeepSearchClient.SearchAgent;

namespace DeepSearchClient.SearchToolbar
{
    public class DeepSearchClientSearchToolbarPluginInstance: SearchToolbarPluginInstance
    {
        public override void Init()
        {
        }

        public override void Close()
        {
        }

        public override ActivateResult Activate(IEnumerable<SearchResultData> searchResults)
        {
            MessageBox.Show("Action clicked", "Action", MessageBoxButton.OK);
            return ActivateResult.Default;
        }
    }
}
