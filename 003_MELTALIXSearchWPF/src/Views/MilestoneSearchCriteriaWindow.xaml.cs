using System.Windows;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Dialog that edits the given search criteria.
    /// </summary>
    public partial class MilestoneSearchCriteriaWindow : Window
    {
        public MilestoneSearchCriteriaWindow(SearchCriteriaViewModel searchCriteria)
        {
            InitializeComponent();
            DataContext = searchCriteria;
        }
    }
}
