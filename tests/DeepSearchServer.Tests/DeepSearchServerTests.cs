using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.QueryMessage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Messaging;
using Xunit;

namespace DeepSearchServer.Tests
{
    /// <summary>
    /// Starts the plug-in as the recording server does (definition, Init, background plug-ins of the environment) in the
    /// host stand-in, with a camera stand-in on 127.0.0.1 answering from a folder made here, and talks to it over
    /// message communication as the client plug-in does.
    /// </summary>
    public class DeepSearchServerTests : IDisposable
    {
        // New ids each run: the plug-in keeps capabilities by camera id in a file of its own across runs.
        private readonly Guid CameraId = Guid.NewGuid();
        private readonly Guid MetadataId = Guid.NewGuid();
        private readonly Guid SilentCameraId = Guid.NewGuid();

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "deepsearch-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> _cameras = new List<IDisposable>();
        private readonly BlockingCollection<string> _responses = new BlockingCollection<string>();
        private DeepSearchServerDefinition _definition;
        private List<BackgroundPlugin> _started = new List<BackgroundPlugin>();

        public DeepSearchServerTests() { Directory.CreateDirectory(_folder); }

        public void Dispose()
        {
            StopPlugin();
            _cameras.ForEach(camera => camera.Dispose());
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private string DatabaseFolder => Path.Combine(_folder, "db");

        private string CameraFolder => Path.Combine(DatabaseFolder, CameraId.ToString());

        /// <summary>
        /// A MELTALIX camera with attribute search answering object metadata: one object every 5 s from 3 minutes ago to
        /// 3 minutes ahead, humans and vehicles in turn; the host configuration with its metadata device on a storage
        /// keeping retainMinutes; a second MELTALIX camera that does not answer; the databases' folder and free space to keep in the ini the plug-in reads.
        /// </summary>
        private Dictionary<long, string> Site(int retainMinutes, int keepFreeSpacePercentage)
        {
            var objects = new Dictionary<long, string>();
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000 * 1000;
            var data = Path.Combine(_folder, "camera");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "Capability.json"), "{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\",\"EnableAttribute\"]}");
            var metadata = new JArray();
            for (long time = now - 180000; time <= now + 180000; time += 5000)
            {
                string type = metadata.Count % 2 == 0 ? "Human" : "Vehicle";
                objects[time + 7] = type;
                metadata.Add(JObject.Parse($"{{\"ID\":\"{time + 7}\",\"Type\":\"{type}\",\"Attribute\":{{\"Color\":[\"Red\"]}}," +
                    $"\"Trajectory\":{{\"2d_point\":{{\"base\":[1000,2000],\"diff\":[[500,100]]}},\"time\":{{\"base\":{time},\"diff\":[400]}}}}}}"));
            }
            File.WriteAllText(Path.Combine(data, "ObjectMeta.json"), new JObject { ["Tag"] = "ObjMeta", ["ObjectMetaInfo"] = metadata }.ToString());
            int port = FreePort.Next();
            _cameras.Add(new CameraStandIn.Camera(port, data, false));

            File.WriteAllText(Path.Combine(_folder, "host.json"), $@"{{
  ""ManagementServer"": ""127.0.0.1"",
  ""RecordingServers"": [ {{ ""Id"": ""11111111-0000-0000-0000-0000000000d6"", ""Name"": ""Recording Server"",
    ""Storages"": [ {{ ""Path"": ""recordings"", ""RetainMinutes"": {retainMinutes} }} ],
    ""Hardware"": [ {{ ""Id"": ""22222222-0000-0000-0000-0000000000d6"", ""Model"": ""MELTALIX VCA Camera"", ""Address"": ""http://127.0.0.1:{port}/"",
      ""Cameras"": [ {{ ""Id"": ""{CameraId}"", ""Name"": ""MELTALIX Camera"" }} ],
      ""Metadata"": [ {{ ""Id"": ""{MetadataId}"", ""Name"": ""MELTALIX Metadata"", ""Camera"": ""{CameraId}"", ""RecordingStorage"": ""recordings"" }} ] }},
      {{ ""Id"": ""22222222-0000-0000-0000-0000000000d7"", ""Model"": ""MELTALIX VCA Camera"", ""Address"": ""http://127.0.0.1:{FreePort.Next()}/"",
      ""Cameras"": [ {{ ""Id"": ""{SilentCameraId}"", ""Name"": ""Silent MELTALIX Camera"" }} ] }} ] }} ]
}}");
            File.WriteAllText(new SettingsIniManager().IniFilePath, $"[Database]\nPath={DatabaseFolder}\nFreeSpacePercentage={keepFreeSpacePercentage}\n");
            return objects;
        }

        /// <summary>An empty database file of the given UTC day in a camera's folder.</summary>
        private static string Database(string cameraFolder, DateTime day)
        {
            Directory.CreateDirectory(cameraFolder);
            var name = Path.Combine(cameraFolder, DatabaseUtils.GetDatabaseName(day));
            File.WriteAllBytes(name, new byte[0]);
            return name;
        }

        /// <summary>What the host does as the recording server loads the plug-in.</summary>
        private void StartPlugin()
        {
            HostStandIn.Start(Path.Combine(_folder, "host.json"), EnvironmentType.RecordingServer);
            _definition = new DeepSearchServerDefinition();
            _definition.Init();
            _started = _definition.BackgroundPlugins.Where(b => b.TargetEnvironments.Contains(EnvironmentType.RecordingServer)).ToList();
            _started.ForEach(background => background.Init());
        }

        private void StopPlugin()
        {
            _started.ForEach(background => background.Close());
            _started.Clear();
            _definition?.Close();
            _definition = null;
        }

        /// <summary>Sends a request over message communication as the client plug-in does and returns the answers to it.</summary>
        private List<string> Ask(string requestId, string responseId, object request, int answers)
        {
            var serverId = EnvironmentManager.Instance.MasterSite.ServerId;
            MessageCommunicationManager.Start(serverId);
            var communication = MessageCommunicationManager.Get(serverId);
            var filter = new CommunicationIdFilter(responseId);
            var registration = communication.RegisterCommunicationFilter((message, destination, sender) =>
            {
                _responses.Add(message.Data as string);
                return null;
            }, filter);
            try
            {
                communication.WaitForCommunicationFilterRegistration(filter, TimeSpan.FromSeconds(5));
                for (int i = 0; i < 50 && !communication.IsConnected; i++)
                    Thread.Sleep(100);
                communication.TransmitMessage(new VideoOS.Platform.Messaging.Message(requestId, JsonConvert.SerializeObject(request)), null, null, MessageCommunicationManager.EndPointFQID);
                var received = new List<string>();
                while (received.Count < answers && _responses.TryTake(out var response, TimeSpan.FromSeconds(10)))
                    received.Add(response);
                return received;
            }
            finally
            {
                communication.UnRegisterCommunicationFilter(registration);
            }
        }

        private QueryResponseData Query(Guid cameraId, string sql) =>
            JsonConvert.DeserializeObject<QueryResponseData>(Ask(QueryMessageId.QueryRequest, QueryMessageId.QueryResponse, new QueryRequestData
            {
                SessionId = Guid.NewGuid().ToString(),
                CameraId = cameraId.ToString(),
                Database = DatabaseUtils.GetDatabaseName(DateTime.UtcNow),
                Query = sql,
            }, 1).Single());

        private Dictionary<string, int> Capabilities(params string[] cameraIds) =>
            JsonConvert.DeserializeObject<VCACapsResponseData>(Ask(QueryMessageId.VCACapabilityRequest, QueryMessageId.VCACapabilityResponse,
                    new VCACapsRequestData { CameraIds = cameraIds.ToList() }, 1).Single())
                .Results.ToDictionary(result => (string)result["CameraId"], result => Convert.ToInt32(result["Capability"]));

        [Fact]
        public void RecordingServer_StoresCameraObjects_AnswersQueryAndCapability_DropsDatabasesPastRetention()
        {
            var objects = Site(3 * 24 * 60, 0);
            var expired = Database(CameraFolder, DateTime.UtcNow.AddDays(-5));
            var kept = Database(CameraFolder, DateTime.UtcNow.AddDays(-1));
            long started = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            StartPlugin();

            // The minute loops run on two threads: today's database opens after a minute; the first pull of the past
            // minute's object metadata needs the camera's state, and the retention check the database handler, so
            // whichever of the two threads comes second at the minute does its part at the next minute.
            QueryResponseData answer = null;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(150))
            {
                answer = Query(CameraId, "SELECT oid, obj_type, obj_attribute, first_time FROM ObjectTrace");
                if (answer.Message == QueryResponseMessage.None && !File.Exists(expired))
                    break;
                Thread.Sleep(3000);
            }

            Assert.Equal(QueryResponseMessage.None, answer.Message);
            Assert.True(answer.IsLastBatch);
            Assert.NotEmpty(answer.Results);
            // Only objects of the minutes pulled: none recorded earlier, none ahead of the camera's clock.
            long checkedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            foreach (var row in answer.Results)
            {
                long id = Convert.ToInt64(row["oid"]);
                Assert.Equal(objects[id], (string)row["obj_type"]);
                Assert.Equal("{\"Color\":[\"Red\"]}", (string)row["obj_attribute"]);
                Assert.InRange(Convert.ToInt64(row["first_time"]), started - 65000, checkedAt);
            }

            // A camera that is not responding gets today's database but is not asked for object metadata or capability.
            Assert.Equal(QueryResponseMessage.EmptyQueryResult, Query(SilentCameraId, "SELECT oid FROM ObjectTrace").Message);

            // The capability the camera reports (attribute search = 2); a camera the server does not know has none.
            var unknownCamera = Guid.NewGuid().ToString();
            var capabilities = Capabilities(CameraId.ToString(), SilentCameraId.ToString(), unknownCamera);
            Assert.Equal(2, capabilities[CameraId.ToString()]);
            Assert.Equal(0, capabilities[SilentCameraId.ToString()]);
            Assert.Equal(0, capabilities[unknownCamera]);

            Assert.False(File.Exists(expired));
            Assert.True(File.Exists(kept));

            // The capability persists: after a restart with the camera gone it is still answered.
            StopPlugin();
            _cameras.ForEach(camera => camera.Dispose());
            _cameras.Clear();
            StartPlugin();
            Thread.Sleep(2000);
            Assert.Equal(2, Capabilities(CameraId.ToString())[CameraId.ToString()]);
        }

        [Fact]
        public void RecordingServerStart_DeletesUnknownCameraFolders_AndDatabasesWhenShortOfFreeSpace()
        {
            Site(3 * 24 * 60, 100);
            var unknownCamera = Path.Combine(DatabaseFolder, Guid.NewGuid().ToString());
            Database(unknownCamera, DateTime.UtcNow);
            var old = Database(CameraFolder, DateTime.UtcNow.AddDays(-2));
            var older = Database(CameraFolder, DateTime.UtcNow.AddDays(-3));
            StartPlugin();
            Thread.Sleep(3000);

            Assert.False(Directory.Exists(unknownCamera));
            Assert.False(File.Exists(older));
            Assert.False(File.Exists(old));
            Assert.True(Directory.Exists(CameraFolder));
        }

        [Fact]
        public void HelpPage_IsShownInAWindow()
        {
            var definition = new DeepSearchServerDefinition();
            using (var form = new Form())
            {
                var page = definition.GenerateUserControl();
                form.Controls.Add(page);
                form.Show();
                Application.DoEvents();

                Assert.True(page.Visible);
                Assert.Contains("MELTALIX Deep Search Server", page.Controls.Cast<Control>().Single().Text);
            }
        }
    }
}
