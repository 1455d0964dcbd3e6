// Stand-in for the video-management host's SDK (VideoOS.Platform): plug-in definition, items, environment and configuration, run in-process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.Search;

namespace VideoOS.Platform
{
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract string Manufacturer { get; }
        public abstract string VersionString { get; }
        public abstract System.Drawing.Image Icon { get; }
        public virtual Guid SharedNodeId => Guid.Empty;
        public virtual bool UserControlFillEntirePanel => false;
        public virtual void Init() { }
        public virtual void Close() { }
        public virtual IEnumerable<SearchAgentPlugin> SearchAgentPlugins => Enumerable.Empty<SearchAgentPlugin>();
        public virtual IEnumerable<SearchUserControlsPlugin> SearchUserControlsPlugins => Enumerable.Empty<SearchUserControlsPlugin>();
        public virtual IEnumerable<SearchToolbarPlugin> SearchToolbarPlugins => Enumerable.Empty<SearchToolbarPlugin>();
        public virtual List<BackgroundPlugin> BackgroundPlugins => new List<BackgroundPlugin>();
        public virtual List<string> PluginDefinedMessageIds => new List<string>();
        public virtual ICollection<TabPlugin> TabPlugins => new List<TabPlugin>();
        public virtual List<ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins => new List<ToolsOptionsDialogPlugin>();
        public virtual Collection<SettingsPanelPlugin> SettingsPanelPlugins => new Collection<SettingsPanelPlugin>();
        public virtual System.Windows.Forms.UserControl GenerateUserControl() => null;
    }

    public enum EnvironmentType { Client, RecordingServer }

    public enum FolderType { No, SystemDefined }

    public enum HasChildren { No, HasChildren }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135ba21-f1dc-4321-806a-6ce2017343c0");
        public static readonly Guid Metadata = new Guid("5a3c4f6e-9a51-4b7e-8d2e-6c8f1e3b7a10");
        internal static readonly Guid Server = new Guid("8d5e8a0c-2b4f-4c3e-9f1a-0b7d6e5c4a31");
    }

    public class ServerId
    {
        public ServerId(string serverHostname) { ServerHostname = serverHostname ?? ""; }
        public string ServerHostname { get; }
        public override bool Equals(object obj) => obj is ServerId other && string.Equals(ServerHostname, other.ServerHostname, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => ServerHostname.ToLowerInvariant().GetHashCode();
        public override string ToString() => ServerHostname;
    }

    public class FQID
    {
        public FQID(ServerId serverId, Guid objectId, Guid kind, FolderType folderType)
        {
            ServerId = serverId; ObjectId = objectId; Kind = kind; FolderType = folderType;
        }
        public ServerId ServerId { get; }
        public Guid ObjectId { get; }
        public Guid Kind { get; }
        public FolderType FolderType { get; }
        public override bool Equals(object obj) => obj is FQID o && o.ObjectId == ObjectId && o.Kind == Kind && o.FolderType == FolderType;
        public override int GetHashCode() => ObjectId.GetHashCode() ^ Kind.GetHashCode();
        public static bool operator ==(FQID a, FQID b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(FQID a, FQID b) => !(a == b);
        public override string ToString() => $"{ServerId}/{ObjectId}";
    }

    public class Item
    {
        internal readonly List<Item> Children = new List<Item>();
        internal readonly List<Item> Related = new List<Item>();
        internal Item(FQID fqid, string name) { FQID = fqid; Name = name; }
        public FQID FQID { get; }
        public string Name { get; }
        public HasChildren HasChildren => Children.Count > 0 ? HasChildren.HasChildren : HasChildren.No;
        public List<Item> GetChildren() => new List<Item>(Children);
        public List<Item> GetRelated() => new List<Item>(Related);
    }

    /// <summary>The management site a plug-in runs under.</summary>
    public class SiteItem
    {
        internal SiteItem(ServerId serverId) { ServerId = serverId; }
        public ServerId ServerId { get; }
    }

    public class MIPException : Exception
    {
        public MIPException(string message) : base(message) { }
    }

    /// <summary>Aliased by 008 (PluginLog); logging goes through EnvironmentManager.Log.</summary>
    public static class Log { }

    public class EnvironmentManager
    {
        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        private readonly MessageQueue _queue = new MessageQueue();

        public EnvironmentType EnvironmentType { get; internal set; } = EnvironmentType.Client;

        public SiteItem MasterSite => new SiteItem(Configuration.Instance.ServerFQID.ServerId);

        public SiteItem CurrentSite => MasterSite;

        /// <summary>
        /// The SDK writes to the host's log. This stub writes one line to standard error instead,
        /// and it ignores the exceptions argument.
        /// </summary>
        public void Log(bool error, string source, string message, Exception[] exceptions = null)
        {
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {(error ? "ERROR " : "")}[{source}] {message}");
        }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter) => _queue.Register(receiver, filter.MessageId);

        public void UnRegisterReceiver(object registration) => _queue.UnRegister(registration);

        public void PostMessage(Message message, FQID destination = null)
        {
            _queue.Post(message, destination, null);
        }
    }

    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        internal HostConfiguration Host = new HostConfiguration();

        public FQID ServerFQID => new FQID(new ServerId(Host.ManagementServer), Guid.Empty, Kind.Server, FolderType.No);

        /// <summary>The top folders holding the items of a kind: one per recording server.</summary>
        public List<Item> GetItemsByKind(Guid kind) => Host.Folders.Where(f => f.FQID.Kind == kind).ToList();

        public Item GetItem(FQID fqid) => fqid == null ? null : GetItem(fqid.ObjectId, fqid.Kind);

        public Item GetItem(Guid id, Guid kind) => Host.Items.FirstOrDefault(i => i.FQID.ObjectId == id && i.FQID.Kind == kind);
    }
}
