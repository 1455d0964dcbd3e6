// Stand-in for the video-management host's SDK: background, admin and settings-panel plug-in bases, client images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract List<EnvironmentType> TargetEnvironments { get; }
    }
}

namespace VideoOS.Platform.Admin
{
    public abstract class TabPlugin { }

    public abstract class ToolsOptionsDialogPlugin { }
}

namespace VideoOS.Platform.Client
{
    /// <summary>A panel in the client's settings; its properties persist in &lt;PropertiesFolder&gt;/&lt;Id&gt;.properties (key=value lines).</summary>
    public abstract class SettingsPanelPlugin
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public abstract Guid Id { get; }
        public abstract string Title { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract void CloseUserControl();
        public abstract System.Windows.Controls.UserControl GenerateUserControl();
        public abstract bool TrySaveChanges(out string errorMessage);

        private string PropertiesFile => System.IO.Path.Combine(Configuration.Instance.Host.PropertiesFolder, Id + ".properties");

        /// <summary>
        /// The userSpecific flag is ignored here and in SaveProperties, so user-specific and shared
        /// properties end up in the same file. The SDK keeps the two kinds apart.
        /// </summary>
        public void LoadProperties(bool userSpecific)
        {
            _properties.Clear();
            if (!File.Exists(PropertiesFile))
                return;
            foreach (var line in File.ReadAllLines(PropertiesFile).Where(l => l.Contains("=")))
            {
                var at = line.IndexOf('=');
                _properties[line.Substring(0, at)] = line.Substring(at + 1);
            }
        }

        public string GetProperty(string key) => _properties.TryGetValue(key, out var value) ? value : null;

        public void SetProperty(string key, string value) => _properties[key] = value;

        public void ClearProperties() => _properties.Clear();

        public void SaveProperties(bool userSpecific)
        {
            Directory.CreateDirectory(Configuration.Instance.Host.PropertiesFolder);
            File.WriteAllLines(PropertiesFile, _properties.Select(p => p.Key + "=" + p.Value));
        }
    }
}

namespace VideoOS.Platform.UI
{
    public static class Util
    {
        public const int SDK_VSIx = 0;

        private static System.Windows.Forms.ImageList _imageList;

        /// <summary>The host's plug-in icons: one plain 16x16 image.</summary>
        public static System.Windows.Forms.ImageList ImageList
        {
            get
            {
                if (_imageList == null)
                {
                    _imageList = new System.Windows.Forms.ImageList();
                    _imageList.Images.Add(new System.Drawing.Bitmap(16, 16));
                }
                return _imageList;
            }
        }
    }
}
