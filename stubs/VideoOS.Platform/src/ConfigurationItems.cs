// Stand-in for the video-management host's SDK: configuration items, read from the host's configuration file.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.ConfigurationItems
{
    public class Camera
    {
        internal Camera(Item item, string parentItemPath)
        {
            Item = item; ParentItemPath = parentItemPath;
        }

        public Camera(FQID fqid)
        {
            var camera = Configuration.Instance.Host.Camera(fqid);
            Item = camera.Item; ParentItemPath = camera.ParentItemPath;
        }

        internal Item Item { get; }
        public string Name => Item.Name;
        public string Id => Item.FQID.ObjectId.ToString();
        public string ParentItemPath { get; }
    }

    public class CameraFolder
    {
        internal CameraFolder(List<Camera> cameras) { Cameras = cameras; }
        public List<Camera> Cameras { get; }
    }

    public class Hardware
    {
        internal Hardware(string model, Guid id, List<Camera> cameras)
        {
            Model = model; Id = id; CameraFolder = new CameraFolder(cameras);
        }

        public Hardware(ServerId serverId, string path)
        {
            var hardware = Configuration.Instance.Host.Hardware(path);
            Model = hardware.Model; Id = hardware.Id; CameraFolder = hardware.CameraFolder;
        }

        internal Guid Id { get; }
        public string Model { get; }
        public CameraFolder CameraFolder { get; }
    }

    public class HardwareFolder
    {
        internal HardwareFolder(List<Hardware> hardwares) { Hardwares = hardwares; }
        public List<Hardware> Hardwares { get; }
    }

    public class Storage
    {
        internal Storage(string path, int retainMinutes) { Path = path; RetainMinutes = retainMinutes; }
        public string Path { get; }
        public int RetainMinutes { get; }
    }

    public class StorageFolder
    {
        internal StorageFolder(List<Storage> storages) { Storages = storages; }
        public List<Storage> Storages { get; }
    }

    public class RecordingServer
    {
        internal RecordingServer(List<Storage> storages, List<Hardware> hardwares)
        {
            StorageFolder = new StorageFolder(storages); HardwareFolder = new HardwareFolder(hardwares);
        }

        public StorageFolder StorageFolder { get; }
        public HardwareFolder HardwareFolder { get; }
    }

    public class RecordingServerFolder
    {
        /// <summary>
        /// serverId and path are not read in this stub: the folder always lists every recording
        /// server of the loaded configuration, whereas the SDK loads the folder that the path names
        /// on the given server.
        /// </summary>
        public RecordingServerFolder(ServerId serverId, string path)
        {
            RecordingServers = Configuration.Instance.Host.RecordingServers;
        }

        public List<RecordingServer> RecordingServers { get; }
    }

    public class Metadata
    {
        public Metadata(FQID fqid)
        {
            RecordingStorage = Configuration.Instance.Host.MetadataStorage(fqid);
        }

        /// <summary>The storage (its Path) the metadata device records to.</summary>
        public string RecordingStorage { get; }
    }
}
