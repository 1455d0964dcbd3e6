/*
 * Exposes the overlay combo box's selected index so the settings plugin can seed it when the panel
 * opens and read it back on save; the plugin treats index 1 as showing the built-in metadata
 * overlay.
 */
using System.Windows.Controls;

namespace PelsaZa.Client
{
    /// <summary>
    /// PelsaZaSettingsPanelControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PelsaZaSettingsPanelControl : UserControl
    {
        private readonly PelsaZaSettingsPanelPlugin _plugin;

        public PelsaZaSettingsPanelControl(PelsaZaSettingsPanelPlugin plugin)
        {
            _plugin = plugin;
            InitializeComponent();
        }

        /// <summary>
        /// Setting this property changes the combo box selection directly.
        /// </summary>
        public int MetadataOverlaySelectedIndex 
        { 
            get
            { 
                return _overlayComboBox.SelectedIndex; 
            }
            set
            { 
                _overlayComboBox.SelectedIndex = value; 
            }
        }
    }
}
