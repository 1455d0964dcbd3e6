/*
 * Code-behind for the search mode panel; its constructor only loads the layout and bindings
 * declared in its XAML file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.ViewModels;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for SearchModePanelView.xaml
    /// </summary>
    public partial class SearchModePanelView : UserControl
    {
        public SearchModePanelView()
        {
            InitializeComponent();
        }
    }
}
