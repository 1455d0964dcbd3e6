/*
 * Builds one shared, pre-filled metadata database for the search tests. The constructor creates
 * today's database and inserts four objects, and throws with the collected log if either step
 * fails, so every test using the fixture fails with the handler's reason. ObjectMetadataJson
 * assembles the message from Obj entries, and Feature supplies one-hot vectors. The From..To
 * window brackets every stored time. Dispose closes the connection and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELTALIX.Search.ObjectDB;
using Newtonsoft.Json;

namespace MELTALIX.Search.Tests
{
    /// <summary>
    /// A camera's object metadata made for the tests, stored through ObjectMetaDBHandler into today's
    /// database under a temporary root folder. Points are 0..10000 image coordinates (y down).
    /// 1001 Human Male Red+Blue, crosses y=5000 downwards-up (Out -> In), body feature;
    /// 1002 Human Female Green, crosses y=5000 up-down (In -> Out);
    /// 1003 Vehicle Car White, inside the top-left square (0..3000);
    /// 1004 Human Male Black, inside the top-left square, for 8 seconds.
    /// </summary>
    public sealed class ObjectMetaFixture : IDisposable
    {
        public const string CameraId = "cam-1";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "meltalix-search-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Milliseconds since the Unix epoch, ten minutes before now. Every object's times, from T0
        /// up to T0 + 28000 for 1004, therefore lie in the past.
        /// </summary>
        public readonly long T0 = DateTimeOffset.UtcNow.AddMinutes(-10).ToUnixTimeMilliseconds();
        public readonly ObjectMetaDBHandler Handler;
        public readonly List<string> Log = new List<string>();

        /// <summary>
        /// One minute either side of T0 covers every stored time, from T0 to T0 + 28000.
        /// </summary>
        public DateTime From => DateTimeOffset.FromUnixTimeMilliseconds(T0 - 60000).UtcDateTime;
        public DateTime To => DateTimeOffset.FromUnixTimeMilliseconds(T0 + 60000).UtcDateTime;
        /// <summary>
        /// Recomputed on each read from the current UTC date, the same way the stored file is
        /// named.
        /// </summary>
        public string DatabaseName => DatabaseUtils.GetDatabaseName(DateTime.UtcNow);

        public ObjectMetaFixture()
        {
            // PrintMessage feeds Log, so the exceptions below can include the handler's messages.
            Handler = new ObjectMetaDBHandler { DatabaseRootFolderPath = Root, CameraInfo = new CameraInfo { Name = "Camera 1", Id = CameraId }, PrintMessage = Log.Add };
            if (!Handler.CreateTodayDatabase())
                throw new InvalidOperationException("CreateTodayDatabase failed: " + string.Join("; ", Log));
            if (!Handler.InsertObjectMetadata(CameraId, ObjectMetadataJson()))
                throw new InvalidOperationException("InsertObjectMetadata failed: " + string.Join("; ", Log));
        }

        /// <summary>
        /// A 512-long vector of zeros with 1 at index hot. Feature(0) is the body feature stored
        /// for 1001, and tests compare it with what the database returns.
        /// </summary>
        public static float[] Feature(int hot)
        {
            var feature = new float[512];
            feature[hot] = 1;
            return feature;
        }

        public string ObjectMetadataJson()
        {
            // Each trace is a base point plus diffs added cumulatively. 1001 goes 5000,8000 →
            // 5000,5000 → 5000,2000, and 1004 goes 1000,1000 → 1200,1000 → 1400,1000 at T0 +
            // 20000, 24000 and 28000.
            var objects = new List<object>
            {
                Obj("1001", "Human", new { Gender = "Male", Age = "Adult", UpperColor = new[] { "Red", "Blue" }, LowerColor = new[] { "Black" } },
                    new[] { 5000, 8000 }, new[] { new[] { 0, -3000 }, new[] { 0, -3000 } }, T0, 1000,
                    new[] { new { image = "aW1hZ2Ux", feature = Feature(0), modelinfo = new { version = "1.0" } } }),
                Obj("1002", "Human", new { Gender = "Female", Age = "Adult", UpperColor = new[] { "Green" } },
                    new[] { 5000, 2000 }, new[] { new[] { 0, 3000 }, new[] { 0, 3000 } }, T0 + 5000, 1000,
                    new[] { new { image = "aW1hZ2Uy" } }),
                Obj("1003", "Vehicle", new { Type = "Car", Color = new[] { "White" } },
                    new[] { 500, 500 }, new[] { new[] { 500, 500 }, new[] { 500, 500 } }, T0 + 10000, 1000, null),
                Obj("1004", "Human", new { Gender = "Male", Age = "Adult", UpperColor = new[] { "Black" } },
                    new[] { 1000, 1000 }, new[] { new[] { 200, 0 }, new[] { 200, 0 } }, T0 + 20000, 4000, null),
            };
            // The objects are wrapped under Tag ObjMeta with the ObjectMetaInfo list, the shape
            // InsertObjectMetadata is given.
            return JsonConvert.SerializeObject(new Dictionary<string, object> { { "Tag", "ObjMeta" }, { "ObjectMetaInfo", objects } });
        }

        /// <summary>
        /// timeDiff is repeated once per point diff, so the time and point diff arrays always have
        /// the same length.
        /// </summary>
        private static object Obj(string id, string type, object attribute, int[] basePoint, int[][] diffs, long timeBase, int timeDiff, object thumbnail)
        {
            var obj = new Dictionary<string, object>
            {
                { "ID", id },
                { "Type", type },
                { "Attribute", attribute },
                { "Trajectory", new Dictionary<string, object>
                    {
                        { "2d_point", new { @base = basePoint, diff = diffs } },
                        { "time", new { @base = timeBase, diff = diffs.Select(d => timeDiff).ToArray() } }
                    }
                }
            };
            // With a null thumbnail the key is left out entirely, so 1003 and 1004 get no
            // Thumbnail row; the tests expect rows only for 1001 and 1002.
            if (thumbnail != null)
                obj["Thumbnail"] = thumbnail;
            return obj;
        }

        public void Dispose()
        {
            Handler.CloseDatabaseConnection();
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}
