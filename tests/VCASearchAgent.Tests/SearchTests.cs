using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using MELTALIX.Enhancer.SmartSearch;
using VCASearchAgent.SearchAgent;
using VCASearchAgent.SearchUserControl.WinForms;
using VideoOS.Platform;
using VideoOS.Platform.Search;
using Xunit;
using SearchResultData = VideoOS.Platform.Search.SearchResultData;

namespace VCASearchAgent.Tests
{
    // The sample recording (stubs/sample/metadata) of "MELTALIX Camera 1", from 2025-12-18 10:00:00 UTC: object 1 crosses
    // x = 5000 left to right between 10:00:04 and 10:00:05; object 2 is in the zone 6000..9000 from 10:00:13 to 10:00:25.
    public class SearchTests
    {
        private static readonly DateTime Start = new DateTime(2025, 12, 18, 10, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Zone and Line are space-separated x,y pairs, parsed by Points. The zone is the
        /// 6000..9000 square that object 2 stays in, and the line is x = 5000 that object 1
        /// crosses.
        /// </summary>
        private const string Zone = "6000,6000 9000,6000 9000,9000 6000,9000";
        private const string Line = "5000,0 5000,10000";

        private readonly List<Item> _cameras;
        private readonly VCASearchAgentSearchAgentPlugin _agent = new VCASearchAgentSearchAgentPlugin();

        public SearchTests()
        {
            HostStandIn.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample", "host.json"), EnvironmentType.Client);
            _cameras = Configuration.Instance.GetItemsByKind(Kind.Camera).SelectMany(folder => folder.GetChildren()).ToList();
            _agent.Init();
        }

        /// <summary>
        /// Each x,y pair becomes one point; a pair without a comma or with a non-number throws.
        /// </summary>
        private static LibvcaPoint2I[] Points(string text) =>
            text.Split(' ').Select(pair => pair.Split(',')).Select(xy => new LibvcaPoint2I { x = int.Parse(xy[0]), y = int.Parse(xy[1]) }).ToArray();

        /// <summary>A search as the host runs it: on a worker thread while this one keeps the windows going.</summary>
        private List<SearchResultData> Search(VCASearchAgentFilterValue value = null, Action<VCASearchAgentFilterValue> edit = null)
        {
            var definition = _agent.CreateSearchDefinition(new SearchScope(_cameras));
            var filter = _agent.SearchFilterCategory.SearchFilters.Single();
            // Without a given value, a fresh default one comes from the single filter, and edit
            // can set its criteria before it is added.
            value = value ?? (VCASearchAgentFilterValue)filter.CreateValue();
            edit?.Invoke(value);
            definition.SearchCriteria.Add(filter, value);
            var results = new List<SearchResultData>();
            // Batches can arrive on the worker thread while this thread pumps messages, so the
            // list is locked while adding.
            definition.SearchResultsReady += (session, batch) => { lock (results) results.AddRange(batch); };
            // The search covers one minute from Start on every camera, and runs as a task so this
            // thread can keep processing window messages.
            var search = Task.Run(() => definition.RunSearch(new SearchInput { SessionId = Guid.NewGuid(), From = Start, To = Start.AddMinutes(1), Items = _cameras }, CancellationToken.None));
            var until = DateTime.UtcNow.AddSeconds(30);
            // Wait(10) ends the loop as soon as the task is done; otherwise messages are pumped
            // every 10 ms for up to 30 seconds.
            while (!search.Wait(10) && DateTime.UtcNow < until)
                Application.DoEvents();
            Assert.True(search.IsCompleted, "the search did not finish");
            return results;
        }

        private static void AssertHit(List<SearchResultData> results, string title, int begin, int trigger, int end)
        {
            // Exactly one hit is expected, with its times given as seconds after Start.
            var hit = Assert.Single(results);
            Assert.Equal(title, hit.Title);
            Assert.Equal("MELTALIX Camera 1", hit.Item.Name);
            Assert.Equal(Start.AddSeconds(begin), hit.BeginTime);
            Assert.Equal(Start.AddSeconds(trigger), hit.TriggerTime);
            Assert.Equal(Start.AddSeconds(end), hit.EndTime);
        }

        [Theory]
        [InlineData(SmartSearchRuleType.LineCrossingDetection, Line, "LineCrossing", 4, 5, 5)]
        [InlineData(SmartSearchRuleType.IntrusionDetection, Zone, "Intrusion", 13, 13, 25)]
        [InlineData(SmartSearchRuleType.LoiteringDetection, Zone, "Loitering", 13, 18, 25)]
        public void SearchOverRecordedMetadataGivesTheRuleHits(SmartSearchRuleType rule, string region, string title, int begin, int trigger, int end)
        {
            var points = Points(region);
            // Criteria are keyed by camera FQID. Only the first camera gets a rule, with the point
            // count stored next to the points.
            var results = Search(edit: value => value.Criteria[_cameras[0].FQID] =
                new Dictionary<string, object> { ["ruleType"] = rule, ["ptPoints"] = points, ["iPointsCount"] = points.Length });

            AssertHit(results, title, begin, trigger, end);
        }

        [Fact]
        public void EditorShownUnderXvfbKeepsEachCameraCriteriaForTheSearch()
        {
            var value = (VCASearchAgentFilterValue)_agent.SearchFilterCategory.SearchFilters.Single().CreateValue();
            using (var form = new Form())
            using (var editor = new VCASearchAgentSearchFilterEditControl { FilterValue = value })
            {
                form.Controls.Add(editor);
                form.Show();
                // Find searches all controls under the editor by name and takes the first match.
                T Find<T>(string name) where T : Control => (T)editor.Controls.Find(name, true)[0];
                var camera = Find<ComboBox>("camera");
                var ruleType = Find<ComboBox>("ruleType");
                var points = Find<TextBox>("ptPoints");

                // A search hands the editor its cameras; the first one is selected, then edited.
                Assert.Empty(Search(value));
                // With no criteria edited yet, the first search finds nothing.
                ruleType.SelectedItem = SmartSearchRuleType.LoiteringDetection;
                points.Text = Zone;
                // The stay time set here is stored as a ushort under uiStayTime, as checked after
                // the search.
                Find<NumericUpDown>("uiStayTime").Value = 10;

                // The second camera shows the defaults and takes its own criteria; the first one keeps its own.
                camera.SelectedIndex = 1;
                Assert.Equal(SmartSearchRuleType.IntrusionDetection, ruleType.SelectedItem);
                Assert.Equal("", points.Text);
                ruleType.SelectedItem = SmartSearchRuleType.LineCrossingDetection;
                points.Text = Line;
                camera.SelectedIndex = 0;
                Assert.Equal(SmartSearchRuleType.LoiteringDetection, ruleType.SelectedItem);
                Assert.Equal(Zone, points.Text);

                // Only the first camera's loitering rule yields a hit, since AssertHit requires a
                // single result.
                var results = Search(value);

                // With a 10-second stay the trigger is 13 + 10 = 23, against 18 in the theory
                // case, where the stay time keeps its default.
                AssertHit(results, "Loitering", 13, 23, 25);
                Assert.Equal((ushort)10, ((Dictionary<string, object>)value.Criteria[_cameras[0].FQID])["uiStayTime"]);
                Assert.Equal(SmartSearchRuleType.LineCrossingDetection, ((Dictionary<string, object>)value.Criteria[_cameras[1].FQID])["ruleType"]);

                // Frames of the selected camera from the search's range reach the editor.
                var frame = Find<PictureBox>("frame");
                var until = DateTime.UtcNow.AddSeconds(10);
                // Frames arrive asynchronously, so messages are pumped for up to 10 seconds until
                // the picture box has an image.
                while (frame.Image == null && DateTime.UtcNow < until)
                    Application.DoEvents();
                Assert.NotNull(frame.Image);
            }
        }

        [Fact]
        public void PlaybackSourceGivesTheFramesOfTheSearchRange()
        {
            // Duration is static and sets a 200 ms range for the playback that follows.
            VCASearchAgentSearchDefinition.Duration = Tuple.Create(Start, Start.AddMilliseconds(200));
            var times = new List<DateTime>();
            var source = new PlaybackSource();
            // The test thread only sleeps below, so frames are delivered on another thread; their
            // times are collected under the same lock the assertion takes.
            source.PlayChannel(_cameras[0], 16, 9, data => { lock (times) times.Add(data.DateTime); });

            // Playback stops by itself after the frame whose next one lies past the range.
            Thread.Sleep(1500);

            lock (times)
                Assert.Equal(Enumerable.Range(0, 6).Select(i => Start.AddMilliseconds(40 * i)), times);
        }
    }
}
