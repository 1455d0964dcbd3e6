/*
 * Runs one VCA search for each call to Search and blocks until it ends. Search publishes the time
 * window and camera list through statics, reads the criteria from the first VCA filter value, and
 * starts a metadata control whose results go out through FireResult. The statics are shared by
 * every definition, so each Search overwrites Duration, which PlaybackSrc reads to bound its
 * playback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using MELTALIX.Enhancer.SmartSearch;
using SearchResultData = VideoOS.Platform.Search.SearchResultData;

namespace VCASearchAgent.SearchAgent
{
    public class VCASearchAgentSearchDefinition : SearchDefinition
    {
        /// <summary>
        /// One playback source shared by all definitions; the finalizer of any definition closes
        /// it.
        /// </summary>
        public static PlaybackSource PlaybackSrc = new PlaybackSource();
        /// <summary>
        /// The initializer's Id = Guid.Empty replaces the id set in the VCASearchAgentSearchFilter
        /// constructor.
        /// </summary>
        internal static readonly VCASearchAgentSearchFilter VCASearchFilter = new VCASearchAgentSearchFilter()
        {
            Id = Guid.Empty,
            Name = "VCA"
        };
        public static Tuple<DateTime, DateTime> Duration;
        public static Action<IEnumerable<Item>> UpdateCameraItems;

        public VCASearchAgentSearchDefinition(SearchScope searchScope)
            : base(searchScope)
        {
        }

        ~VCASearchAgentSearchDefinition()
        {
            PlaybackSrc?.ClosePlayback();
        }

        protected override void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items,
            CancellationToken cancellationToken)
        {
            Duration = Tuple.Create(from, to);
            UpdateCameraItems?.Invoke(items);
            var criteria = new Dictionary<FQID, object>();
            // Only the first value of the VCA filter is used; when it is absent or of another
            // type, the search ends with no results and no countdown.
            var criteriaObj = SearchCriteria.GetFilterValues(VCASearchFilter).FirstOrDefault() as VCASearchAgentFilterValue;
            if (criteriaObj != null)
            {
                criteria = criteriaObj.Criteria;
            }
            else
            {
                return;
            }

            // Starts at 1 as a guard count. Each camera adds one more, and the Signal after StartMetadataSearch
            // drops the guard, so Wait returns only after every started camera has finished.
            var waitEvent = new CountdownEvent(1);
            var sw = new Stopwatch();
            sw.Start();
            StartMetadataSearch(sessionId, from, to, items, waitEvent, criteria, cancellationToken);
            waitEvent.Signal();
            waitEvent.Wait();
            waitEvent.Dispose();
            sw.Stop();
            Trace.WriteLine("Test elapsed: " + sw.ElapsedMilliseconds + " ms");
        }

        private void StartMetadataSearch(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CountdownEvent waitEvent, Dictionary<FQID, object> criteria, CancellationToken cancellationToken)
        {
            var metadataControl = new VCASearchAgentMetadataControl {
                StartTime = from,
                EndTime = to,
                CameraItems = items,
                FireEventCallback = FireResult,
                SessionId = sessionId,
                WaitEvent = waitEvent
            };
            metadataControl.debugCount = 0;
            metadataControl.SetCriteria(criteria);
            metadataControl.Start();
            // Cancellation stops every camera's playback control; a token that is already
            // cancelled runs Stop at once on Register.
            cancellationToken.Register(() =>
            {
                metadataControl.Stop();
            });
        }

        /// <summary>
        /// Forwards each batch to the platform under the caller's session id, empty batches
        /// included.
        /// </summary>
        public void FireResult(Guid sessionId, List<SearchResultData> results)
        {
            FireSearchResultsReadyEvent(sessionId, results);
        }
    }
}
