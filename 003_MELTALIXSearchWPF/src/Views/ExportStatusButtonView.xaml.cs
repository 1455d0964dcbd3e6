/*
 * Code-behind for the export status button; its constructor only loads the content declared in
 * XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for ExportStatusButtonView.xaml
    /// </summary>
    public partial class ExportStatusButtonView : UserControl
    {
        public ExportStatusButtonView()
        {
            InitializeComponent();
        }
    }
}
