/*
 * Toolbar action that ignores the selected results, shows a fixed message box when activated and
 * returns the default result; Init and Close do nothing.
 */
using System.Collections.Generic;
using System.Windows;
using VideoOS.Platform.Search;

namespace VCASearchAgent.SearchToolbar
{
    public class VCASearchAgentSearchToolbarPluginInstance : SearchToolbarPluginInstance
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

            //Return the action result
            return ActivateResult.Default;
        }
    }
}
