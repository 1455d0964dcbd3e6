using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;
using DeepSearchServer.Properties;

namespace DeepSearchServer
{
    public class DeepSearchServerDefinition : PluginDefinition
    {
        private List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();
        private List<string> _messageIdStrings = new List<string>();

        private List<TabPlugin> _tabPlugins = new List<TabPlugin>();
        private List<ToolsOptionsDialogPlugin> _toolsOptionsDialogPlugins = new List<ToolsOptionsDialogPlugin>();

        internal static Guid DeepSearchServerPluginId = new Guid("9b8167d2-b307-433b-aedc-c67c39ae5306");
        internal static Guid DeepSearchServerKind = new Guid("a3dd4e40-0d15-4261-96d9-eab54bd0ce46");
        internal static Guid DeepSearchServerBackgroundPluginId = new Guid("4c9221c5-e0ab-4a44-a00f-1e115baf8267");
        internal static Guid DeepSearchServerTabPluginId = new Guid("fb5946fc-892d-4a04-8c12-f5fc97ece05f");
        internal static Guid DeepSearchServerToolsOptionDialogPluginId = new Guid("44444444-4444-4444-4444-444444444444");

        internal static string LOGTAG = "DeepSearchServer";

        private static Image _treeNodeImage = Resources.DummyItem;
        private static Image _topTreeNodeImage = Resources.Server;
        private UserControl _treeNodeInfoUserControl = null;


        /// <summary>
        /// Image used for tree nodes
        /// </summary>
        internal static Image TreeNodeImage
        {
            get { return _treeNodeImage; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override void Init()
        {
            _backgroundPlugins.Add(new Background.DeepSearchServerBackgroundPlugin());
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override void Close()
        {
            _backgroundPlugins.Clear();
        }

        /// <summary>
        /// The messages that the plugin definition has defined.
        /// </summary>
        public override List<string> PluginDefinedMessageIds
        {
            get { return _messageIdStrings; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override Guid Id
        {
            get { return DeepSearchServerPluginId; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override Guid SharedNodeId
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override string Name
        {
            get
            { return AssemblyInfo.ProductName; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override string Manufacturer
        {
            get
            { return AssemblyInfo.CompanyName; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override string VersionString
        {
            get
            { return AssemblyInfo.Version; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override Image Icon
        {
            get { return _topTreeNodeImage; }
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override ICollection<TabPlugin> TabPlugins
        {
            get { return _tabPlugins; }
        }

        /// <summary>
        /// Return the tools options dialog plugins
        /// By default, return an empty collection. Override to define specific dialogs if needed
        /// </summary>
        public override List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins
        {
            get { return _toolsOptionsDialogPlugins; }
        }

        /// <summary>
        /// Displays the plugin's help page
        /// </summary>
        public override UserControl GenerateUserControl()
        {
            _treeNodeInfoUserControl = new Admin.HelpPage();
            return _treeNodeInfoUserControl;
        }

        /// <summary>
        /// Overrides base class behaviour
        /// </summary>
        public override bool UserControlFillEntirePanel
        {
            get { return false; }
        }

        /// <summary>
        /// The background plugins that the plugin definition has defined.
        /// </summary>
        public override List<BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }
    }
}
