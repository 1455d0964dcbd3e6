using System;
using System.IO;
using MELTALIX.Search.CameraDriver;
using Xunit;

namespace MELTALIX.Search.Query.Tests
{
    /// <summary>
    /// VCACameraDriver against the camera stand-in on 127.0.0.1, serving answers made for the test from a data folder.
    /// </summary>
    public class CameraDriverTests : IDisposable
    {
        /// <summary>
        /// Unique for each test instance; created by Write or directly before Serve.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N"));
        private CameraStandIn.Camera _camera;

        private string Serve()
        {
            int port = FreePort.Next();
            // The server answers from _data, so files must be written before the calls that need
            // them.
            _camera = new CameraStandIn.Camera(port, _data, false);
            return "http://127.0.0.1:" + port + "/";
        }

        private void Write(string name, string text)
        {
            string file = Path.Combine(_data, name);
            // Also creates subfolders, as for "c2/ObjectMeta.json", which holds the answer for
            // channel 2.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public void Dispose()
        {
            // _camera stays null if a test fails before Serve, and the folder may not exist yet.
            _camera?.Dispose();
            if (Directory.Exists(_data))
                Directory.Delete(_data, true);
        }

        [Fact]
        public void Driver_ReadsPackageDataPairTokenAndObjectMetaFromTheCamera()
        {
            // Four capability flags; the expected package also has Basic, which is not listed
            // here.
            Write("Capability.json", "{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\",\"EnableAttribute\",\"Reid\",\"ObjectMetaProtect\"]}");
            Write("Functions.json", "[\"SceneSearch-ObjMetadata\",\"Re-Search-ObjMetadata\"]");
            // A channel count of 4 is expected to give ChannelType.Multi; with no Profile.json the
            // next test expects Single.
            Write("Profile.json", "{\"Data\":{\"ChannelNumber\":4}}");
            Write("Token.txt", "pair-token-1");
            // The expected results read ids as epoch milliseconds: 1700000010000 is 10 s after
            // start, and 1700000070000 is 70 s after it, past the one-minute end.
            Write("ObjectMeta.json", "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"1700000010000\"},{\"ID\":\"1700000070000\"}]}");
            Write("c2/ObjectMeta.json", "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"1700000020000\"}]}");
            string baseUrl = Serve();
            var password = VCACameraDriver.ConvertToSecureString("pw");

            var package = VCACameraDriver.GetVCAPackageData(baseUrl, "user", password);
            Assert.Equal(VCAPackage.Capability.Basic | VCAPackage.Capability.ObjectMetaRecord | VCAPackage.Capability.EnableAttribute
                | VCAPackage.Capability.Reid | VCAPackage.Capability.ObjectMetaProtect, package.Capability);
            Assert.Equal(VCAPackage.Functions.SceneSearchObjMetadata | VCAPackage.Functions.ReSearchObjMetadata, package.Functions);
            Assert.Equal(VCAPackage.ChannelType.Multi, package.Channel);
            // From these answers the expected features are scene search, attribute search and
            // re-search.
            Assert.Equal(VCAPackage.Features.SceneSearch | VCAPackage.Features.AttributeSearch | VCAPackage.Features.ReSearch, package.Features);

            Assert.Equal("pair-token-1", VCACameraDriver.GetVCAPairToken(baseUrl, "user", password));

            var start = DateTimeOffset.FromUnixTimeSeconds(1700000000);
            var end = start.AddMinutes(1);
            // With Multi and channel 2, the answer comes from c2/ObjectMeta.json, whose single
            // object at 1700000020000 lies 20 s into the minute.
            Assert.Equal("{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"1700000020000\"}]}",
                VCACameraDriver.GetVCAObjectMetaWithAccessToken(baseUrl, "user", password, start, end, "tok", VCAPackage.ChannelType.Multi, 2));

            // Only the object inside the asked minute comes back.
            Assert.Equal("{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"1700000010000\"}]}", VCACameraDriver.GetVCAObjectMeta(baseUrl, "user", password, start, end));

            // With a pair token the access token made from it (LibvcaWrapper) asks the protected path.
            Assert.Equal("{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"1700000010000\"}]}", VCACameraDriver.GetVCAObjectMeta(baseUrl, "user", password, start, end, "pair-token-1"));
        }

        [Fact]
        public void Driver_WithoutAnswers_GivesInvalidPackageAndEmptyTexts()
        {
            // The folder exists but is empty, so every request finds no answer file.
            Directory.CreateDirectory(_data);
            string baseUrl = Serve();
            var password = VCACameraDriver.ConvertToSecureString("pw");

            // Missing answers give an Invalid capability and features and a Single channel, not an
            // exception.
            var package = VCACameraDriver.GetVCAPackageData(baseUrl, "user", password);
            Assert.Equal(VCAPackage.Capability.Invalid, package.Capability);
            Assert.Equal(VCAPackage.Features.Invalid, package.Features);
            Assert.Equal(VCAPackage.ChannelType.Single, package.Channel);
            // Missing answers give empty strings, not null.
            Assert.Equal("", VCACameraDriver.GetVCAPairToken(baseUrl, "user", password));
            Assert.Equal("", VCACameraDriver.GetVCAObjectMeta(baseUrl, "user", password, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow));
        }
    }
}
