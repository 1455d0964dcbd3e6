/*
 * Keeps the most recently reported state string for each camera, keyed by the camera's object id
 * as a string, from batches of item states. GetRespondingState then answers whether a given camera
 * last reported exactly "Responding".
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Messaging;

namespace DeepSearchServer.Background.Core
{
    internal class CurrentStateResponseHandler
    {
        public ConcurrentDictionary<string, string> CameraStatusDict = new ConcurrentDictionary<string, string>();

        public void HandleProvideCurrentStateResponse(Collection<ItemState> itemStates)
        {
            if (itemStates != null)
            {
                foreach (ItemState itemState in itemStates)
                {
                    var fqid = itemState.FQID;
                    var state = itemState.State;

                    // Items of any other kind are skipped. The Camera object built below is only
                    // used for its Name in the warning log.
                    if (fqid.Kind == Kind.Camera)
                    {
                        Camera camera = new Camera(fqid);

                        if (state != "Responding")
                        {
                            EnvironmentManager.Instance.Log(false, DeepSearchServerDefinition.LOGTAG, $"Warning: {camera.Name}, State={state}");
                        }

                        // This inserts or overwrites, so only the latest state is kept; for
                        // example, "Responding" followed by "NotResponding" leaves
                        // "NotResponding".
                        if (CameraStatusDict.ContainsKey(fqid.ObjectId.ToString()) == false)
                        {
                            CameraStatusDict.TryAdd(fqid.ObjectId.ToString(), state);
                        }
                        else
                        {
                            CameraStatusDict[fqid.ObjectId.ToString()] = state;
                        }
                    }
                }
            }
        }

        public bool GetRespondingState(string cameraId)
        {
            // An id that was never reported counts as not responding. The comparison is an exact,
            // case-sensitive string match.
            if (CameraStatusDict.ContainsKey(cameraId) == false)
            {
                return false;
            }

            return CameraStatusDict[cameraId] == "Responding";
        }
    }
}
