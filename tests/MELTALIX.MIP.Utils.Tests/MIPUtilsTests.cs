using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using MELTALIX.MIP.Utils.Common;
using MELTALIX.MIP.Utils.DriverCommand;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace MELTALIX.MIP.Utils.Tests
{
    /// <summary>Runs the library in the host stand-in, with camera stand-ins on 127.0.0.1 answering from folders made here.</summary>
    public class MIPUtilsTests : IDisposable
    {
        /// <summary>
        /// Unique for each test instance, so no two instances share camera folders or host.json.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "miputils-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every camera server started by Camera, disposed together in Dispose.
        /// </summary>
        private readonly ConcurrentBag<IDisposable> _cameras = new ConcurrentBag<IDisposable>();

        public MIPUtilsTests() { Directory.CreateDirectory(_folder); }

        public void Dispose()
        {
            // Servers are disposed before the folder they serve from is deleted.
            foreach (var camera in _cameras) camera.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>A camera stand-in answering VCA/Capability with the text given (null: no camera listening).</summary>
        private string Camera(string capabilityAnswer)
        {
            // The port is taken even for null, so the returned address points at a port where
            // nothing answers and requests to it fail.
            int port = FreePort.Next();
            if (capabilityAnswer != null)
            {
                // Each camera gets its own folder, named by its port and holding only
                // Capability.json, so cameras in one test can answer differently.
                var data = Path.Combine(_folder, "camera" + port);
                Directory.CreateDirectory(data);
                File.WriteAllText(Path.Combine(data, "Capability.json"), capabilityAnswer);
                _cameras.Add(new CameraStandIn.Camera(port, data, false));
            }
            // The returned URL becomes the hardware's Address in host.json.
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>
        /// Builds one hardware entry of host.json: a Guid with n in its third field as Id, and
        /// cameras numbered 1 to cameras, named "Camera n.c", with ids from CameraId. For example,
        /// Hardware(1, model, address, 2) lists "Camera 1.1" and "Camera 1.2".
        /// </summary>
        private static string Hardware(int n, string model, string address, int cameras) =>
            $"{{\"Id\":\"{new Guid(0x22222222, 0, (short)n, 0, 0, 0, 0, 0, 0, 0, 0)}\",\"Model\":\"{model}\",\"Address\":\"{address}\",\"Cameras\":[" +
            string.Join(",", Enumerable.Range(1, cameras).Select(c => $"{{\"Id\":\"{CameraId(n, c)}\",\"Name\":\"Camera {n}.{c}\"}}")) + "]}";

        /// <summary>
        /// The hardware number goes into the third Guid field and the camera number into the last
        /// byte, so each pair gets a distinct id while both numbers fit those fields' types.
        /// </summary>
        private static Guid CameraId(int hardware, int camera) => new Guid(0x33333333, 0, (short)hardware, 0, 0, 0, 0, 0, 0, 0, (byte)camera);

        private void StartHost(string managementServer, params string[] hardware)
        {
            var config = Path.Combine(_folder, "host.json");
            // host.json holds the management server address and one recording server, with a fresh
            // Guid, that holds all the given hardware entries; the values are inserted without
            // JSON escaping.
            File.WriteAllText(config, $"{{\"ManagementServer\":\"{managementServer}\",\"RecordingServers\":[{{\"Id\":\"{Guid.NewGuid()}\",\"Name\":\"RS\",\"Hardware\":[{string.Join(",", hardware)}]}}]}}");
            HostStandIn.Start(config, EnvironmentType.RecordingServer);
        }

        /// <summary>
        /// Resolves the item by the same id that Hardware wrote, so it finds the camera only after
        /// StartHost.
        /// </summary>
        private static Item CameraItem(int hardware, int camera) => Configuration.Instance.GetItem(CameraId(hardware, camera), Kind.Camera);

        [Fact]
        public void CapabilityComesFromTheCamerasAnswerThroughTheDriver()
        {
            StartHost("127.0.0.1",
                Hardware(1, "MELTALIX A", Camera("{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\",\"EnableAttribute\",\"Reid\"]}"), 1),
                Hardware(2, "MELTALIX B", Camera("{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\"]}"), 1),
                Hardware(3, "MELTALIX C", Camera("{\"LicenseOrientedFeatureCap\":[]}"), 1));
            // Keyed by camera name, because the callback may run on another thread.
            var capabilities = new ConcurrentDictionary<string, int>();
            var cmder = new CameraDriverCmder();
            cmder.OnVCACapabilityEvent += (item, capability) => capabilities[item.Name] = capability;
            // Registration comes before the requests so that their answers reach the event.
            cmder.RegisterDriverReceiver();
            try
            {
                for (int n = 1; n <= 3; n++) cmder.GetCapabilityVCA(CameraItem(n, 1));
                // SpinUntil returns false after 10 s if not all three cameras have answered, which
                // fails the test instead of hanging it.
                Assert.True(SpinWait.SpinUntil(() => capabilities.Count == 3, 10000));
            }
            finally
            {
                // Unregisters even when the wait fails, so no receiver is left behind.
                cmder.UnRegisterDriverReceiver();
            }

            // Three listed features give 2, ObjectMetaRecord alone gives 1, and an empty list
            // gives 0.
            Assert.Equal(2, capabilities["Camera 1.1"]); // Premium: object search with attributes
            Assert.Equal(1, capabilities["Camera 2.1"]); // Essential: object search
            Assert.Equal(0, capabilities["Camera 3.1"]); // None
        }

        [Fact]
        public void OnlyAnsweredCapabilityRequestsAreReported()
        {
            StartHost("127.0.0.1",
                Hardware(1, "MELTALIX A", Camera("{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\"]}"), 1),
                Hardware(2, "MELTALIX B", Camera(null), 1));
            // reported collects event callbacks; responses collects every driver response on the
            // message bus, including the ones meant for cmder.
            var reported = new ConcurrentBag<string>();
            var responses = new ConcurrentBag<DriverResponseData>();
            var cmder = new CameraDriverCmder();
            cmder.OnVCACapabilityEvent += (item, capability) => reported.Add(item.Name);
            cmder.RegisterDriverReceiver();
            // The server plug-in's own receiver takes any response that carries a bare Item as object metadata.
            var other = EnvironmentManager.Instance.RegisterReceiver((m, d, s) => { responses.Add((DriverResponseData)m.Data); return null; },
                new MessageIdFilter("Control.DriverResponse"));
            // Three requests follow: one to a camera with no server, one posted directly with a
            // bare Item as SyncObject, and one through cmder to the camera that answers.
            try
            {
                // Its response is unsuccessful and must not raise the event.
                cmder.GetCapabilityVCA(CameraItem(2, 1)); // nothing listens at its address
                // Posted outside cmder, so the test expects its answer to go unreported even
                // though camera 1 answers it.
                EnvironmentManager.Instance.PostMessage(new Message("Control.DriverCommand",
                    new DriverCommandData { SyncObject = CameraItem(1, 1), Command = "GET:VCA/Capability" }), CameraItem(1, 1).FQID);
                cmder.GetCapabilityVCA(CameraItem(1, 1));
                // Waits for all three responses and the one report, then 200 ms more so that a
                // late extra report would still show in the asserts below.
                Assert.True(SpinWait.SpinUntil(() => responses.Count == 3 && reported.Count == 1, 10000));
                Thread.Sleep(200);
            }
            finally
            {
                EnvironmentManager.Instance.UnRegisterReceiver(other);
                cmder.UnRegisterDriverReceiver();
            }

            // Only cmder's own answered request for camera 1 is reported.
            Assert.Equal(new[] { "Camera 1.1" }, reported.ToArray());
            // The directly posted request is the only response carrying a bare Item, and the
            // request to the missing camera is the only one that failed.
            Assert.Single(responses, r => r.SyncObject is Item);
            Assert.Single(responses, r => !r.Success);

            // After UnRegisterDriverReceiver a new request must not add to reported; the 1 s pause
            // gives any answer time to arrive.
            cmder.GetCapabilityVCA(CameraItem(1, 1));
            Thread.Sleep(1000);
            Assert.Single(reported); // unregistered: no more reports
        }

        [Fact]
        public void FindMELTALIXCamerasKeepsOnlyCamerasOnMELTALIXHardware()
        {
            // These cameras need no server, only hardware models: cameras on hardware 1 (two) and
            // 3 (one) are expected back, and the one on "Other Vendor" hardware is expected to be
            // dropped.
            StartHost("127.0.0.1",
                Hardware(1, "MELTALIX A", Camera(null), 2),
                Hardware(2, "Other Vendor", Camera(null), 1),
                Hardware(3, "MELTALIX B", Camera(null), 1));

            var cameras = MIPUtils.FindMELTALIXCameras();

            // The result order is not asserted, so ids are sorted by their string form, which here
            // follows hardware number then camera number and so matches the expected array.
            Assert.Equal(new[] { CameraId(1, 1), CameraId(1, 2), CameraId(3, 1) }, cameras.Select(c => c.FQID.ObjectId).OrderBy(id => id.ToString()));
        }

        [Fact]
        public void GetServerIPGivesTheManagementServersAddress()
        {
            // Includes an empty address; the host is started again for each value within one test,
            // and the test relies on each start reading the newly written host.json.
            foreach (var address in new[] { "localhost", "192.0.2.10", "" })
            {
                StartHost(address);
                Assert.Equal(address, MIPUtils.GetServerIP());
            }
        }
    }
}
