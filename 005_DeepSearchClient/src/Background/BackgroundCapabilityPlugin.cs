/*
 * Runs a client-side background thread that connects a VCACapsCommunicationClient and, once it is
 * connected, sends it the distinct ObjectIds of the cameras found in the configuration tree.
 * Answers come back through OnVCACapabilityResponse and are written into a shared static
 * dictionary. Init subscribes and starts the thread. Close stops the loop, waits for the thread,
 * then unsubscribes and disconnects, so the thread has ended before the client is disconnected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DeepSearchClient.Background.Core;
using VideoOS.Platform;
using VideoOS.Platform.Background;

namespace DeepSearchClient.Background
{
    /// <summary>
    /// Asks the server plug-in for the VCA capability of the cameras of the configuration, at start and then every
    /// 30 seconds, and keeps the answers in CameraCapabilityDict (keyed by the camera's ObjectId) for the filter editor.
    /// </summary>
    public class BackgroundCapabilityPlugin : BackgroundPlugin
    {
        /// <summary>
        /// Static and concurrent, because it is written from the response callback and read by
        /// other code. A later answer replaces an entry and nothing removes one, so a camera keeps
        /// its last known value.
        /// </summary>
        public static readonly ConcurrentDictionary<string, int> CameraCapabilityDict = new ConcurrentDictionary<string, int>();

        private readonly VCACapsCommunicationClient _vcaCapsCommunicationClient = new VCACapsCommunicationClient();
        private bool _stop = false;
        private Thread _thread;

        public override Guid Id
        {
            // A new Guid is built on each read, but always from the same text, so the Id never
            // changes.
            get { return new Guid("b1f0c6a2-5d43-4f7e-9a58-3c2e7d9b0f14"); }
        }

        public override string Name
        {
            get { return @"DeepSearchClient Capability BackgroundPlugin"; }
        }

        public override List<EnvironmentType> TargetEnvironments
        {
            get { return new List<EnvironmentType>() { EnvironmentType.Client }; }
        }

        public override void Init()
        {
            _vcaCapsCommunicationClient.OnVCACapabilityResponse += VCACapsCommunicationClient_OnVCACapabilityResponse;
            _stop = false;
            _thread = new Thread(Run);
            _thread.Name = "DeepSearchClient Capability Thread";
            _thread.IsBackground = true;
            _thread.Start();
        }

        public override void Close()
        {
            _stop = true;
            // Join returns only after the loop sees _stop, which can take the rest of a one-second
            // sleep plus any request still under way.
            _thread?.Join();
            _vcaCapsCommunicationClient.OnVCACapabilityResponse -= VCACapsCommunicationClient_OnVCACapabilityResponse;
            _vcaCapsCommunicationClient.Disconnect();
        }

        private void Run()
        {
            int loop = 0;
            int interval = 30; // seconds

            _vcaCapsCommunicationClient.Connect();
            while (_stop == false)
            {
                // The request goes out once the connection is up; until then it is tried every second.
                if (loop % interval == 0)
                {
                    // On success loop becomes 0, then loop++ counts it through 1 to 29, and it
                    // reaches 30 after 30 one-second sleeps, which triggers the next request. On
                    // failure loop becomes -1, which loop++ turns back into 0, so the request is
                    // retried on the next pass.
                    loop = RequestCapabilities() ? 0 : -1;
                }

                loop++;
                Thread.Sleep(1000);
            }
        }

        private bool RequestCapabilities()
        {
            try
            {
                if (!_vcaCapsCommunicationClient.IsConnected)
                    return false;

                _vcaCapsCommunicationClient.WaitForCommunicationFilterRegistration();
                // Distinct keeps a single entry per ObjectId even if the walk meets the same
                // camera more than once.
                var cameraIds = GetCameras(Configuration.Instance.GetItemsByKind(Kind.Camera))
                    .Select(camera => camera.FQID.ObjectId.ToString()).Distinct().ToList();
                return _vcaCapsCommunicationClient.GetVCACaps(cameraIds);
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(true, Name, $"VCA capability request failed: {e.Message}");
                return false;
            }
        }

        private static IEnumerable<Item> GetCameras(IEnumerable<Item> items)
        {
            foreach (var item in items)
            {
                // A camera item that is not a folder is yielded, any other item with children is
                // walked recursively, and any remaining item is skipped.
                if (item.FQID.FolderType == FolderType.No && item.FQID.Kind == Kind.Camera)
                    yield return item;
                else if (item.HasChildren == HasChildren.HasChildren)
                    foreach (var camera in GetCameras(item.GetChildren()))
                        yield return camera;
            }
        }

        private void VCACapsCommunicationClient_OnVCACapabilityResponse(string cameraId, int capability)
        {
            EnvironmentManager.Instance.Log(false, Name, $"VCA capability of camera {cameraId}: {capability}");
            // Keyed by the camera id string as the server sends it back, which is the ObjectId
            // text sent in the request.
            CameraCapabilityDict[cameraId] = capability;
        }
    }
}
