// Stand-in for the video-management host's SDK: the host side (one plain JSON configuration file, the recording server's device driver, camera states).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    /// <summary>What the host program does before it loads plug-ins: read the configuration, take an environment type, start the device driver.</summary>
    public static class HostStandIn
    {
        private static object _driver;

        public static void Start(string configurationFile, EnvironmentType environmentType)
        {
            Configuration.Instance.Host = HostConfiguration.Load(configurationFile);
            EnvironmentManager.Instance.EnvironmentType = environmentType;
            if (_driver == null)
            {
                _driver = EnvironmentManager.Instance.RegisterReceiver(OnDriverCommand, new MessageIdFilter("Control.DriverCommand"));
            }
        }

        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>The recording server's device driver: "GET:&lt;path&gt;" + parameter goes to the camera's HTTP address as a GET.</summary>
        private static object OnDriverCommand(Message message, FQID destination, FQID sender)
        {
            var command = message.Data as DriverCommandData;
            if (command == null)
                return null;
            Task.Run(async () =>
            {
                var response = new DriverResponseData { SyncObject = command.SyncObject };
                try
                {
                    var address = Configuration.Instance.Host.CameraAddress(destination);
                    if (address == null || command.Command == null || !command.Command.StartsWith("GET:", StringComparison.Ordinal))
                        throw new MIPException("unsupported driver command " + command.Command + " for " + destination);
                    var url = address.TrimEnd('/') + "/" + command.Command.Substring(4).TrimStart('/') +
                              (string.IsNullOrEmpty(command.Parameter) ? "" : "?" + command.Parameter);
                    using (var http = await Http.GetAsync(url).ConfigureAwait(false))
                    {
                        response.Response = await http.Content.ReadAsStringAsync().ConfigureAwait(false);
                        response.Success = http.IsSuccessStatusCode;
                    }
                }
                catch (Exception e)
                {
                    response.Success = false;
                    response.Response = e.Message;
                }
                EnvironmentManager.Instance.PostMessage(new Message("Control.DriverResponse", response), destination);
            });
            return null;
        }
    }

    internal class HostConfiguration
    {
        public string ManagementServer = "";
        public string MetadataFolder = "metadata";
        public string PropertiesFolder = "properties";
        public readonly List<Item> Folders = new List<Item>();
        public readonly List<Item> Items = new List<Item>();
        public readonly List<ConfigurationItems.RecordingServer> RecordingServers = new List<ConfigurationItems.RecordingServer>();
        private readonly Dictionary<Guid, string> _cameraAddresses = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, string> _metadataStorages = new Dictionary<Guid, string>();

        public static HostConfiguration Load(string file)
        {
            var json = JObject.Parse(File.ReadAllText(file));
            var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file));
            var c = new HostConfiguration
            {
                ManagementServer = (string)json["ManagementServer"] ?? "localhost",
                MetadataFolder = System.IO.Path.Combine(folder, (string)json["MetadataFolder"] ?? "metadata"),
                PropertiesFolder = System.IO.Path.Combine(folder, (string)json["PropertiesFolder"] ?? "properties"),
            };
            var serverId = new ServerId(c.ManagementServer);
            foreach (JObject rs in json["RecordingServers"] ?? new JArray())
            {
                var rsId = (Guid)rs["Id"];
                var cameraFolder = new Item(new FQID(serverId, rsId, Kind.Camera, FolderType.SystemDefined), (string)rs["Name"]);
                var metadataFolder = new Item(new FQID(serverId, rsId, Kind.Metadata, FolderType.SystemDefined), (string)rs["Name"]);
                var storages = (rs["Storages"] ?? new JArray()).Select(s => new ConfigurationItems.Storage((string)s["Path"], (int?)s["RetainMinutes"] ?? 0)).ToList();
                var hardwares = new List<ConfigurationItems.Hardware>();
                foreach (JObject hw in rs["Hardware"] ?? new JArray())
                {
                    var hwId = (Guid)hw["Id"];
                    var cameras = new List<ConfigurationItems.Camera>();
                    foreach (JObject cam in hw["Cameras"] ?? new JArray())
                    {
                        var item = new Item(new FQID(serverId, (Guid)cam["Id"], Kind.Camera, FolderType.No), (string)cam["Name"]);
                        cameraFolder.Children.Add(item);
                        c.Items.Add(item);
                        c._cameraAddresses[item.FQID.ObjectId] = (string)hw["Address"];
                        cameras.Add(new ConfigurationItems.Camera(item, $"Hardware[{hwId}]"));
                    }
                    foreach (JObject md in hw["Metadata"] ?? new JArray())
                    {
                        var item = new Item(new FQID(serverId, (Guid)md["Id"], Kind.Metadata, FolderType.No), (string)md["Name"]);
                        metadataFolder.Children.Add(item);
                        c.Items.Add(item);
                        c._metadataStorages[item.FQID.ObjectId] = (string)md["RecordingStorage"] ?? "";
                        var camera = c.Items.FirstOrDefault(i => i.FQID.Kind == Kind.Camera && md["Camera"] != null && i.FQID.ObjectId == (Guid)md["Camera"]);
                        if (camera != null)
                        {
                            camera.Related.Add(item);
                            item.Related.Add(camera);
                        }
                    }
                    hardwares.Add(new ConfigurationItems.Hardware((string)hw["Model"] ?? "", hwId, cameras));
                }
                c.Folders.Add(cameraFolder);
                c.Folders.Add(metadataFolder);
                c.RecordingServers.Add(new ConfigurationItems.RecordingServer(storages, hardwares));
            }
            return c;
        }

        public string CameraAddress(FQID camera) =>
            camera != null && _cameraAddresses.TryGetValue(camera.ObjectId, out var address) ? address : null;

        public string MetadataStorage(FQID metadata) =>
            metadata != null && _metadataStorages.TryGetValue(metadata.ObjectId, out var storage) ? storage : throw new MIPException("no metadata " + metadata);

        public ConfigurationItems.Camera Camera(FQID fqid) =>
            RecordingServers.SelectMany(r => r.HardwareFolder.Hardwares).SelectMany(h => h.CameraFolder.Cameras)
                .FirstOrDefault(c => c.Item.FQID.ObjectId == fqid?.ObjectId) ?? throw new MIPException("no camera " + fqid);

        public ConfigurationItems.Hardware Hardware(string path) =>
            RecordingServers.SelectMany(r => r.HardwareFolder.Hardwares).FirstOrDefault(h => path == $"Hardware[{h.Id}]") ?? throw new MIPException("no hardware " + path);

        /// <summary>The event server's current state of the cameras asked for: Responding when the camera's HTTP address takes a connection.</summary>
        public Collection<ItemState> CameraStates(IEnumerable<string> cameraIds)
        {
            var states = new Collection<ItemState>();
            foreach (var camera in Items.Where(i => i.FQID.Kind == Kind.Camera && (cameraIds == null || cameraIds.Contains(i.FQID.ObjectId.ToString()))))
            {
                states.Add(new ItemState { FQID = camera.FQID, State = Reachable(CameraAddress(camera.FQID)) ? "Responding" : "Not Responding" });
            }
            return states;
        }

        private static bool Reachable(string address)
        {
            try
            {
                var uri = new Uri(address);
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(2000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
