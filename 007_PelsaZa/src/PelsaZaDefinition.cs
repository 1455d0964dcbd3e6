/*
 * Registers the plugin with the platform: its identity GUIDs, display name, manufacturer, icon and
 * version. Init adds the settings panel plugin only when running in the client environment, and
 * Close empties that list.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;

using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.UI;

using PelsaZa.Client;

namespace PelsaZa
{
    public class PelsaZaDefinition : PluginDefinition
    {
        internal static Guid PelsaZaPluginId = new Guid("9ffd0ba8-ea4a-4326-bced-ec4accf4edfe");
        internal static Guid PelsaZaKind = new Guid("9d5077ed-c05a-4cd9-a98e-c1f554bfe1dc");
        /// <summary>
        /// Returned as the Id of PelsaZaSettingsPanelPlugin.
        /// </summary>
        internal static Guid PelsaZaSettingsPanel = new Guid("74e0a44e-1bf0-43e2-81e9-31250c3bfe4b");

        private readonly Collection<SettingsPanelPlugin> _settingsPanelPlugins = new Collection<SettingsPanelPlugin>();

        public override void Init()
        {
            // In any other environment type the collection stays empty, so no settings panel is
            // offered there.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.Client)
            {
                _settingsPanelPlugins.Add(new PelsaZaSettingsPanelPlugin());
            }
        }

        public override void Close()
        {
            // A later Init call would add a fresh PelsaZaSettingsPanelPlugin instance, because the
            // list is cleared here.
            _settingsPanelPlugins.Clear();
        }

        public override Guid Id => PelsaZaPluginId;

        public override string Name => "MELTALIX Settings Plug-in";

        public override string Manufacturer => "MELTALIX Inc.";

        public override System.Drawing.Image Icon => VideoOS.Platform.UI.Util.ImageList.Images[VideoOS.Platform.UI.Util.SDK_VSIx];

        public override string VersionString => "1.0.0.0";

        public override Collection<SettingsPanelPlugin> SettingsPanelPlugins => _settingsPanelPlugins;
    }  
}
