/*
 * Code-behind for the license plate text box view; its constructor only loads the content declared
 * in XAML.
 */
using System.Windows.Controls;
using System.Windows;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for LicensePlateTextBoxView.xaml
    /// </summary>
    public partial class LicensePlateTextBoxView : UserControl
    {
        public LicensePlateTextBoxView()
        {
            InitializeComponent();
        }
    }
}
