/*
 * Code-behind for the license plate beta button; its constructor only loads the content declared
 * in XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for LicensePlateBetaButtonView.xaml
    /// </summary>
    public partial class LicensePlateBetaButtonView : UserControl
    {
        public LicensePlateBetaButtonView()
        {
            InitializeComponent();
        }
    }
}
