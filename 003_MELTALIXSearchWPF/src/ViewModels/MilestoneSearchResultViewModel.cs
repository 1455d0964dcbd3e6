namespace MELTALIX.Search.WPF.ViewModels
{
    /// <summary>
    /// A search result shown in the host's result list; everything it shows comes from SearchResultViewModel.
    /// </summary>
    public class MilestoneSearchResultViewModel : SearchResultViewModel
    {
    }
}
