/*
 * Sends VCA queries to cameras as driver command messages and gathers the replies that arrive
 * asynchronously. Init registers the response receiver and must run before any request; Close
 * unregisters it. The feature methods create per-camera entries in _cameraData, register one
 * pending task per camera and command, post the commands, and await them. OnDriverResponse parses
 * each reply into that entry and completes the matching task. PostMessageToGetVCAObjectMeta uses
 * the stored features, pair token and channel type to choose between a plain and a token-protected
 * metadata request, and metadata replies are raised as events. Writes to both dictionaries are
 * made under _lock.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using MELTALIX.Search.CameraDriver;
using MELTALIX.Enhancer.DllLoader;

using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.ConfigurationItems;

namespace MELTALIX.MIP.Utils.DriverCommand
{
    public class VCADriverCmder
    {
        /// <summary>
        /// Raised by ValidateCameraFeaturesAsync once for every camera in the cache, with its
        /// features formatted as a string.
        /// </summary>
        public event Action<Item, string> OnVCAPackageFeaturesResponse;

        /// <summary>
        /// Raised with the raw response text of each successful object-metadata reply, whether
        /// plain or protected.
        /// </summary>
        public event Action<Item, string> OnVCAObjectMetaResponse;

        /// <summary>
        /// In this class it is only called for a failed protected-metadata reply; by default it
        /// writes to trace output.
        /// </summary>
        public Action<string> LogPrint { get; set; } = d => System.Diagnostics.Trace.WriteLine(d);


        /// <summary>
        /// Holds the handles returned by RegisterReceiver so that Close can unregister them.
        /// </summary>
        private readonly List<object> _messageReceivers = new List<object>();

        private readonly object _lock = new object();

        /// <summary>
        /// A per-camera cache keyed by FQID and filled in by responses. It persists across calls,
        /// and entries are added here but never removed.
        /// </summary>
        private readonly Dictionary<FQID, VCADriverCameraData> _cameraData = new Dictionary<FQID, VCADriverCameraData>();

        /// <summary>
        /// Pending request tasks keyed "&lt;ObjectId&gt;-&lt;command&gt;"; OnDriverResponse removes
        /// an entry when its reply arrives.
        /// </summary>
        private readonly Dictionary<string, TaskCompletionSource<bool>> _tcsCameraDataDict = new Dictionary<string, TaskCompletionSource<bool>>();

        /// <summary>
        /// Without this registration no reply is received, so awaited request tasks never complete.
        /// </summary>
        public void Init()
        {
            _messageReceivers.Add(EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(OnDriverResponse),
                new MessageIdFilter("Control.DriverResponse")));
        }

        public void Close()
        {
            foreach (var messageReceiver in _messageReceivers)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(messageReceiver);
            }

            _messageReceivers.Clear();
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers; results are delivered only through
        /// OnVCAPackageFeaturesResponse. A null list throws on Count.
        /// </summary>
        public async void ValidateCameraFeaturesAsync(List<Item> cameraItems)
        {
            if (cameraItems.Count == 0) return;

            var tasks = new List<Task>();
            foreach (var cameraItem in cameraItems)
            {
                lock (_lock)
                {
                    // An existing entry is kept, so a token, channel or features stored by earlier
                    // calls survive.
                    if (!_cameraData.ContainsKey(cameraItem.FQID))
                    {
                        _cameraData.Add(cameraItem.FQID, new VCADriverCameraData
                        {
                            Camera = new Camera(cameraItem.FQID),
                            PackageData = new VCAPackageData(),
                            PairToken = ""
                        });
                    }
                }

                // These ids must match the ones OnDriverResponse rebuilds from the sync object's
                // item and command.
                string capabilityTaskId = cameraItem.FQID.ObjectId.ToString() + "-" + VCADriverCommand.GetVCACapabilityCommand;
                string functionsTaskId = cameraItem.FQID.ObjectId.ToString() + "-" + VCADriverCommand.GetVCAFunctionsCommand;
                string tokenTaskId = cameraItem.FQID.ObjectId.ToString() + "-" + VCADriverCommand.GetVCASecureTokenCommand;
                string cameraProfileTaskId = cameraItem.FQID.ObjectId.ToString() + "-" + VCADriverCommand.GetVCACameraProfileCommand;

                // Each task is registered before its command is posted, so a fast reply already
                // finds a task to complete.
                tasks.Add(Pending(capabilityTaskId));
                tasks.Add(Pending(functionsTaskId));
                tasks.Add(Pending(tokenTaskId));
                tasks.Add(Pending(cameraProfileTaskId));

                PostMessageToCamera(cameraItem, VCADriverCommand.GetVCACapabilityCommand, VCADriverCommand.GetVCACapabilityParameter);
                PostMessageToCamera(cameraItem, VCADriverCommand.GetVCAFunctionsCommand, VCADriverCommand.GetVCAFunctionsParameter);
                PostMessageToCamera(cameraItem, VCADriverCommand.GetVCASecureTokenCommand, VCADriverCommand.GetVCASecureTokenParameter);
                PostMessageToCamera(cameraItem, VCADriverCommand.GetVCACameraProfileCommand, VCADriverCommand.GetVCACameraProfileParameter);
            }

            // There is no timeout, so a camera whose driver never replies leaves this await
            // pending; failed replies still complete their tasks.
            await Task.WhenAll(tasks);

            // Iterates the whole cache, so cameras from earlier calls are reported again alongside
            // the ones passed in.
            foreach (var cameraEntry in _cameraData)
            {
                // Features are stored on the entry, which is what PostMessageToGetVCAObjectMeta
                // later checks.
                cameraEntry.Value.PackageData.Features = VCAPackage.CheckFeatures(
                    cameraEntry.Value.PackageData.Capability,
                    cameraEntry.Value.PackageData.Functions);

                Item item = Configuration.Instance.GetItem(cameraEntry.Key);
                string cameraFeaturesString = VCAPackage.FeaturesToString(cameraEntry.Value.PackageData.Features);
                OnVCAPackageFeaturesResponse?.Invoke(item, cameraFeaturesString);
            }
        }

        /// <summary>
        /// Queries only capability and functions and does not store the computed features. It
        /// returns one pair per requested camera, in input order.
        /// </summary>
        public async Task<List<KeyValuePair<Item, string>>> GetCameraFeaturesAsync(List<Item> cameraItems)
        {
            var cameraFeatures = new List<KeyValuePair<Item, string>>();

            if (cameraItems.Count == 0) return cameraFeatures;

            var tasks = new List<Task>();
            foreach (var cameraItem in cameraItems)
            {
                lock (_lock)
                {
                    if (!_cameraData.ContainsKey(cameraItem.FQID))
                    {
                        _cameraData.Add(cameraItem.FQID, new VCADriverCameraData
                        {
                            Camera = new Camera(cameraItem.FQID),
                            PackageData = new VCAPackageData(),
                            PairToken = ""
                        });
                    }
                }

                string capabilityTaskId = cameraItem.FQID.ObjectId.ToString() + "-" + VCADriverCommand.GetVCACapabilityCommand;
                string functionsTaskId = cameraItem.FQID.ObjectId.ToString() + "-" + VCADriverCommand.GetVCAFunctionsCommand;

                tasks.Add(Pending(capabilityTaskId));
                tasks.Add(Pending(functionsTaskId));

                PostMessageToCamera(cameraItem, VCADriverCommand.GetVCACapabilityCommand, VCADriverCommand.GetVCACapabilityParameter);
                PostMessageToCamera(cameraItem, VCADriverCommand.GetVCAFunctionsCommand, VCADriverCommand.GetVCAFunctionsParameter);
            }

            await Task.WhenAll(tasks);

            foreach (var cameraItem in cameraItems)
            {
                if (_cameraData.ContainsKey(cameraItem.FQID))
                {
                    VCADriverCameraData driverCameraData = _cameraData[cameraItem.FQID];
                    string featuresString = VCAPackage.FeaturesToString(VCAPackage.CheckFeatures(
                        driverCameraData.PackageData.Capability,
                        driverCameraData.PackageData.Functions));
                    cameraFeatures.Add(new KeyValuePair<Item, string>(cameraItem, featuresString));
                }
            }

            return cameraFeatures;
        }

        /// <summary>
        /// If the camera is not yet cached, the checks are skipped and a plain request is sent with
        /// channel -1, because channelType stays SingleLens and token stays empty.
        /// </summary>
        public void PostMessageToGetVCAObjectMeta(Item cameraItem, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            string token = string.Empty;
            VCAPackage.ChannelType channelType = VCAPackage.ChannelType.SingleLens;

            try
            {
                string pairToken = "";

                lock (_lock)
                {
                    if (_cameraData.TryGetValue(cameraItem.FQID, out VCADriverCameraData driverCameraData))
                    {
                        // No request is sent when the stored features are at or below
                        // Support2DBody; this includes the default value before validation has set
                        // them.
                        if (driverCameraData.PackageData.Features <= VCAPackage.CameraFeatures.Support2DBody)
                        {
                            return;
                        }
                        pairToken = driverCameraData.PairToken;
                        channelType = driverCameraData.PackageData.Channel;
                    }
                }

                // An empty pair token leaves token empty, which selects the plain command below.
                if (!string.IsNullOrEmpty(pairToken))
                {
                    // The wrapper is disposed right after use; if token generation throws, the
                    // exception is traced and the plain request is used instead.
                    using (LibvcaWrapper vcaWrapper = new LibvcaWrapper())
                        token = vcaWrapper.GenAccessToken(pairToken, 0);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GenAccessToken Exception: {ex.Message}");
            }

            Camera cameraMip = new Camera(cameraItem.FQID);

            // Single-lens cameras send channel -1; any other channel type sends the camera's
            // configured channel.
            var channel = channelType == VCAPackage.ChannelType.SingleLens ? -1 : cameraMip.Channel;

            if (string.IsNullOrEmpty(token))
            {
                PostMessageToCamera(cameraItem,
                    VCADriverCommand.GetVCACommandByChannel(channel),
                    VCADriverCommand.GetVCAObjectMetaParameter(startTime.ToUnixTimeSeconds(), endTime.ToUnixTimeSeconds()));
            }
            else
            {
                PostMessageToCamera(cameraItem,
                    VCADriverCommand.GetVCAProtectedCommandByChannel(channel),
                    VCADriverCommand.GetVCAObjectMetaProtectedParameter(token, startTime.ToUnixTimeSeconds(), endTime.ToUnixTimeSeconds()));
            }
        }

        /// <summary>
        /// The task of a request waiting for its driver response; a request already waiting shares it.
        /// </summary>
        private Task Pending(string taskID)
        {
            // The lock keeps this add from racing with OnDriverResponse removing the same key.
            lock (_lock)
            {
                // An existing source is reused, so overlapping calls for the same camera and
                // command await the same reply.
                if (!_tcsCameraDataDict.TryGetValue(taskID, out TaskCompletionSource<bool> tcs))
                    _tcsCameraDataDict[taskID] = tcs = new TaskCompletionSource<bool>();
                return tcs.Task;
            }
        }

        /// <summary>
        /// Null or empty input is returned as-is. For example, "abcdef" with maxLength 4 gives
        /// "abcd...", so the result can be three characters longer than maxLength.
        /// </summary>
        private static string TruncateString(string input, int maxLength)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            if (input.Length <= maxLength)
            {
                return input;
            }

            return input.Substring(0, maxLength) + "...";
        }

        private void HandleVCAObjectMetaResponse(Item cameraItem, string response)
        {
            OnVCAObjectMetaResponse?.Invoke(cameraItem, response);
        }

        private static void PostMessageToCamera(Item item, string command, string parameter)
        {
            // The sync object carries the item and command back in the reply, which is how
            // OnDriverResponse identifies the request.
            var vcaDriverSyncObject = new VCADriverSyncObject { Item = item, Command = command };
            var driverCommandData = new DriverCommandData
            {
                SyncObject = vcaDriverSyncObject,
                Command = command,
                Parameter = parameter
            };
            // The message is posted to the camera's FQID, and the reply comes back through the
            // Control.DriverResponse receiver registered in Init.
            EnvironmentManager.Instance.PostMessage(new Message("Control.DriverCommand", driverCommandData), item.FQID);
        }

        private object OnDriverResponse(Message message, FQID destination, FQID sender)
        {
            // The direct cast throws if the message carries a different data type; null data is
            // ignored.
            VideoOS.Platform.Messaging.DriverResponseData responseData = (VideoOS.Platform.Messaging.DriverResponseData)message.Data;

            if (responseData == null) return null;

            // Replies without a VCADriverSyncObject, such as those to other components' commands,
            // are ignored.
            VCADriverSyncObject vcaSyncObject = responseData.SyncObject as VCADriverSyncObject;

            if (vcaSyncObject != null)
            {
                if (!responseData.Success)
                {
                    // On failure, only protected-metadata commands are logged; all other failures
                    // pass silently to task completion below.
                    if (VCADriverCommand.IsVCAObjectMetaProtectedCommand(vcaSyncObject.Command))
                    {
                        LogPrint?.Invoke($"Failed to get object metadata from camera. Please check the system time of the camera. ({vcaSyncObject.Item.Name})");
                    }
                }
                else if (!string.IsNullOrEmpty(responseData.Response))
                {
                    if (vcaSyncObject.Command == VCADriverCommand.GetVCACapabilityCommand)
                    {
                        lock (_lock)
                        {
                            // Indexing assumes the entry exists, which the request methods ensure
                            // before posting.
                            _cameraData[vcaSyncObject.Item.FQID].PackageData.Capability = VCAPackage.ParseVCACapabilityResponse(responseData.Response);
                        }
                    }
                    else if (vcaSyncObject.Command == VCADriverCommand.GetVCAFunctionsCommand)
                    {
                        lock (_lock)
                        {
                            _cameraData[vcaSyncObject.Item.FQID].PackageData.Functions = VCAPackage.ParseVCAFunctionsResponse(responseData.Response);
                        }
                    }
                    else if (vcaSyncObject.Command == VCADriverCommand.GetVCASecureTokenCommand)
                    {
                        lock (_lock)
                        {
                            _cameraData[vcaSyncObject.Item.FQID].PairToken = responseData.Response;
                        }
                    }
                    else if (vcaSyncObject.Command == VCADriverCommand.GetVCACameraProfileCommand)
                    {
                         lock (_lock)
                        {
                            _cameraData[vcaSyncObject.Item.FQID].PackageData.Channel = VCAPackage.ParseVCACameraProfileResponse(responseData.Response);
                        }
                    }
                    else if (VCADriverCommand.IsVCAObjectMetaCommand(vcaSyncObject.Command) ||
                             VCADriverCommand.IsVCAObjectMetaProtectedCommand(vcaSyncObject.Command))
                    {
                        HandleVCAObjectMetaResponse(vcaSyncObject.Item, responseData.Response);
                    }
                }

                // Completion runs on success, failure and empty replies alike, so awaiting callers
                // are released even by an error reply. Metadata commands have no pending task.
                if (vcaSyncObject.Command == VCADriverCommand.GetVCACapabilityCommand ||
                    vcaSyncObject.Command == VCADriverCommand.GetVCAFunctionsCommand ||
                    vcaSyncObject.Command == VCADriverCommand.GetVCASecureTokenCommand ||
                    vcaSyncObject.Command == VCADriverCommand.GetVCACameraProfileCommand)
                {
                    string taskID = vcaSyncObject.Item.FQID.ObjectId.ToString() + "-" + vcaSyncObject.Command;

                    TaskCompletionSource<bool> tcs;
                    lock (_lock)
                    {
                        // The entry is removed under the lock, so a later request for the same key
                        // creates a fresh source.
                        if (_tcsCameraDataDict.TryGetValue(taskID, out tcs))
                            _tcsCameraDataDict.Remove(taskID);
                    }
                    if (tcs != null)
                    {
                        // SetResult is called outside the lock; the catch covers a source that has
                        // already been completed.
                        try { tcs.SetResult(true); } catch (Exception) { }
                    }
                }
            }
            return null;
        }
    }
}
