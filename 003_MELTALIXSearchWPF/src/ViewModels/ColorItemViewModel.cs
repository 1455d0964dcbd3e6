/*
 * Extends the selectable item base with a settable color code string.
 */
namespace MELTALIX.Search.WPF.ViewModels
{
    public class ColorItemViewModel : SelectableItemViewModel
    {
        public string ColorCode { get; set; }
    }
}
