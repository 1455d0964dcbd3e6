/*
 * Reads a metadata item's recorded stream between StartTime and EndTime and passes the decoded
 * JSON records to FireEventCallback. OpenMetadata works in rounds: each round splits the next
 * stretch of time into one-minute windows and reads each window in parallel on its own playback
 * source via Proc. Proc decodes records with ProcMetaData and moves a shared, mutex-guarded
 * "latest time" forward. That value sets where the next round starts, and DateTime.MaxValue ends
 * the loop. Each round's results are sorted by time and fired in round order, and a final Finished
 * result is sent before StopMetadata cancels the work and closes the sources.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using System;
using VideoOS.Platform.Metadata;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Linq;

namespace VCASearchAgent.SearchAgent
{
    /// <summary>
    /// Tells the client whether a result carries per-frame metadata JSON or the project JSON, which
    /// is reported once per instance.
    /// </summary>
    public enum JsonType
    {
        Project,
        Metadata,
    }
    public class VCASearchAgentMetadataPlaybackControl
    {
        //The metadata item
        private Item _metadata;

        //The start time of metadata
        private DateTime _startTime;

        //The end time of metadata
        private DateTime _endTime;

        //The camera of metadata
        private Item _cameraItem;

        //Tasks
        private List<Task<List<VCASearchAgentMetadataPlaybackControlResult>>> _tasks = new List<Task<List<VCASearchAgentMetadataPlaybackControlResult>>>();

        /// <summary>
        /// Holds one source per worker, made in the constructor; window i of every round always
        /// reads from source i, so no two concurrent Proc calls share a source.
        /// </summary>
        private List<MetadataPlaybackSource> _metadataPlaybackSources = new List<MetadataPlaybackSource>();

        /// <summary>
        /// Sets both the number of sources and the number of parallel windows per round.
        /// </summary>
        private int _threadNum = Environment.ProcessorCount;

        /// <summary>
        /// Sets the width of each window; one round covers _threadNum times this many minutes.
        /// </summary>
        private int _intervalMinute = 1; // 1 min

        //Guard of latest playback time
        private Mutex _metadataPlaybackLatestTimeMtx = new Mutex();
        /// <summary>
        /// MinValue means no window has finished yet, so OpenMetadata starts at _startTime;
        /// MaxValue means the end of the data or of EndTime was reached. UpdateTime only ever
        /// raises it.
        /// </summary>
        private DateTime _metadataPlaybackLatestTime = DateTime.MinValue;


        //PlayCancellationTokenSource
        private CancellationTokenSource _onMetadataPlaybackDataCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Stays empty until the first project JSON is seen; ProcMetaData sets it atomically so
        /// only one project result is ever emitted.
        /// </summary>
        private string _project = string.Empty;

        public DateTime StartTime { get => _startTime; set => _startTime = value; }
        public DateTime EndTime { get => _endTime; set => _endTime = value; }
        public Item CameraItem { get => _cameraItem; set => _cameraItem = value; }
        /// <summary>
        /// Receives SessionId and a batch of results, once per non-empty round and once more with a
        /// single Finished result.
        /// </summary>
        public Action<Guid, List<VCASearchAgentMetadataPlaybackControlResult>> FireEventCallback { get; set; }

        public Guid SessionId { get; set; }

        /// <summary>
        /// If relatedMetadata is null or not found in the configuration, no sources are created.
        /// </summary>
        public VCASearchAgentMetadataPlaybackControl(Item relatedMetadata)
        {
            if (relatedMetadata != null)
            {
                Item item = Configuration.Instance.GetItem(relatedMetadata.FQID);
                if (item == null)
                {
                    return;
                }

                _metadata = item;

                for (int i = 0; i < _threadNum; i++)
                {
                    _metadataPlaybackSources.Add(new MetadataPlaybackSource(this._metadata));
                    _metadataPlaybackSources[i].Init();
                }
            }
        }



        /// <summary>
        /// Cancels the shared token, waits out any running window tasks and ignores their faults,
        /// then closes and drops every source; any other exception is swallowed.
        /// </summary>
        private void StopMetadata()
        {
            //Wait for loader task
            try
            {
                if (_onMetadataPlaybackDataCancellationTokenSource != null)
                {
                    _onMetadataPlaybackDataCancellationTokenSource.Cancel();

                    foreach (Task<List<VCASearchAgentMetadataPlaybackControlResult>> task in _tasks)
                    {
                        try { task.Wait(); } catch (AggregateException) { }
                    }
                    _tasks.Clear();

                    foreach (MetadataPlaybackSource metadataPlaybackSource in _metadataPlaybackSources)
                    {
                        metadataPlaybackSource.Close();
                    }
                    _metadataPlaybackSources.Clear();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Unless forceDrop is true, the client first gets a one-item batch marked Finished with
        /// the camera, and only then is the work stopped.
        /// </summary>
        public void CloseMetadata(bool forceDrop = false)
        {
            if (forceDrop == false)
            {
                //Notify Client
                List<VCASearchAgentMetadataPlaybackControlResult> finishedPds = new List<VCASearchAgentMetadataPlaybackControlResult>();
                VCASearchAgentMetadataPlaybackControlResult finishedPd = new VCASearchAgentMetadataPlaybackControlResult()
                {
                    Finished = true,
                    CameraItem = this.CameraItem,
                };
                finishedPds.Add(finishedPd);
                FireEventCallback(SessionId, finishedPds);
            }

            StopMetadata();
        }

        /// <summary>
        /// Interleaves the given tasks, so that the returned tasks complete in the order that the input tasks complete.
        /// </summary>
        private static IEnumerable<Task<T>> Interleaved<T>(IEnumerable<Task<T>> tasks)
        {
            // Copies the input because the continuations below and the caller must see one fixed
            // list, even though _tasks is cleared later.
            var inputTasks = tasks.ToList();
            var sources = new List<TaskCompletionSource<T>>(inputTasks.Count);
  
            for (int i = 0; i < inputTasks.Count; i++)
            {
                sources.Add(new TaskCompletionSource<T>());
            }

            int nextTaskIndex = -1;

            foreach (var inputTask in inputTasks)
            {
                inputTask.ContinueWith(completed =>
                {
                    // Slots are handed out in completion order, so the first task to finish fills
                    // slot 0, whatever its place in the input list.
                    var source = sources[Interlocked.Increment(ref nextTaskIndex)];
                    if (completed.IsFaulted)
                        source.TrySetException(completed.Exception.InnerExceptions);
                    else if (completed.IsCanceled)
                        source.TrySetCanceled();
                    else
                        source.TrySetResult(completed.Result);
                }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            }

            return sources.Select(source => source.Task);
        }

        /// <summary>
        /// Returns null for any missing content, missing MetaData element, empty text, bad XML or
        /// bad base64, or JSON whose tag is neither kind.
        /// </summary>
        private VCASearchAgentMetadataPlaybackControlResult ProcMetaData(MetadataPlaybackData data)
        {
            VCASearchAgentMetadataPlaybackControlResult result = null;

            if (data == null)
            {
                return result;
            }

            MetadataContent metadataContent = data.Content;
            if (metadataContent == null)
            {
                return result;
            }

            string content = metadataContent.GetMetadataString();
            if (string.IsNullOrEmpty(content))
            {
                return result;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(content);
                var rootNodes = doc.GetElementsByTagName("MetaData");
                if (rootNodes.Count == 0)
                {
                    return result;
                }
                string jsonData = rootNodes[0].InnerText;
                if (string.IsNullOrEmpty(jsonData))
                {
                    return result;
                }
                // The element's text is base64 of UTF-8 JSON; the kind is chosen by a plain
                // substring search for the Tag value, not by parsing the JSON.
                byte[] bytes = Convert.FromBase64String(jsonData);
                string jsonString = System.Text.Encoding.UTF8.GetString(bytes);

                if (jsonString.Contains("\"Tag\":\"MetaData\""))
                {
                    result = new VCASearchAgentMetadataPlaybackControlResult()
                    {
                        Finished = false,
                        Type = JsonType.Metadata,
                        Metadata = jsonString,
                        CameraItem = this.CameraItem,
                        Time = data.DateTime,
                    };
                }
                else if (jsonString.Contains("\"Tag\":\"Project\"") && Interlocked.CompareExchange(ref _project, jsonString, string.Empty) == string.Empty)
                {
                    result = new VCASearchAgentMetadataPlaybackControlResult()
                    {
                        Finished = false,
                        Type = JsonType.Project,
                        Metadata = jsonString,
                        CameraItem = this.CameraItem,
                        Time = data.DateTime,
                    };
                }
            }
            catch (Exception) { }
            return result;
        }


        /// <summary>
        /// Splits [begin, end] into one-minute windows from begin, clamped to end. For example,
        /// begin 10:08 and end 10:10 give 10:08–10:09, 10:09–10:10 and 10:10–10:10, and the loop
        /// stops at 10:11.
        /// </summary>
        private async Task<Dictionary<DateTime, VCASearchAgentMetadataPlaybackControlResult>> ProcIntervalAsync(DateTime begin, DateTime end)
        {
            Dictionary<DateTime, VCASearchAgentMetadataPlaybackControlResult> datas = new Dictionary<DateTime, VCASearchAgentMetadataPlaybackControlResult>();
            for (int i = 0; i < _threadNum; i++)
            {
                DateTime startTime = begin.AddMinutes(i * _intervalMinute);
                if (startTime > end)
                {
                    break;
                }
                DateTime endTime = startTime.AddMinutes(_intervalMinute);
                if (endTime > end)
                {
                    endTime = end;
                }
                // Copies i so each task's lambda captures its own source index rather than the
                // final loop value.
                int index = i;
                _tasks.Add(Task.Run(() =>
                {
                    return Proc(_metadataPlaybackSources[index], _onMetadataPlaybackDataCancellationTokenSource.Token, startTime, endTime);
                }));
            }

            // Results are merged as tasks finish; on a repeated timestamp the first merged wins.
            // This also drops a record at a window boundary that both neighbouring windows may
            // read.
            foreach (var task in Interleaved(_tasks))
            {
                foreach (VCASearchAgentMetadataPlaybackControlResult result in (await task))
                {
                    if (!datas.ContainsKey(result.Time))
                    {
                        datas.Add(result.Time, result);
                    }
                }
            }
            // Clears the finished round's tasks, which are also what StopMetadata waits on.
            _tasks.Clear();
            return datas;
        }


        public async Task OpenMetadata()
        {
            // Sorts a round's results by time before handing them over; empty rounds send nothing.
            Func<Dictionary<DateTime, VCASearchAgentMetadataPlaybackControlResult>, Task> fireEvents = async (Dictionary<DateTime, VCASearchAgentMetadataPlaybackControlResult> results) =>
            {
                if (results.Count == 0)
                {
                    return;
                }

                var orderedResults = new List<VCASearchAgentMetadataPlaybackControlResult>();
                foreach (var pair in results.OrderBy((k) => { return k.Key; }))
                {
                    orderedResults.Add(pair.Value);
                }
                FireEventCallback(SessionId, orderedResults);
            };

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            int totalCount = 0;
            List<Task> fireTasks = new List<Task>();
            while (!_onMetadataPlaybackDataCancellationTokenSource.IsCancellationRequested)
            {
                // Each round resumes at the furthest window end any Proc reported, for example
                // 10:04 after a first round of 10:00–10:04 with four threads.
                DateTime startTime = _metadataPlaybackLatestTime == DateTime.MinValue ? _startTime : _metadataPlaybackLatestTime;
                DateTime endTimeTmp = startTime.AddMinutes(_threadNum * _intervalMinute);
                DateTime endTime = endTimeTmp > _endTime ? _endTime : endTimeTmp;

                var results = await ProcIntervalAsync(startTime, endTime);

                totalCount += results.Count;

                // The first firing task starts on its own and each later one is chained to the
                // previous task, so rounds are handed to the client in round order while reading
                // goes on.
                if (fireTasks.Count == 0)
                {
                    fireTasks.Add(Task.Run(() =>
                    {
                        return fireEvents(results);
                    }));
                }
                else
                {
                    fireTasks.Add(fireTasks.Last().ContinueWith((antecedent) =>
                    {
                        return fireEvents(results);
                    }));
                }
                // Checked after the round's results are queued, so the last round is still
                // delivered before the loop ends.
                if (_metadataPlaybackLatestTime == DateTime.MaxValue)
                {
                    break;
                }
            }
            // Waits for the queued firing tasks before the Finished result is sent by
            // CloseMetadata.
            Task.WaitAll(fireTasks.ToArray());
            
            stopwatch.Stop();
            Trace.WriteLine("total: " + totalCount.ToString() + " elapsed ms: " + stopwatch.ElapsedMilliseconds.ToString());
            CloseMetadata();
            return;
        }

        //Proc
        private List<VCASearchAgentMetadataPlaybackControlResult> Proc(MetadataPlaybackSource source, CancellationToken cancellationToken, DateTime begin, DateTime end)
        {
            List<VCASearchAgentMetadataPlaybackControlResult> results = new List<VCASearchAgentMetadataPlaybackControlResult>();
            if (source == null)
            {
                Trace.WriteLine("WTF null == source");
                return results;
            }

            bool bFirst = true;
            while (!cancellationToken.IsCancellationRequested)
            {
                MetadataPlaybackData metaData = null;
                if (bFirst)
                {
                    // The first read seeks to begin; later reads continue from the source's
                    // current position.
                    metaData = source.GetNext(begin);

                    DateTime dateTime = (metaData == null) ? DateTime.MaxValue : metaData.DateTime;
                    // A missing first record, or one past EndTime, means nothing is left at all,
                    // so the whole run is marked finished.
                    if (_endTime < dateTime)
                    {
                        UpdateTime(DateTime.MaxValue);
                        break;
                    }
                    else if (end < dateTime)
                    {
                        UpdateTime(end);
                        break;
                    }

                    bFirst = false;
                }
                else
                {
                    metaData = source.GetNext();
                }

                if (metaData == null)
                {
                    UpdateTime(DateTime.MaxValue);
                    break;
                }

                VCASearchAgentMetadataPlaybackControlResult result = ProcMetaData(metaData);
                if (result != null)
                {
                    results.Add(result);
                }
                // Stops on the next record's time rather than reading past end, so a record
                // stamped exactly at end is still included.
                DateTime? nextTime = metaData.NextDateTime;
                if (!nextTime.HasValue)
                {
                    UpdateTime(DateTime.MaxValue);
                    break;
                }
                else if (_endTime < nextTime)
                {
                    UpdateTime(DateTime.MaxValue);
                    break;
                }
                else if (end < nextTime)
                {
                    UpdateTime(end);
                    break;
                }
            }
            return results;
        }

        /// <summary>
        /// Keeps the largest time any window reports; once MaxValue is set it stays, and
        /// OpenMetadata stops after the current round.
        /// </summary>
        private void UpdateTime(DateTime dateTime)
        {
            _metadataPlaybackLatestTimeMtx.WaitOne();
            if (_metadataPlaybackLatestTime < dateTime)
            {
                _metadataPlaybackLatestTime = dateTime;
            }
            _metadataPlaybackLatestTimeMtx.ReleaseMutex();
        }
    }
}
