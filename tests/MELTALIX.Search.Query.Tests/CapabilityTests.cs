using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELTALIX.Search.QueryMessage;
using Newtonsoft.Json;
using Xunit;

namespace MELTALIX.Search.Query.Tests
{
    public class CapabilityTests
    {
        [Fact]
        public void RequestHandler_AnswersEachCameraWithTheGetterCapability()
        {
            var answers = new List<string>();
            var handler = new VCACapsRequestHandler { FireResultCallback = answers.Add };
            handler.SetVCACapabilityGetter(cameraId => cameraId == "cam-1" ? 15 : 0);

            Assert.True(handler.HandleVCACapsRequestMessage(JsonConvert.SerializeObject(new VCACapsRequestData { CameraIds = new List<string> { "cam-1", "cam-2" } })));
            var response = JsonConvert.DeserializeObject<VCACapsResponseData>(answers.Single());
            Assert.Equal(new[] { "cam-1:15", "cam-2:0" }, response.Results.Select(r => r["CameraId"] + ":" + r["Capability"]));

            Assert.False(handler.HandleVCACapsRequestMessage("not json"));
            Assert.False(handler.HandleVCACapsRequestMessage("{\"CameraIds\":null}"));
            Assert.Single(answers);
        }

        [Fact]
        public void FileHandler_KeepsCapabilitiesAcrossRestarts()
        {
            string file = Path.Combine(Path.GetTempPath(), "meltalix-caps-" + Guid.NewGuid().ToString("N"), "caps.json");
            try
            {
                var first = new VCACapsFileHandler { FilePath = file };
                first.Init();
                first.SetCapability("cam-1", 7);
                first.SetCapability("cam-2", 15);
                first.RemoveCapability("cam-2");
                first.Close();

                var second = new VCACapsFileHandler { FilePath = file };
                second.Init();
                Assert.Equal(7, second.GetCapability("CAM-1"));
                Assert.Equal(-1, second.GetCapability("cam-2"));
                Assert.Equal(new[] { "cam-1" }, second.VCACapabilities.Select(c => c.CameraId));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
