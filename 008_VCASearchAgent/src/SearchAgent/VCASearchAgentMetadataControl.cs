/*
 * Runs a rule-based search over the metadata streams of several cameras and reports matching time
 * intervals. SetCriteria keeps one rule per camera. Start then opens a playback control on each
 * camera's first related metadata item, adds one to the shared countdown per control and routes
 * every result batch to OnResult. OnResult builds a per-camera rule wrapper from a project record,
 * buffers metadata that arrives earlier and replays it, turns matches into search results, and
 * signals the countdown when a finished record arrives. Stop closes the controls, on cancellation
 * or once more than 10000 intervals have been reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VCASearchAgent.SearchUserControl;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using MELTALIX.Enhancer.SmartSearch;
using System.Threading;
using System.Collections.Concurrent;
using VideoOS.Platform.Messaging;
using System.Windows.Forms;
using System.Threading.Tasks;
using SearchResultData = VideoOS.Platform.Search.SearchResultData;

namespace VCASearchAgent.SearchAgent
{
    public class VCASearchAgentMetadataControl
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public IEnumerable<Item> CameraItems { get; set; }
        public Action<Guid, List<SearchResultData>> FireEventCallback { get; set; }

        public Guid SessionId { get; set; }

        /// <summary>
        /// The caller supplies it already counting; Start adds one per camera and OnResult signals
        /// once per finished batch, so it reaches zero when every started camera has finished.
        /// </summary>
        public CountdownEvent WaitEvent { get; set; }

        public void Start()
        {
            // A camera with no criterion from SetCriteria, or with no related metadata item, is
            // skipped and adds nothing to WaitEvent, so SetCriteria has to run first.
            foreach (var camera in CameraItems)
            {
                if (_criteria.ContainsKey(camera.FQID))
                {
                    var metadata = FindRelatedMetadata(camera);
                    if (metadata != null)
                    {
                        // Counted before the search starts, so a fast finished batch cannot signal
                        // before its own count is added.
                        WaitEvent.AddCount();
                        var metadataCtrl = new VCASearchAgentMetadataPlaybackControl(metadata) {
                            CameraItem = camera,
                            StartTime = StartTime,
                            EndTime = EndTime,
                            SessionId = SessionId,
                            FireEventCallback = OnResult
                        };
                        #pragma warning disable CS4014
                        // Not awaited, so the loop moves on to the next camera once OpenMetadata
                        // first yields.
                        SearchInterval(metadataCtrl);
                        #pragma warning restore CS4014
                        // Locked because Stop may run on the cancellation callback's thread while
                        // Start is still adding.
                        _metadataCtrlsMtx.WaitOne();
                        _metadataCtrls.Add(metadataCtrl);
                        _metadataCtrlsMtx.ReleaseMutex();
                    }
                }
            }
        }

        public void SetCriteria(Dictionary<FQID, object> criteria)
        {
            // A key that is already present keeps its first criterion; a value that is not a
            // string-keyed dictionary with a "ruleType" entry is ignored, and that camera then
            // gets no title and is skipped by Start.
            foreach (KeyValuePair<FQID, object> criterion in criteria)
            {
                if (!_criteria.ContainsKey(criterion.Key))
                {
                    var criteriaObj = criterion.Value as Dictionary<string, object>;
                    if (criteriaObj != null && criteriaObj.ContainsKey("ruleType"))
                    {
                        _criteria.Add(criterion.Key, new CriteriaCenter(criteriaObj));
                        _titles.Add(criterion.Key, GenerateTitle(_criteria[criterion.Key]));
                    }
                }
            }
        }

        /// <summary>
        /// The title labels each result; a rule type not listed here yields an empty title.
        /// </summary>
        string GenerateTitle(CriteriaCenter criteria)
        {
            switch (criteria.GetRuleType())
            {
                case SmartSearchRuleType.IntrusionDetection:
                    return "Intrusion";
                case SmartSearchRuleType.LineCrossingDetection:
                    return "LineCrossing";
                case SmartSearchRuleType.LoiteringDetection:
                    return "Loitering";
                case SmartSearchRuleType.MotionDetection:
                    return "SmartMotion";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Returns false for empty project text, a camera with no criterion, a failed SetCriteria
        /// or any exception from it; libVCA is null only after the first early return and otherwise
        /// holds the new wrapper.
        /// </summary>
        bool InitLibvca(FQID fQID, string proj, out VCASmartSearchWrapper libVCA)
        {
            libVCA = null;
            if (string.IsNullOrEmpty(proj) || !_criteria.ContainsKey(fQID))
                return false;
            libVCA = new VCASmartSearchWrapper();
            try
            {
                if (!_criteria[fQID].SetCriteria(proj, libVCA))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Running total of intervals reported through FireEvent, across all cameras of this
        /// control.
        /// </summary>
        long _searchcount = 0;
        public long debugCount { get; set; }

        /// <summary>
        /// Picks the checker for the camera's rule type and passes it the record's text and
        /// Finished flag; the checker fills result by ref. Returns false with a null interval when
        /// the wrapper or record is null, when the checker finds no match, or when the rule type
        /// has no checker.
        /// </summary>
        bool CheckRule(FQID fQID, VCASmartSearchWrapper libvca, VCASearchAgentMetadataPlaybackControlResult metadata, out SearchResultData interval)
        {
            interval = null;
            if (libvca == null || metadata == null)
                return false;
            var ruleType = _criteria[fQID].GetRuleType();
            var result = default(MELTALIX.Enhancer.SmartSearch.SearchResultData);
            switch (ruleType)
            {
                case SmartSearchRuleType.IntrusionDetection:
                    {
                        if (libvca.IntrusionCheckerCheckRule(metadata.Metadata, metadata.Finished, ref result))
                        {
                            interval = ResultToInterval(metadata.CameraItem, result);
                            return true;
                        }
                            
                    }
                    break;
                case SmartSearchRuleType.LineCrossingDetection:
                    {
                        if (libvca.LineCrossingCheckerCheckRule(metadata.Metadata, metadata.Finished, ref result))
                        {
                            interval = ResultToInterval(metadata.CameraItem, result);
                            return true;
                        }
                    }
                    break;
                case SmartSearchRuleType.LoiteringDetection:
                    {
                        if (libvca.LoiteringCheckerCheckRule(metadata.Metadata, metadata.Finished, ref result))
                        {
                            interval = ResultToInterval(metadata.CameraItem, result);
                            return true;
                        }
                    }
                    break;
                case SmartSearchRuleType.MotionDetection:
                    {
                        if (libvca.SmartMotionCheckerCheckRule(metadata.Metadata, metadata.Finished, ref result))
                        {
                            interval = ResultToInterval(metadata.CameraItem, result);
                            return true;
                        }
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Converts Unix epoch milliseconds to a UTC DateTime; 1000 becomes one second after the
        /// epoch.
        /// </summary>
        DateTime MillisecondsToDateTime(Int64 millisec)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(millisec).UtcDateTime;
        }

        /// <summary>
        /// Each call gets a fresh Guid, so two matches with equal times still become separate
        /// results.
        /// </summary>
        private SearchResultData ResultToInterval(Item cameraItem, MELTALIX.Enhancer.SmartSearch.SearchResultData result)
        {
            return new SearchResultData(Guid.NewGuid())
            {
                Title = _titles[cameraItem.FQID],
                BeginTime = MillisecondsToDateTime(result.BeginTime),
                EndTime = MillisecondsToDateTime(result.EndTime),
                TriggerTime = MillisecondsToDateTime(result.TriggerTime),
                Item = cameraItem
            };
        }

        /// <summary>
        /// The callback fires even for an empty list. The add is interlocked because several
        /// playback controls report here; a total of 9990 plus a batch of 15 gives 10005, which
        /// exceeds 10000 and stops every control.
        /// </summary>
        void FireEvent(List<SearchResultData> intervals)
        {
            FireEventCallback.Invoke(SessionId, intervals);
            Interlocked.Add(ref _searchcount, intervals.Count);
            var count = Interlocked.Read(ref _searchcount);
            if (10000 < count)
            {
                Stop();
            }
        }

        /// <summary>
        /// Every record in the batch is matched against the wrapper of results[0]'s camera, so an
        /// empty list throws.
        /// </summary>
        public void OnResult(Guid sessionId, List<VCASearchAgentMetadataPlaybackControlResult> results)
        {
            VCASmartSearchWrapper libvca = null;
            if (_libVCAs.ContainsKey(results[0].CameraItem.FQID))
                libvca = _libVCAs[results[0].CameraItem.FQID];
            var intervals = new List<SearchResultData>();
            var finished = false;
            foreach (var result in results)
            {
                SearchResultData interval = null;
                // A finished record gets one last check with Finished set; the rest of the batch
                // is then skipped and the camera counts as done.
                if (result.Finished)
                {
                    if (CheckRule(result.CameraItem.FQID, libvca, result, out interval))
                    {
                        intervals.Add(interval);
                    }
                    finished = true;
                    break;
                }
                switch (result.Type)
                {
                    case JsonType.Project:
                        // A project record is used only while the camera has no wrapper; once one
                        // is built, metadata buffered earlier is replayed through the new rules.
                        if (libvca == null)
                        {
                            if (InitLibvca(result.CameraItem.FQID, result.Metadata, out libvca))
                            {
                                _libVCAs.TryAdd(result.CameraItem.FQID, libvca);
                                if (_metadatas.ContainsKey(result.CameraItem.FQID) && _metadatas[result.CameraItem.FQID].Count != 0)
                                {
                                    foreach (var data in _metadatas[result.CameraItem.FQID])
                                    {
                                        if (CheckRule(result.CameraItem.FQID, libvca, data, out interval))
                                        {
                                            intervals.Add(interval);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case JsonType.Metadata:
                        // Metadata that arrives before any wrapper exists is kept per camera for
                        // later replay; after that, each record is checked at once.
                        if (libvca == null)
                        {
                            if (!_metadatas.ContainsKey(result.CameraItem.FQID))
                                _metadatas.TryAdd(result.CameraItem.FQID, new List<VCASearchAgentMetadataPlaybackControlResult>());
                            _metadatas[result.CameraItem.FQID].Add(result);
                        }
                        else
                        {
                            if (CheckRule(result.CameraItem.FQID, libvca, result, out interval))
                            {
                                intervals.Add(interval);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Results are fired before signalling, so Search cannot return before this batch has
            // been reported.
            FireEvent(intervals);
            // The IsSet check keeps a count that is already zero from being signalled again, which
            // would throw.
            if (finished && !WaitEvent.IsSet)
                WaitEvent.Signal();
        }

        /// <summary>
        /// Can run more than once, from the cancellation callback and from FireEvent.
        /// </summary>
        public void Stop()
        {
            _metadataCtrlsMtx.WaitOne();
            foreach (var metadataCtrl in _metadataCtrls)
                metadataCtrl.CloseMetadata(true);
            _metadataCtrlsMtx.ReleaseMutex();
        }

        Mutex _metadataCtrlsMtx = new Mutex();
        List<VCASearchAgentMetadataPlaybackControl> _metadataCtrls = new List<VCASearchAgentMetadataPlaybackControl>();
        /// <summary>
        /// Per camera, the metadata records received before a rule wrapper existed.
        /// </summary>
        private ConcurrentDictionary<FQID, List<VCASearchAgentMetadataPlaybackControlResult>> _metadatas = new ConcurrentDictionary<FQID, List<VCASearchAgentMetadataPlaybackControlResult>>();

        /// <summary>
        /// Per camera, the rule wrapper built from a project record.
        /// </summary>
        private ConcurrentDictionary<FQID, VCASmartSearchWrapper> _libVCAs = new ConcurrentDictionary<FQID, VCASmartSearchWrapper>();
        Dictionary<FQID, string> _titles = new Dictionary<FQID, string>();
        /// <summary>
        /// Written only by SetCriteria; once Start has run, both plain dictionaries are only read.
        /// </summary>
        Dictionary<FQID, CriteriaCenter> _criteria = new Dictionary<FQID, CriteriaCenter>();

        /// <summary>
        /// A failed open closes the control instead of passing the exception up to Start.
        /// </summary>
        private async Task SearchInterval(VCASearchAgentMetadataPlaybackControl metadataCtrl)
        {
            try
            {
                await metadataCtrl.OpenMetadata();
            }
            catch (Exception)
            {
                metadataCtrl.CloseMetadata();
            }
        }

        /// <summary>
        /// Returns the first related item of kind Metadata, or null when the camera has none.
        /// </summary>
        Item FindRelatedMetadata(Item camera)
        {
            Item relatedMetadata = null;
            foreach (var related in camera.GetRelated())
            {
                if (related.FQID.Kind == Kind.Metadata)
                {
                    relatedMetadata = related;
                    break;
                }
            }
            return relatedMetadata;
        }
    }
}
