using System.Windows.Controls;
using MELTALIX.Search.Core.Model;
using MELTALIX.Search.WPF.Strategy;
using MELTALIX.Search.WPF.ViewModels;
using MELTALIX.Search.WPF.Commands;
using System.Windows;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// SearchResultWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class SearchResultWindowView : UserControl
    {
        public SearchResultWindowView()
        {
            InitializeComponent();
        }
    }
}
