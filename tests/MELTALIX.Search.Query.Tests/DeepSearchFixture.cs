/*
 * Builds object databases for each camera under a temporary root and starts the deep-search
 * WebSocket service on them for the query tests. The constructor computes the object ids first,
 * then stores objects by camera and day through Store, and starts the service only after that, so
 * all database files exist when it starts. Client connects to the service path, queues every
 * incoming message and lets a test wait for a session's completion. Dispose stops the server
 * before it deletes the root.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELTALIX.Search.ObjectDB;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace MELTALIX.Search.Query.Tests
{
    /// <summary>
    /// Databases of two cameras over two UTC days (yesterday, today), filled through ObjectMetaDBHandler
    /// with object metadata made for the tests (yesterday's file is written as today's, then renamed),
    /// and the deep-search service started on them as its README command does (in-process).
    /// Object ids are their first time in epoch ms. Points are 0..10000 (y down); the line y=5000 is
    /// crossed Out -> In by a trace going up. Body features: F0 for A1, A2; F1 for B1; 0.8 F0 + 0.6 F1 for B3.
    /// </summary>
    public sealed class DeepSearchFixture : IDisposable
    {
        /// <summary>
        /// Unique for each instance; holds one folder per camera id.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "meltalix-query-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The UTC date at construction; Date keeps the UTC kind, so Id converts with an offset of
        /// zero.
        /// </summary>
        public readonly DateTime Today = DateTime.UtcNow.Date;
        public DateTime Yesterday => Today.AddDays(-1);
        public readonly string Address;
        public readonly WebSocketServer Server;

        /// <summary>
        /// Epoch-millisecond ids, each also its object's first time; set in the constructor before
        /// any Store.
        /// </summary>
        public long A1, A2, A3, B1, B2, B3, B4;

        public DeepSearchFixture()
        {
            // For example, A1 = Id(Yesterday, 10, 2) is yesterday at 10:02 UTC in milliseconds.
            A1 = Id(Yesterday, 10, 2); A2 = Id(Yesterday, 11, 2); B4 = Id(Yesterday, 12, 2);
            A3 = Id(Today, 0, 2); B1 = Id(Today, 0, 22); B2 = Id(Today, 0, 42); B3 = Id(Today, 1, 2);
            // Each array is start then end (x0, y0, x1, y1): up goes from y 8000 to 2000 and
            // crosses y=5000 going up, down goes the other way, and inSquare stays between 500 and
            // 1000.
            int[] up = { 5000, 8000, 5000, 2000 }, down = { 5000, 2000, 5000, 8000 }, inSquare = { 500, 500, 1000, 1000 };

            Store("cam-a", Yesterday,
                Obj(A1, "Human", new { Gender = "Male", UpperColor = new[] { "Red" } }, up, Feature(1, 0)),
                Obj(A2, "Human", new { Gender = "Female" }, down, Feature(1, 0)));
            Store("cam-b", Yesterday, Obj(B4, "Vehicle", new { Type = "Truck" }, inSquare, null));
            Store("cam-a", Today, Obj(A3, "Human", new { Gender = "Male", UpperColor = new[] { "Black" } }, inSquare, null));
            Store("cam-b", Today,
                Obj(B1, "Human", new { Gender = "Male" }, inSquare, Feature(0, 1)),
                Obj(B2, "Vehicle", new { Type = "Car" }, up, null),
                Obj(B3, "Human", new { Gender = "Female" }, up, Feature(0.8f, 0.6f)));

            // FreePort picks the port before the service binds it.
            Address = "ws://127.0.0.1:" + FreePort.Next();
            // Started last, after every database file is in place.
            Server = Service.Program.Start(Address, Root);
        }

        private static long Id(DateTime day, int hour, int minute)
        {
            // The day has the UTC kind, so the result is milliseconds since the epoch for that UTC
            // time.
            return new DateTimeOffset(day.AddHours(hour).AddMinutes(minute)).ToUnixTimeMilliseconds();
        }

        private static float[] Feature(float f0, float f1)
        {
            // 512 values with only the first two set, so the dot products are F0·F0 = 1, F0·(0.8,
            // 0.6) = 0.8 and F0·F1 = 0.
            var feature = new float[512];
            feature[0] = f0;
            feature[1] = f1;
            return feature;
        }

        /// <summary>A 3-second object moving from (p0, p1) to (p2, p3).</summary>
        private static object Obj(long id, string type, object attribute, int[] p, float[] feature)
        {
            // Trajectory is a base point plus two steps of half the move each: for up,
            // (5000,8000), then (0,-3000) twice, reaching (5000,2000). Times are id, then +1500 ms
            // twice, for 3 s in all. Integer division drops half units on odd moves.
            var obj = new Dictionary<string, object>
            {
                { "ID", id.ToString() },
                { "Type", type },
                { "Attribute", attribute },
                { "Trajectory", new Dictionary<string, object>
                    {
                        { "2d_point", new { @base = new[] { p[0], p[1] }, diff = new[] { new[] { (p[2] - p[0]) / 2, (p[3] - p[1]) / 2 }, new[] { (p[2] - p[0]) / 2, (p[3] - p[1]) / 2 } } } },
                        { "time", new { @base = id, diff = new[] { 1500, 1500 } } }
                    }
                }
            };
            // Only objects given a feature carry a Thumbnail holding it.
            if (feature != null)
                obj["Thumbnail"] = new[] { new { image = "aW1hZ2U=", feature, modelinfo = new { version = "1.0" } } };
            return obj;
        }

        private void Store(string cameraId, DateTime day, params object[] objects)
        {
            var log = new List<string>();
            // Handler messages are collected so that a failed create or insert throws with them as
            // the exception text.
            var handler = new ObjectMetaDBHandler { DatabaseRootFolderPath = Root, CameraInfo = new CameraInfo { Name = cameraId, Id = cameraId }, PrintMessage = log.Add };
            // Tag plus ObjectMetaInfo list, the same shape as the camera's object-metadata answer.
            string json = JsonConvert.SerializeObject(new Dictionary<string, object> { { "Tag", "ObjMeta" }, { "ObjectMetaInfo", objects } });
            if (!handler.CreateTodayDatabase() || !handler.InsertObjectMetadata(cameraId, json))
                throw new InvalidOperationException(string.Join("; ", log));
            // The file name is read before the connection is closed, and the file is moved only
            // after closing.
            string todayFile = handler.DatabaseFullName;
            handler.CloseDatabaseConnection();
            // Other days are made by renaming today's file to that day's database name under
            // Root/cameraId.
            if (day != Today)
                File.Move(todayFile, Path.Combine(Root, cameraId, DatabaseUtils.GetDatabaseName(day)));
        }

        /// <summary>A WebSocket client of the service that keeps every message it gets.</summary>
        public Client Connect()
        {
            // ServicePath is appended to the ws address.
            return new Client(Address + Service.Program.ServicePath);
        }

        public void Dispose()
        {
            Server.Stop();
            // A failed delete is ignored, so disposing never throws.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }

        public sealed class Client : IDisposable
        {
            /// <summary>
            /// Filled from the socket's message callback; Next takes from it in arrival order.
            /// </summary>
            public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
            private readonly WebSocket _socket;

            public Client(string url)
            {
                _socket = new WebSocket(url);
                _socket.OnMessage += (sender, e) => Messages.Add(e.Data);
                _socket.Connect();
            }

            public void Send(string command, object data)
            {
                // Wraps the payload with Command, and QueryMessageData as a JSON string. A string
                // is sent unchanged, so tests can send hand-written or partial payloads; any other
                // object is serialized, giving JSON inside JSON.
                _socket.Send(JsonConvert.SerializeObject(new { Command = command, QueryMessageData = data is string s ? s : JsonConvert.SerializeObject(data) }));
            }

            public void SendRaw(string text)
            {
                // Sent exactly as given, with no Command wrapper.
                _socket.Send(text);
            }

            public string Next()
            {
                // Waits up to 60 s for one message, then throws TimeoutException.
                Assert(Messages.TryTake(out string message, TimeSpan.FromSeconds(60)), "no message within 60 s");
                return message;
            }

            /// <summary>The messages up to and with the search completion of the session (within 60 s).</summary>
            public List<string> UntilCompleted(string sessionId)
            {
                var messages = new List<string>();
                var deadline = DateTime.UtcNow.AddSeconds(60);
                do
                {
                    messages.Add(Next());
                    Assert(DateTime.UtcNow < deadline, "no completion within 60 s");
                }
                while (!(messages.Last().Contains("\"Success\"") && messages.Last().Contains(sessionId)));
                return messages;
            }

            private static void Assert(bool condition, string message)
            {
                // A TimeoutException rather than an xUnit assertion, so wait failures show up as
                // timeouts.
                if (!condition)
                    throw new TimeoutException(message);
            }

            public void Dispose()
            {
                _socket.Close();
            }
        }
    }
}
