/*
 * Fetches camera pictures for deep search results in the background. Search queues each camera and
 * second not asked for before and, on first use, starts a single background thread that takes the
 * queue in order, grabs the nearest frame and stores it in SnapshotDict. _requested is never
 * cleared, so each camera and second is fetched at most once while the process runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using VideoOS.Platform;
using VideoOS.Platform.Data;

namespace DeepSearchClient.SearchAgent.Core
{
    /// <summary>
    /// Looks up, one after another on its own thread, the camera's picture at the begin time of each search result and
    /// keeps it in SnapshotDict (camera, begin time trimmed to the second, in local time) for the result controls; a
    /// picture that cannot be had is kept as null.
    /// </summary>
    internal static class SnapshotSearcher
    {
        /// <summary>
        /// A key with a null value means the picture was tried and could not be had.
        /// </summary>
        public static readonly ConcurrentDictionary<FQID, ConcurrentDictionary<DateTime, ImageSource>> SnapshotDict = new ConcurrentDictionary<FQID, ConcurrentDictionary<DateTime, ImageSource>>();

        private static readonly ConcurrentDictionary<Tuple<FQID, DateTime>, bool> _requested = new ConcurrentDictionary<Tuple<FQID, DateTime>, bool>();
        private static readonly BlockingCollection<Tuple<Item, DateTime>> _requests = new BlockingCollection<Tuple<Item, DateTime>>();
        private static readonly object _lock = new object();
        private static Thread _thread;

        /// <summary>
        /// Drops the sub-second ticks and keeps Kind, so 12:34:56.789 becomes 12:34:56.000.
        /// </summary>
        public static DateTime TrimDate(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        public static void Search(IEnumerable<DeepSearchClientSearchResultData> results)
        {
            foreach (var result in results)
            {
                var snapshotTime = TrimDate(result.BeginTime.ToLocalTime());
                // A result that already carries a camera thumbnail queues nothing, and TryAdd lets
                // only the first result of a camera and second queue a request.
                if (result.CameraThumbnail == null && _requested.TryAdd(Tuple.Create(result.Item.FQID, snapshotTime), true))
                {
                    _requests.Add(Tuple.Create(result.Item, snapshotTime));
                }
            }

            // The lock lets only one caller create the thread.
            lock (_lock)
            {
                if (_thread == null)
                {
                    _thread = new Thread(Run) { Name = "DeepSearchClient Snapshot Thread", IsBackground = true };
                    _thread.Start();
                }
            }
        }

        private static void Run()
        {
            // Blocks while the queue is empty and never completes, so the thread lives as long as
            // the process, handling one request at a time.
            foreach (var request in _requests.GetConsumingEnumerable())
            {
                var snapshots = SnapshotDict.GetOrAdd(request.Item1.FQID, fqid => new ConcurrentDictionary<DateTime, ImageSource>());
                snapshots[request.Item2] = GetSnapshot(request.Item1, request.Item2);
            }
        }

        private static ImageSource GetSnapshot(Item camera, DateTime time)
        {
            var bvs = new BitmapVideoSource(camera);
            try
            {
                bvs.Init(400, 300, BitmapFormat.RGB888);
                if (bvs.GetNearest(time) is BitmapData data)
                {
                    var image = data.ConvertToBitmapSource();
                    // Freezing lets the image be used on the UI thread although it was made on
                    // this one.
                    image.Freeze();
                    data.Dispose();
                    return image;
                }
            }
            catch (Exception e)
            {
                EnvironmentManager.Instance.Log(true, nameof(SnapshotSearcher), $"No snapshot of {camera.Name} at {time}: {e.Message}");
            }
            finally
            {
                // Closed whether or not a frame was found.
                bvs.Close();
            }
            return null;
        }
    }
}
