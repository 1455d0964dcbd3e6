/*
 * Code-behind for the re-search view; its constructor only loads the layout and bindings declared
 * in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for ReSearchView.xaml
    /// </summary>
    public partial class ReSearchView: UserControl
    {
        public ReSearchView()
        {
            InitializeComponent();
        }
    }
}
