using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MELTALIX.Search.CameraDriver;
using Xunit;

namespace MELTALIX.Search.Query.Tests
{
    /// <summary>
    /// VCACameraDriver against an HttpListener on 127.0.0.1 that answers each path with text made for the test
    /// (404 for paths it has no answer for) and records the requests.
    /// </summary>
    public class CameraDriverTests : IDisposable
    {
        private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
        private readonly HttpListener _listener = new HttpListener();

        private string Serve(Dictionary<string, string> answers)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(baseUrl);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); } catch (Exception) { return; }
                    _requests.Enqueue(context.Request.Url.PathAndQuery);
                    if (answers.TryGetValue(context.Request.Url.AbsolutePath, out string answer))
                    {
                        byte[] body = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return baseUrl;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        [Fact]
        public void Driver_ReadsPackageDataPairTokenAndObjectMetaFromTheCamera()
        {
            string baseUrl = Serve(new Dictionary<string, string>
            {
                { "/VCA/Capability", "{\"LicenseOrientedFeatureCap\":[\"ObjectMetaRecord\",\"EnableAttribute\",\"Reid\",\"ObjectMetaProtect\"]}" },
                { "/VCA/Functions", "[\"SceneSearch-ObjMetadata\",\"Re-Search-ObjMetadata\"]" },
                { "/VCA/Camera/Profile", "{\"Data\":{\"ChannelNumber\":4}}" },
                { "/VCA/Secure/Token", "pair-token-1" },
                { "/VCA/c2/Data/DB/ObjMeta", "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[]}" },
                { "/VCA/Data/DB/ObjectMeta", "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"7\"}]}" },
                { "/VCA/Data/DB/ObjMeta", "protected" },
            });
            var password = VCACameraDriver.ConvertToSecureString("pw");

            var package = VCACameraDriver.GetVCAPackageData(baseUrl, "user", password);
            Assert.Equal(VCAPackage.Capability.Basic | VCAPackage.Capability.ObjectMetaRecord | VCAPackage.Capability.EnableAttribute
                | VCAPackage.Capability.Reid | VCAPackage.Capability.ObjectMetaProtect, package.Capability);
            Assert.Equal(VCAPackage.Functions.SceneSearchObjMetadata | VCAPackage.Functions.ReSearchObjMetadata, package.Functions);
            Assert.Equal(VCAPackage.ChannelType.Multi, package.Channel);
            Assert.Equal(VCAPackage.Features.SceneSearch | VCAPackage.Features.AttributeSearch | VCAPackage.Features.ReSearch, package.Features);

            Assert.Equal("pair-token-1", VCACameraDriver.GetVCAPairToken(baseUrl, "user", password));

            var start = DateTimeOffset.FromUnixTimeSeconds(1700000000);
            var end = start.AddMinutes(1);
            Assert.Equal("{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[]}",
                VCACameraDriver.GetVCAObjectMetaWithAccessToken(baseUrl, "user", password, start, end, "tok", VCAPackage.ChannelType.Multi, 2));
            Assert.Contains("/VCA/c2/Data/DB/ObjMeta?accessToken=tok&StartTime=1700000000&EndTime=1700000060", _requests);

            Assert.Equal("{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"7\"}]}", VCACameraDriver.GetVCAObjectMeta(baseUrl, "user", password, start, end));
            Assert.Contains("/VCA/Data/DB/ObjectMeta?StartTime=1700000000&EndTime=1700000060&Info=62", _requests);

            // With a pair token the access token made from it (LibvcaWrapper) opens the protected path.
            Assert.Equal("protected", VCACameraDriver.GetVCAObjectMeta(baseUrl, "user", password, start, end, "pair-token-1"));
            Assert.Contains(_requests, request => request.StartsWith("/VCA/Data/DB/ObjMeta?accessToken=") && !request.StartsWith("/VCA/Data/DB/ObjMeta?accessToken=&"));
        }

        [Fact]
        public void Driver_WithoutAnswers_GivesInvalidPackageAndEmptyTexts()
        {
            string baseUrl = Serve(new Dictionary<string, string>());
            var password = VCACameraDriver.ConvertToSecureString("pw");

            var package = VCACameraDriver.GetVCAPackageData(baseUrl, "user", password);
            Assert.Equal(VCAPackage.Capability.Invalid, package.Capability);
            Assert.Equal(VCAPackage.Features.Invalid, package.Features);
            Assert.Equal(VCAPackage.ChannelType.Single, package.Channel);
            Assert.DoesNotContain("/VCA/Functions", _requests);
            Assert.Equal("", VCACameraDriver.GetVCAPairToken(baseUrl, "user", password));
            Assert.Equal("", VCACameraDriver.GetVCAObjectMeta(baseUrl, "user", password, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow));
        }
    }
}
