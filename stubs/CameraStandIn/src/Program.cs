// Stand-in for a VCA camera (a device): answers its HTTP REST paths on 127.0.0.1 from files in a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CameraStandIn
{
    /// <summary>
    /// The data folder holds the camera's answers: Capability.json (VCA/Capability), Functions.json (VCA/Functions),
    /// Profile.json (VCA/Camera/Profile), Token.txt (VCA/Secure/Token) and ObjectMeta.json (VCA[/c{n}]/Data/DB/ObjectMeta and
    /// ObjMeta; channel n reads c{n}/ObjectMeta.json). ObjectMeta.json is {"Tag":"ObjMeta","ObjectMetaInfo":[objects]}; the
    /// answer keeps the objects whose time (Trajectory.time.base, else ID, epoch ms) lies in [StartTime, EndTime) (epoch s).
    /// Live: the recorded times are moved so the earliest falls on the moment the camera starts, as if recorded now.
    /// </summary>
    public class Camera : IDisposable
    {
        private static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            { "VCA/Capability", "Capability.json" },
            { "VCA/Functions", "Functions.json" },
            { "VCA/Camera/Profile", "Profile.json" },
            { "VCA/Secure/Token", "Token.txt" },
        };
        private static readonly Regex ObjectMetaPath = new Regex(@"^VCA(/c(\d+))?/Data/DB/(ObjectMeta|ObjMeta)$");

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFolder;
        private readonly long _shiftMs;

        public Camera(int port, string dataFolder, bool live)
        {
            _dataFolder = dataFolder;
            if (live)
            {
                var times = Directory.GetFiles(dataFolder, "ObjectMeta.json", SearchOption.AllDirectories)
                    .SelectMany(f => Objects(JObject.Parse(File.ReadAllText(f)))).Select(ObjectTime).ToList();
                _shiftMs = times.Count == 0 ? 0 : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - times.Min();
            }
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "Camera HTTP" }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    var status = Answer(context.Request, out var body);
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private int Answer(HttpListenerRequest request, out string body)
        {
            body = "";
            var path = request.Url.AbsolutePath.Trim('/');
            string file;
            var objectMeta = ObjectMetaPath.Match(path);
            if (objectMeta.Success)
                file = Path.Combine(_dataFolder, objectMeta.Groups[2].Success ? "c" + objectMeta.Groups[2].Value : "", "ObjectMeta.json");
            else if (Answers.TryGetValue(path, out var name))
                file = Path.Combine(_dataFolder, name);
            else
                return 404;
            if (!File.Exists(file))
                return 404;
            body = File.ReadAllText(file);
            if (objectMeta.Success)
                body = Filter(JObject.Parse(body), request.QueryString["StartTime"], request.QueryString["EndTime"]);
            return 200;
        }

        private string Filter(JObject answer, string startTime, string endTime)
        {
            long start = startTime == null ? long.MinValue : long.Parse(startTime) * 1000;
            long end = endTime == null ? long.MaxValue : long.Parse(endTime) * 1000;
            foreach (var obj in Objects(answer))
            {
                var time = obj.SelectToken("Trajectory.time.base");
                if (_shiftMs != 0)
                {
                    if (time != null)
                        time.Replace((long)time + _shiftMs);
                    var id = (long)obj["ID"] + _shiftMs;
                    obj["ID"] = obj["ID"].Type == JTokenType.String ? new JValue(id.ToString()) : new JValue(id);
                }
                if (ObjectTime(obj) < start || ObjectTime(obj) >= end)
                    obj.Remove();
            }
            return answer.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static List<JObject> Objects(JObject answer) => (answer["ObjectMetaInfo"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();

        private static long ObjectTime(JObject obj) => (long?)obj.SelectToken("Trajectory.time.base") ?? (long)obj["ID"];
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8091;
            string data = null;
            bool live = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--live") live = true;
            }
            if (data == null || !Directory.Exists(data))
            {
                Console.Error.WriteLine("CameraStandIn --data <folder> [--port <port>] [--live]");
                return 2;
            }
            using (new Camera(port, data, live))
            {
                Console.WriteLine($"Camera stand-in on http://127.0.0.1:{port}/ serving {Path.GetFullPath(data)}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
