/*
 * Keeps one integer setting, "MetadataOverlay", in step across the stored plugin properties, the
 * static OverlayConfig flag and the settings panel control. Init loads the stored value, or falls
 * back to the current flag when nothing is stored. GenerateUserControl seeds a new control from
 * the cached field. TrySaveChanges reads the control back, rewrites the stored properties and
 * updates the flag.
 */
using System;
using System.Windows.Controls;

using VideoOS.Platform.Client;

using MELTALIX.Enhancer.Config;

namespace PelsaZa.Client
{
    public class PelsaZaSettingsPanelPlugin : SettingsPanelPlugin
    {
        private int _metadataOverlay;
        private PelsaZaSettingsPanelControl _userControl;

        public override Guid Id
        {
            get
            {
                return PelsaZaDefinition.PelsaZaSettingsPanel;
            }
        }

        public override string Title => "MELTALIX";

        public override void Close()
        {
        }

        public override void CloseUserControl()
        {
            // Once the control is dropped, TrySaveChanges keeps the cached value from Init or the
            // last save.
            _userControl = null;
        }

        public override UserControl GenerateUserControl()
        {
            _userControl = new PelsaZaSettingsPanelControl(this);
            _userControl.MetadataOverlaySelectedIndex = _metadataOverlay;
            return _userControl;
        }

        public override void Init()
        {
            LoadProperties(true);

            var properties = GetProperty("MetadataOverlay");
            if (properties != null)
            {
                _metadataOverlay = int.Parse(properties);
                // Only 1 turns the overlay on. Stored 0, 2 or any other number turns it off.
                OverlayConfig.ShowBuiltInMetadataOverlay = _metadataOverlay == 1;
            }
            else
            {
                _metadataOverlay = OverlayConfig.ShowBuiltInMetadataOverlay ? 1 : 0;
            }
        }

        public override bool TrySaveChanges(out string errorMessage)
        {
            if (_userControl != null)
            {
                _metadataOverlay = _userControl.MetadataOverlaySelectedIndex;
            }

            // After this clear, "MetadataOverlay" is the only property written back.
            ClearProperties();

            OverlayConfig.ShowBuiltInMetadataOverlay = _metadataOverlay == 1;

            SetProperty("MetadataOverlay", _metadataOverlay.ToString());

            SaveProperties(true);

            errorMessage = string.Empty;
            return true;
        }
    }
}
