/*
 * Reads platform configuration for the agent: free space on the drive holding the database folder,
 * retention minutes per recording storage, and the IDs and items of cameras whose hardware model
 * contains a fixed marker string. It also finds related metadata items. The class holds no state,
 * so each call queries the platform again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace DeepSearchServer.Background.Core
{
    internal class DeepSearchSrvConfig
    {
        public long GetAvailableFreeSpace()
        {
            string path = DeepSearchSrvGlobals.GetDatabaseFolder();
            try
            {
                DriveInfo drive = new DriveInfo(Directory.GetDirectoryRoot(path));
                // -1 is returned instead when the drive cannot be resolved or read.
                return drive.AvailableFreeSpace;
            }
            catch { }

            return -1;
        }

        public double GetAvailableFreeSpacePercentage()
        {
            string path = DeepSearchSrvGlobals.GetDatabaseFolder();
            try
            {
                DriveInfo drive = new DriveInfo(Directory.GetDirectoryRoot(path));
                // The division is done in double. Example: 50 GB free of 200 GB gives 25.0. -1 is
                // returned on failure.
                return (drive.AvailableFreeSpace / ((double)drive.TotalSize)) * 100;
            }
            catch { }

            return -1;
        }

        /// <summary>
        /// Keyed by storage path. When several recording servers report the same path, the last one
        /// read wins.
        /// </summary>
        public Dictionary<string, int> FindStorageRetainMinutes()
        {
            Dictionary<string, int> storageRetainMinutes = new Dictionary<string, int>();

            RecordingServerFolder recordingServerFolder = new RecordingServerFolder(VideoOS.Platform.EnvironmentManager.Instance.CurrentSite.ServerId, "/RecordingServerFolder");

            RecordingServer[] recordingServers = recordingServerFolder.RecordingServers.ToArray();

            foreach (var recordingServer in recordingServers)
            {
                Storage[] storages = recordingServer.StorageFolder.Storages.ToArray();
                foreach (var storage in storages)
                {
                    if (storageRetainMinutes.ContainsKey(storage.Path))
                    {
                        storageRetainMinutes[storage.Path] = storage.RetainMinutes;
                    }
                    else
                    {
                        storageRetainMinutes.Add(storage.Path, storage.RetainMinutes);
                    }
                }
            }

            return storageRetainMinutes;
        }

        /// <summary>
        /// Returns the highest retention among the storages of the camera's related metadata items.
        /// It returns -1 for an empty map, a null camera, no matching storage, or a MIPException.
        /// </summary>
        public int GetMaxRetainMinutes(Dictionary<string, int> storageRetainMinutes, Item cameraItem)
        {
            int maxRetainMinutes = -1;
            if (storageRetainMinutes.Count == 0 || cameraItem == null)
            {
                return maxRetainMinutes;
            }

            try
            {
                List<Item> items = cameraItem?.GetRelated();
  
                items?.ForEach(rt =>
                {
                    if (rt.FQID.Kind == Kind.Metadata)
                    {
                        // Only storages present in the map count; a metadata item on an unlisted
                        // storage is ignored.
                        string storage = new Metadata(rt.FQID).RecordingStorage;
                        if (storageRetainMinutes.ContainsKey(storage))
                        {
                            if (storageRetainMinutes[storage] > maxRetainMinutes)
                            {
                                maxRetainMinutes = storageRetainMinutes[storage];
                            }
                        }
                    }
                });
            }
            catch (VideoOS.Platform.MIPException ex)
            {
                // Do nothing;
            }

            return maxRetainMinutes;
        }

        /// <summary>
        /// Walks every recording server's hardware and returns the IDs of all cameras under
        /// hardware whose model contains the marker. The check is case-sensitive.
        /// </summary>
        public List<string> FindMELTALIXCamerasInRecordingServer()
        {
            List<string> cameraIds = new List<string>();

            RecordingServerFolder recordingServerFolder = new RecordingServerFolder(VideoOS.Platform.EnvironmentManager.Instance.CurrentSite.ServerId, "/RecordingServerFolder");

            RecordingServer[] recordingServers = recordingServerFolder.RecordingServers.ToArray();

            foreach (var recordingServer in recordingServers)
            {
                Hardware[] hardwares = recordingServer.HardwareFolder.Hardwares.ToArray();

                foreach (var hardware in hardwares)
                {
                    if (hardware.Model.Contains("MELTALIX"))
                    {
                        Camera[] cameras = hardware.CameraFolder.Cameras.ToArray();

                        foreach (var camera in cameras)
                        {
                            cameraIds.Add(camera.Id);
                        }
                    }
                }
            }

            return cameraIds;
        }

        /// <summary>
        /// Get all MELTALIX Camera
        /// </summary>
        public IList<Item> FindMELTALIXCameras()
        {
            List<Item> cameras = new List<Item>();
            // Starts from the top-level camera-kind items and collects matching camera items
            // through the recursive overload below.
            List<Item> items = Configuration.Instance.GetItemsByKind(Kind.Camera);

            items?.ForEach(item =>
            {
                IList<Item> meltalixCameras = FindMELTALIXCameras(item);
                cameras.AddRange(meltalixCameras);
            });

            return cameras;
        }
        /// <summary>
        /// A childless camera item is tested itself. Camera children are tested directly, and any
        /// other child that may have children is searched recursively.
        /// </summary>
        private IList<Item> FindMELTALIXCameras(Item parent)
        {
            List<Item> cameras = new List<Item>();

            List<Item> children = parent?.GetChildren();

            if ((children.Count == 0) && parent.FQID.Kind == Kind.Camera && parent.FQID.FolderType == FolderType.No)
            {
                AddItemToMELTALIXCameraList(parent, ref cameras);
            }

            children?.ForEach(child =>
            {
                if (child.FQID.Kind == Kind.Camera && child.FQID.FolderType == FolderType.No)
                {
                    AddItemToMELTALIXCameraList(child, ref cameras);
                }
                else
                {
                    if (child.HasChildren != HasChildren.No)
                    {
                        IList<Item> meltalixCameras = FindMELTALIXCameras(child);
                        cameras.AddRange(meltalixCameras);
                    }
                }
            });

            return cameras;
        }
        /// <summary>
        /// Resolves the camera's parent hardware through ParentItemPath and adds the item only when
        /// the hardware model contains the marker. A MIPException returns false.
        /// </summary>
        private bool AddItemToMELTALIXCameraList(Item item, ref List<Item> cameras)
        {
            try
            {
                Camera camera = new Camera(item.FQID);
                Hardware hardware = new Hardware(VideoOS.Platform.EnvironmentManager.Instance.CurrentSite.ServerId, camera.ParentItemPath);
                if (hardware.Model.Contains("MELTALIX"))
                {
                    cameras.Add(item);

                    return true;
                }
            }
            catch (VideoOS.Platform.MIPException ex)
            {
                // Do nothing;
            }

            return false;
        }

        /// <summary>
        /// Get all related metadata from a camera
        /// </summary>
        public IList<Item> FindRelatedMetadata(Item camera)
        {
            // Keeps only related items of Kind.Metadata. A null camera yields an empty list.
            List<Item> metadata = new List<Item>();
            List<Item> items = camera?.GetRelated();

            items?.ForEach(rt =>
            {
                if (rt.FQID.Kind == Kind.Metadata)
                {
                    metadata.Add(rt);
                }
            });

            return metadata;
        }
    }
}
