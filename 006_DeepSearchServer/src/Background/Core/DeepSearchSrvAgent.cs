/*
 * Keeps an in-memory cache of qualifying cameras, asks responding cameras for object metadata and
 * VCA capability through driver commands, stores the returned metadata in per-camera databases,
 * and prunes those databases. Init wires the message handlers and the driver commander, and Close
 * unwires them. CollectMetadataSources rebuilds the camera cache, and every later operation reads
 * that cache under _lock. CreateTodayDatabase creates the per-camera handlers that
 * OnObjectMetaResponse needs, so a camera's responses are stored only after its database handler
 * exists. DeleteDatabase prunes database folders in four passes against the current configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MELTALIX.Search.ObjectDB;
using MELTALIX.MIP.Utils;
using MELTALIX.MIP.Utils.DriverCommand;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;

namespace DeepSearchServer.Background.Core
{
    /// <summary> DeepSearchServer SDK 主要語法 </summary>
    internal class DeepSearchSrvAgent
    {
        /// <summary>
        /// Cache entry for one camera: its platform item, the last responding state, its related
        /// metadata items, and the VCA capability loaded from file and later updated by driver
        /// events.
        /// </summary>
        private class CameraItemInfo
        {
            public Item Camera;
            public bool IsResponding { get; internal set; }
            public IList<Item> Metadata;
            public int VCACapability;
        }
        /// <summary>
        /// Keyed by camera FQID and used from several threads without _lock. Entries are added only
        /// in CreateTodayDatabaseByCamera and removed only after a removed camera's folder is
        /// deleted.
        /// </summary>
        private readonly ConcurrentDictionary<FQID, ObjectMetaDBHandler> _dbHandlers = new ConcurrentDictionary<FQID, ObjectMetaDBHandler>();
        /// <summary>
        /// Guards _cameraRelatedMetadatas, and the capability file updates made alongside it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Rebuilt by CollectMetadataSources. It is read under _lock by the request loops, the
        /// capability event and the capability getter.
        /// </summary>
        private Dictionary<FQID, CameraItemInfo> _cameraRelatedMetadatas = new Dictionary<FQID, CameraItemInfo>();
        /// <summary>
        /// Holds the tokens returned by RegisterReceiver so that Close can unregister each one.
        /// </summary>
        private List<object> _messageReceivers = new List<object>();
        private readonly DeepSearchMessageCommunication _messageCommunication = new DeepSearchMessageCommunication();
        private readonly MELTALIX.Search.Query.DBQueryRequestHandler _dbQueryRequestHandler = new MELTALIX.Search.Query.DBQueryRequestHandler();
        private readonly MELTALIX.Search.Query.VCACapsRequestHandler _vcaCapsRequestHandler = new MELTALIX.Search.Query.VCACapsRequestHandler();
        private readonly CurrentStateResponseHandler _currentStateResponseHandler = new CurrentStateResponseHandler();
        private CameraDriverCmder _driverCommander = new CameraDriverCmder();
        private MELTALIX.Search.Query.VCACapsFileHandler _vcaCapsFileHandler = new MELTALIX.Search.Query.VCACapsFileHandler();
        /// <summary>
        /// SetSpatialiteEnvironment runs first, so the native library folder is on the process Path
        /// before any database handler is created later.
        /// </summary>
        public void Init()
        {
            SetSpatialiteEnvironment();
            _vcaCapsFileHandler.Init();
            // Receives every "Control.DriverResponse" message. OnObjectMetaResponse does not
            // filter by command; it only checks for success, a non-empty response and an Item sync
            // object.
            _messageReceivers.Add(EnvironmentManager.Instance.RegisterReceiver(OnObjectMetaResponse,
                    new MessageIdFilter("Control.DriverResponse")));
            _messageCommunication.Init();
            _messageCommunication.SetDBQueryRequestHandler(_dbQueryRequestHandler);
            _messageCommunication.SetVCACapabilityRequestHandler(_vcaCapsRequestHandler);
            _messageCommunication.SetCurrentStateMessageHandler(_currentStateResponseHandler);
            // Capability requests are answered from the in-memory cache, not from the file.
            _vcaCapsRequestHandler.SetVCACapabilityGetter(GetCachedVCACapabilityByCameraId);
            _driverCommander.RegisterDriverReceiver();
            _driverCommander.OnVCACapabilityEvent += DriverCommander_OnVCACapabilityEvent;
        }
        public void Close()
        {
            // The event is detached before the driver receiver is unregistered.
            _driverCommander.OnVCACapabilityEvent -= DriverCommander_OnVCACapabilityEvent;
            _driverCommander.UnRegisterDriverReceiver();
            _messageCommunication.Close();
            _messageReceivers?.ForEach(recv => EnvironmentManager.Instance.UnRegisterReceiver(recv));
            _messageReceivers.Clear();
            _vcaCapsFileHandler.Close();
        }

        /// <summary>
        /// call to see if there are any status changes for cameras
        /// </summary>
        public bool CollectCameraStatus()
        {
            // Only sends the request. The responding states arrive later in
            // _currentStateResponseHandler, which CollectMetadataSources reads, so this call
            // should come before it to get fresh states.
            return _messageCommunication.SendProvideCurrentStateRequest();
        }
        /// <summary>
        /// call to collect the metadata that was created
        /// </summary>
        public int CollectMetadataSources()
        {
            // Uses two lists. cameraIds holds the configuration IDs of all cameras on matching
            // hardware, and cameras holds the resolvable camera items. An existing cache entry
            // keeps its item and VCA capability and only refreshes its metadata and responding
            // state.
            int metadataSourceCount = 0;

            DeepSearchSrvConfig config = new DeepSearchSrvConfig();

            List<string> cameraIds = config.FindMELTALIXCamerasInRecordingServer();

            List<Item> cameras = config.FindMELTALIXCameras() as List<Item>;
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, string.Format("Config: find camera count: {0}, active: {1}", cameraIds.Count, cameras.Count), null);

            cameras?.ForEach(camera =>
            {
                IList<Item> relatedMetadata = config.FindRelatedMetadata(camera);
                bool isResponding = _currentStateResponseHandler.GetRespondingState(camera.FQID.ObjectId.ToString());

                lock (_lock)
                {
                    if (_cameraRelatedMetadatas.ContainsKey(camera.FQID))
                    {
                        _cameraRelatedMetadatas[camera.FQID].Metadata = relatedMetadata;
                        _cameraRelatedMetadatas[camera.FQID].IsResponding = isResponding;
                    }
                    else
                    {
                        // A new entry is seeded with the capability persisted by the file handler,
                        // so the last known value survives a restart until the camera reports
                        // again.
                        _cameraRelatedMetadatas.Add(camera.FQID, new CameraItemInfo() { Camera = camera, Metadata = relatedMetadata, VCACapability = _vcaCapsFileHandler.GetCapability(camera.FQID.ObjectId.ToString()), IsResponding = isResponding });
                    }
                }
            });

            lock (_lock)
            {
                //Delete not existing cameras from cache and file
                _vcaCapsFileHandler.VCACapabilities.Where(vcaCap => !cameraIds.Exists(x => x.Equals(vcaCap.CameraId, System.StringComparison.CurrentCultureIgnoreCase)))
                    .Select(vcaCap => vcaCap.CameraId).ToList()?.ForEach(key =>
                {
                    EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "Delete vca capability of " + key + " since camera has been removed", null);
                    _vcaCapsFileHandler.RemoveCapability(key);
                });

                // ToList captures the keys first, because removing from a Dictionary while
                // enumerating it would throw.
                _cameraRelatedMetadatas.Where(pair => !cameras.Exists(x => x.FQID == pair.Key)).Select(pair => pair.Key)
                    .ToList()?.ForEach(key =>
                    {
                        _cameraRelatedMetadatas.Remove(key);
                    });

                // The count after pruning is the number of cached cameras, whether or not they
                // have any related metadata items.
                metadataSourceCount = _cameraRelatedMetadatas.Count();
            }

            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, string.Format("Config: camera with related metadatas count: {0}", metadataSourceCount), null);

            return metadataSourceCount;
        }

        /// <summary>
        /// Only responding cameras are asked. Each answer arrives asynchronously through
        /// DriverCommander_OnVCACapabilityEvent, which also takes _lock.
        /// </summary>
        public void GetCameraVCACapabilityFromCamera()
        {
            lock (_lock)
            {
                foreach (var pair in _cameraRelatedMetadatas)
                {
                    if (pair.Value.IsResponding)
                    {
                        Item camera = pair.Value.Camera;
                        _driverCommander.GetCapabilityVCA(camera);
                    }
                }
            }
        }

        private void DriverCommander_OnVCACapabilityEvent(Item camera, int vcaCapability)
        {
            lock (_lock)
            {
                // Cameras not in the cache are ignored. The file is written only when the value
                // actually changes, so repeated identical reports cost nothing.
                if (_cameraRelatedMetadatas.TryGetValue(camera.FQID, out var related) && related.VCACapability != vcaCapability)
                {
                    related.VCACapability = vcaCapability;

                    _vcaCapsFileHandler.SetCapability(camera.FQID.ObjectId.ToString(), vcaCapability);
                }
            }
        }

        private int GetCachedVCACapabilityByCameraId(string cameraId)
        {
            lock (_lock)
            {
                // Scans linearly, comparing the ObjectId string with ordinal, case-sensitive
                // equality. With no match, FirstOrDefault yields a default pair whose Value is
                // null.
                var cameraInfo = _cameraRelatedMetadatas.Where(pair => string.Equals(pair.Key.ObjectId.ToString(), cameraId)).FirstOrDefault().Value;

                // A missing camera or a negative cached value both map to 0. Example: a cached -1
                // returns 0, and a cached 5 returns 5.
                return cameraInfo == null || cameraInfo.VCACapability < 0 ? 0 : cameraInfo.VCACapability;
            }
        }

        /// <summary>
        /// call when you want to get objectmeta data for a time range, must be smaller than 24 hours
        /// was stored in a Database the following day
        /// </summary>
        public void GetObjectMetaFromCamera(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            // Posts one request per responding camera while holding _lock. The responses come back
            // through OnObjectMetaResponse.
            lock (_lock)
            {
                foreach (var pair in _cameraRelatedMetadatas)
                {
                    if (pair.Value.IsResponding)
                    {
                        Item camera = pair.Value.Camera;
                        GetObjectMeta(camera, startTime, endTime);
                    }
                }
            }
        }

        /// <summary>
        /// call when you want to create a datablabse for today, which is call at midnight
        /// </summary>
        public bool CreateTodayDatabase()
        {
            string databasePath = DeepSearchSrvGlobals.GetDatabaseFolder();
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "[DB] Database path: " + databasePath, null);
            // The cameras are copied under the lock and the databases are created outside it, so
            // slow database work never blocks the cache. This method always returns true.
            var cameraItems = new List<Item>();
            lock (_lock)
            {
                foreach (var pair in _cameraRelatedMetadatas)
                {
                    cameraItems.Add(pair.Value.Camera);
                }
            }

            foreach (var cameraItem in cameraItems)
            {
                CreateTodayDatabaseByCamera(cameraItem, databasePath);
            }

            return true;
        }
        /// <summary>
        /// call when you want to delete a datablabse for the current server
        /// including remove disconnected cameras, remove unknown camera, remove old database
        /// due to retention time, trigger by the disk free space
        /// </summary>
        public bool DeleteDatabase()
        {
            DeepSearchSrvConfig config = new DeepSearchSrvConfig();
            // The free-space values are only logged here; the free-space pass reads its own
            // threshold.
            long availableFreeSpace = config.GetAvailableFreeSpace();
            double availableFreeSpacePercentage = config.GetAvailableFreeSpacePercentage();
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, string.Format("Config: Available free space: {0} ({1} %)", availableFreeSpace, availableFreeSpacePercentage), null);
            List<string> cameraIds = config.FindMELTALIXCamerasInRecordingServer();
            var cameraItems = new List<Item>();
            lock (_lock)
            {
                foreach (var pair in _cameraRelatedMetadatas)
                {
                    cameraItems.Add(pair.Value.Camera);
                }
            }

            // The pass order is removed cameras, unknown folders, retention age, then free space.
            // Handlers removed in the first pass are skipped by the later passes that look them
            // up.
            DeleteRemovedCameraDatabaseFolder(cameraIds);

            DeleteUnknownCameraDatabaseFolder(cameraIds);

            DeleteOldDatabasesByRetentionTime(cameraItems);

            DeleteOldDatabasesToFreeUpSpace();

            return true;
        }
        private void GetObjectMeta(Item camera, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            DriverCommandData data = new DriverCommandData();
            // Always specify SyncObject. It will be return back
            data.SyncObject = camera;
            data.Command = "GET:VCA/Data/DB/ObjectMeta";
            // Times are sent as Unix seconds. Example: a start of 1970-01-01T00:01:00Z becomes
            // StartTime=60.
            data.Parameter = string.Format("StartTime={0}&EndTime={1}&Info=62", startTime.ToUnixTimeSeconds(), endTime.ToUnixTimeSeconds()); 
            try
            {
                // A failure to post is swallowed, so one bad camera does not stop the loop in
                // GetObjectMetaFromCamera.
                EnvironmentManager.Instance.PostMessage(new Message("Control.DriverCommand", data), camera.FQID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The camera is recovered from the SyncObject set in GetObjectMeta. The method always
        /// returns null.
        /// </summary>
        private object OnObjectMetaResponse(Message message, FQID destination, FQID sender)
        {
            DriverResponseData data = message.Data as DriverResponseData;

            if (!data.Success)
                return null;

            if (string.IsNullOrEmpty(data.Response))
                return null;

            Item camera = data.SyncObject as Item;

            if (camera == null)
                return null;

            // Data is stored only if CreateTodayDatabaseByCamera has already made a handler for
            // this camera; otherwise the response is dropped.
            InsertObjectMetadataByCamera(camera, data.Response);
            return null;
        }

        private void EnvironmentManagerLogPrint(string message)
        {
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, message, null);
        }

        private void SetSpatialiteEnvironment()
        {
            string currentAssemblyDirectoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The folder is chosen by process bitness. Example: a 64-bit process uses "<assembly
            // folder>\x64\spatialite".
            string nativeAssemblyDirectory = Path.Combine(currentAssemblyDirectoryName, Environment.Is64BitProcess ? "x64" : "x86", "spatialite");
            // The process Path is rebuilt from the machine-level Path value plus the native
            // folder.
            string modifiedPath = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine) + ";" + nativeAssemblyDirectory;

            Environment.SetEnvironmentVariable("Path", modifiedPath, EnvironmentVariableTarget.Process);
            // This path is only logged; loading goes through the Path set above.
            var spatiaLitePath = $"{nativeAssemblyDirectory}\\mod_spatialite.dll";
            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "[DB] Spatialite path: " + spatiaLitePath, null);
        }

        /// <summary>
        /// This method creates today's database for the given camera, creating its database handler if needed.
        /// </summary>
        private void CreateTodayDatabaseByCamera(Item camera, string databasePath)
        {
            //Check if the camera has a database instance handler already - if not, create one
            if (!_dbHandlers.ContainsKey(camera.FQID))
            {
                // If another thread adds the same key between the check and TryAdd, TryAdd fails
                // and the indexer below uses whichever handler is stored.
                _dbHandlers.TryAdd(camera.FQID, new ObjectMetaDBHandler()
                {
                    DatabaseRootFolderPath = databasePath,
                    CameraInfo = new MELTALIX.Search.ObjectDB.CameraInfo() { Name = camera.Name, Id = camera.FQID.ObjectId.ToString() },
                    PrintMessage = EnvironmentManagerLogPrint,
                });
            }

            // Called on each run for every cached camera, including cameras whose handler already
            // exists.
            _dbHandlers[camera.FQID].CreateTodayDatabase();
        }
        private void InsertObjectMetadataByCamera(Item camera, string objectMetadata)
        {
            // Insertion never creates a handler, so CreateTodayDatabase must run first.
            if (_dbHandlers.ContainsKey(camera.FQID))
            {
                _dbHandlers[camera.FQID].InsertObjectMetadata(camera.FQID.ObjectId.ToString(), objectMetadata);
            }
        }
        private void DeleteRemovedCameraDatabaseFolder(List<string> cameraIds)
        {
            // With an empty ID list every handler would count as removed, so the pass is skipped.
            if (cameraIds.Count == 0)
            {
                return;
            }

            // ConcurrentDictionary allows TryRemove during this enumeration.
            foreach (var pair in _dbHandlers)
            {
                string cameraId = pair.Key.ObjectId.ToString();

                if (cameraIds.Find(x => x.Equals(cameraId, StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    //Camera has been removed or disconnected
                    FQID fqid = pair.Key;
                    ObjectMetaDBHandler dbHandler = pair.Value;

                    // Returns true for each file. Before that, it closes both the writer and the
                    // query-side connection so the file can be deleted.
                    Func<string, bool> shouldDeleteDatabaseFunc = (databaseFullName) =>
                    {
                        dbHandler.CloseDatabaseConnection();
                        _dbQueryRequestHandler.CloseDatabaseConnection(databaseFullName);
                        EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "[DB] delete " + databaseFullName + " since camera has been removed", null);
                        return true;
                    };

                    string databaseFolder = dbHandler.GetDatabaseFolder();
                    if (DatabaseUtils.DeleteDatabaseFolder(databaseFolder, shouldDeleteDatabaseFunc))
                    {
                        // The handler is dropped only after the folder is deleted, so a failed
                        // deletion is retried on the next DeleteDatabase.
                        _dbHandlers.TryRemove(fqid, out dbHandler);
                        EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, string.Format("[DB] delete removed camera folder: {0} successfully. (remain {1} connections)", databaseFolder, _dbHandlers.Count), null);
                    }
                }
            }
        }
        /// <summary>
        /// Treats each subfolder name of the database root as a camera ID and deletes any folder
        /// whose name matches no configured camera. No connections are closed here. Any exception,
        /// such as a missing root folder, ends the pass silently.
        /// </summary>
        private void DeleteUnknownCameraDatabaseFolder(List<string> cameraIds)
        {
            if (cameraIds.Count == 0)
            {
                return;
            }

            try
            {
                var databaseFolders = Directory.GetDirectories(DeepSearchSrvGlobals.GetDatabaseFolder());
                foreach (var databaseFolder in databaseFolders)
                {
                    string cameraId = Path.GetFileName(databaseFolder);

                    if (cameraIds.Find(x => x.Equals(cameraId, StringComparison.CurrentCultureIgnoreCase)) == null)
                    {
                        Func<string, bool> shouldDeleteDatabaseFunc = (databaseFullName) =>
                        {
                            return true;
                        };

                        if (DatabaseUtils.DeleteDatabaseFolder(databaseFolder, shouldDeleteDatabaseFunc))
                        {
                            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "[DB] delete unknown folder: " + databaseFolder + " successfully.", null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Do nothing, database folder not exists
            }
        }
        /// <summary>
        /// Only cameras with a handler are processed. The retention is the largest RetainMinutes of
        /// the storages used by the camera's metadata, and -1 means no retention was found and the
        /// camera is skipped.
        /// </summary>
        private void DeleteOldDatabasesByRetentionTime(List<Item> cameraItems)
        {
            DeepSearchSrvConfig config = new DeepSearchSrvConfig();
            Dictionary<string, int> storageRetainMinutes = config.FindStorageRetainMinutes();

            foreach (var cameraItem in cameraItems)
            {
                ObjectMetaDBHandler dbHandler = null;

                if (_dbHandlers.ContainsKey(cameraItem.FQID))
                {
                    dbHandler = _dbHandlers[cameraItem.FQID];

                    Func<string, bool> shouldDeleteDatabaseFunc = (databaseFullName) =>
                    {
                        // A database still open by the writing handler is kept, so today's
                        // database is never removed here.
                        if (dbHandler.IsDatabaseConnected(databaseFullName))
                        {
                            return false;
                        }

                        _dbQueryRequestHandler.CloseDatabaseConnection(databaseFullName);
                        EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "[DB] delete " + databaseFullName + " that exceeds the retention time.", null);
                        return true;
                    };

                    string databaseFolder = dbHandler.GetDatabaseFolder();
                    int maxRetainMinutes = config.GetMaxRetainMinutes(storageRetainMinutes, cameraItem);

                    if (maxRetainMinutes >= 0)
                    {
                        EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, string.Format("Config: {0} ({1}) retention time: {2}", cameraItem.Name, cameraItem.FQID.ObjectId, maxRetainMinutes), null);

                        // Example: a retention of 1440 minutes gives a cutoff one day before the
                        // current UTC time, which is passed to DeleteOldDatabases as the cutoff.
                        DateTime createTime = DateTime.UtcNow.AddMinutes(-maxRetainMinutes);
                        DatabaseUtils.DeleteOldDatabases(databaseFolder, createTime, shouldDeleteDatabaseFunc);
                    }
                }
            }
        }
        private void DeleteOldDatabasesToFreeUpSpace()
        {
            Func<string, bool> shouldDeleteDatabaseFunc = (databaseFullName) =>
            {
                try
                {
                    // First throws when no handler's current database matches the file. The catch
                    // then falls through, and the file is deleted.
                    if (_dbHandlers
                        .First(kvp => kvp.Value.DatabaseFullName == databaseFullName)
                        .Value
                        .IsDatabaseConnected(databaseFullName))
                    {
                        return false;
                    }
                }
                catch (Exception ex1)
                {
                    //Do nothing, database is currently using
                }

                _dbQueryRequestHandler.CloseDatabaseConnection(databaseFullName);
                EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, "[DB] delete " + databaseFullName + " to free up space.", null);
                return true;
            };

            // The keep-free percentage comes from globals, not from the values logged in
            // DeleteDatabase.
            double keepFreeSpacePercentage = DeepSearchSrvGlobals.GetKeepFreeSpacePercentage();
            DatabaseUtils.DeleteOldDatabasesToFreeUpSpace(DeepSearchSrvGlobals.GetDatabaseFolder(), keepFreeSpacePercentage, shouldDeleteDatabaseFunc);
        }
    }
}
