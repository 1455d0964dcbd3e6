using System.Windows;
using System.Windows.Controls;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// DeepSearchCriteriaView.xaml 的互動邏輯
    /// </summary>
    public partial class DeepSearchCriteriaView : UserControl
    {
        public DeepSearchCriteriaView()
        {
            InitializeComponent();
        }
    }
}
