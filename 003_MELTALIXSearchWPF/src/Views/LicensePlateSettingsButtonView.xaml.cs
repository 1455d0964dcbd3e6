/*
 * Code-behind for the license plate settings button; its constructor only loads the content
 * declared in XAML.
 */
using System.Windows.Controls;

namespace MELTALIX.Search.WPF.Views
{
    /// <summary>
    /// Interaction logic for LicensePlateSettingsButtonView.xaml
    /// </summary>
    public partial class LicensePlateSettingsButtonView : UserControl
    {
        public LicensePlateSettingsButtonView()
        {
            InitializeComponent();
        }
    }
}
