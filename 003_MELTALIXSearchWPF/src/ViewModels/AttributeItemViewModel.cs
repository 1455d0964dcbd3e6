/*
 * Extends the selectable item base with a settable tooltip string.
 */
namespace MELTALIX.Search.WPF.ViewModels
{
    public class AttributeItemViewModel : SelectableItemViewModel
    {
        public string ToolTip { get; set; }
    }
}
