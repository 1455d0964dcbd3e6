using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for SearchButtonView.xaml
    /// </summary>
    public partial class SearchButtonView : UserControl
    {
        public SearchButtonView()
        {
            InitializeComponent();
        }
    }
}
