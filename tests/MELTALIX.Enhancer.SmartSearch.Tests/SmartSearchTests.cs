/*
 * Tests the intrusion, line-crossing, loitering and motion smart-search rules against hand-built
 * metadata frames and checks the intervals they report. Frame, FrameWithCells and Obj build the
 * JSON each frame carries, time-stamped in milliseconds after T0. Criteria builds the dictionary
 * under the key names CriteriaCenter reads. Search reports each hit as begin, trigger and end
 * offsets from T0 in milliseconds, so expected tuples read directly as frame times. Zones and base
 * points share one scale in which 5000 is half the picture width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELTALIX.Enhancer.SmartSearch;
using Xunit;

namespace MELTALIX.Enhancer.SmartSearch.Tests
{
    // Criteria go through CriteriaCenter into VCASmartSearchWrapper and frames through the checker of the
    // rule type, ending with finished = true and no json, the way 008's VCASearchAgentMetadataControl runs them.
    public class SmartSearchTests
    {
        /// <summary>
        /// UTC, so the Z-suffixed frame timestamps and the Unix milliseconds subtracted in Search
        /// describe the same instant.
        /// </summary>
        static readonly DateTime T0 = new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc);

        static string Frame(int ms, params string[] objects) => FrameWithCells(ms, null, objects);

        /// <summary>
        /// The CellMotion block, with its fixed 4 x 4 layout, is added only when activeCells is
        /// given. A frame with no objects still carries an empty Objects array.
        /// </summary>
        static string FrameWithCells(int ms, string activeCells, params string[] objects) =>
            "{\"Tag\":\"MetaData\",\"Frame\":{\"UtcTime\":\"" + T0.AddMilliseconds(ms).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"," +
            (activeCells == null ? "" : "\"CellMotion\":{\"ActiveCells\":\"" + activeCells + "\",\"Layout\":{\"Width\":4,\"Height\":4}},") +
            "\"Objects\":[" + string.Join(",", objects) + "]}}";

        /// <summary>
        /// SpeedLevel is written only when a speed is passed, so only the speed test sends it.
        /// </summary>
        static string Obj(int id, int x, int y, string type = "Human", int? speed = null) =>
            "{\"Id\":" + id + ",\"Type\":\"" + type + "\",\"BasePoint\":{\"x\":" + x + ",\"y\":" + y + "}" +
            (speed.HasValue ? ",\"SpeedLevel\":" + speed : "") + "}";

        // 4 x 4 cells, run-length coded as one literal run of two bytes: one bit per cell, row by row.
        static string Cells(byte row01, byte row23) => Convert.ToBase64String(new byte[] { 1, row01, row23 });

        /// <summary>
        /// Pairs a flat x, y list; the point count is half its length.
        /// </summary>
        static LibvcaPoint2I[] Points(params int[] xy) =>
            Enumerable.Range(0, xy.Length / 2).Select(i => new LibvcaPoint2I { x = xy[2 * i], y = xy[2 * i + 1] }).ToArray();

        /// <summary>
        /// A square from 2000 to 6000 on both axes, used as the rule zone by most tests.
        /// </summary>
        static readonly int[] Zone = { 2000, 2000, 6000, 2000, 6000, 6000, 2000, 6000 };

        /// <summary>
        /// iPointsCount is derived from the array. Extra key/value pairs are added afterwards, so a
        /// repeated key keeps its last value.
        /// </summary>
        static Dictionary<string, object> Criteria(SmartSearchRuleType type, int[] points, params (string, object)[] values)
        {
            var criteria = new Dictionary<string, object> { { "ruleType", type }, { "ptPoints", Points(points) }, { "iPointsCount", points.Length / 2 } };
            foreach (var (key, value) in values)
                criteria[key] = value;
            return criteria;
        }

        static List<(int, int, int)> Search(Dictionary<string, object> criteria, params string[] frames)
        {
            var center = new CriteriaCenter(criteria);
            var wrapper = new VCASmartSearchWrapper();
            // SetCriteria needs a project frame as its first argument; the test requires it to
            // accept the criteria.
            Assert.True(center.SetCriteria("{\"Tag\":\"Project\"}", wrapper));
            // The points were only pinned during SetCriteria.
            Array.Clear((LibvcaPoint2I[])criteria["ptPoints"], 0, ((LibvcaPoint2I[])criteria["ptPoints"]).Length);

            // Result times are Unix milliseconds, so t0 is converted the same way before
            // subtracting. The offsets here fit easily in an int.
            long t0 = new DateTimeOffset(T0).ToUnixTimeMilliseconds();
            var hits = new List<(int, int, int)>();
            // A trailing null frame is checked with finished set, which lets the checker close an
            // interval still open at the end, such as an object still inside.
            foreach (var json in frames.Concat(new string[] { null }))
            {
                // A fresh result is used for each frame, and it is read only when the checker
                // reports a hit.
                var result = default(SearchResultData);
                bool finished = json == null, hit = false;
                // Only the four rule types below are dispatched; any other type leaves hit false.
                switch (center.GetRuleType())
                {
                    case SmartSearchRuleType.IntrusionDetection: hit = wrapper.IntrusionCheckerCheckRule(json, finished, ref result); break;
                    case SmartSearchRuleType.LineCrossingDetection: hit = wrapper.LineCrossingCheckerCheckRule(json, finished, ref result); break;
                    case SmartSearchRuleType.LoiteringDetection: hit = wrapper.LoiteringCheckerCheckRule(json, finished, ref result); break;
                    case SmartSearchRuleType.MotionDetection: hit = wrapper.SmartMotionCheckerCheckRule(json, finished, ref result); break;
                }
                if (hit)
                    hits.Add(((int)(result.BeginTime - t0), (int)(result.TriggerTime - t0), (int)(result.EndTime - t0)));
            }
            return hits;
        }

        [Fact]
        public void IntrusionIsAnObjectWalkingIntoTheZone()
        {
            var hits = Search(Criteria(SmartSearchRuleType.IntrusionDetection, Zone),
                Frame(0, Obj(1, 1000, 4000)), Frame(1000, Obj(1, 3000, 4000)), "{\"Tag\":\"Status\"}",
                Frame(2000, Obj(1, 5000, 4000)), Frame(3000, Obj(1, 7000, 4000)), Frame(4000));
            // The object is outside at x 1000, inside from 1000 to 2000 ms and outside again at x
            // 7000. The interval runs from the first to the last inside frame, and with no delay
            // it triggers on entry. The Status frame in between does not break it.
            Assert.Equal(new[] { (1000, 1000, 2000) }, hits);
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        public void IntrusionOutToInSkipsObjectsThatAppearInside(bool outToIn, int count)
        {
            // Still inside at the end: finished closes the interval.
            var hits = Search(Criteria(SmartSearchRuleType.IntrusionDetection, Zone, ("bIsOutToIn", outToIn)),
                Frame(0, Obj(1, 4000, 4000)), Frame(1000, Obj(1, 4500, 4000)));
            // The object is first seen inside. With outToIn it never counts; without it, one
            // interval from 0 to 1000 is closed by the finished call.
            Assert.Equal(Enumerable.Repeat((0, 0, 1000), count), hits);
        }

        [Fact]
        public void IntrusionWaitsTheEnterDelayAndBridgesTheLeaveDelay()
        {
            var hits = Search(Criteria(SmartSearchRuleType.IntrusionDetection, Zone, ("uiEnterDelay", (ushort)2), ("uiLeaveDelay", (ushort)2)),
                // object 1 is in for one second only; object 2 stays in 3 s, is out 1 s, comes back for 1 s
                Frame(0, Obj(1, 1000, 4000)), Frame(1000, Obj(1, 3000, 4000)), Frame(2000, Obj(1, 7000, 4000)),
                Frame(10000, Obj(2, 1000, 4000)), Frame(11000, Obj(2, 3000, 4000)), Frame(12000, Obj(2, 4000, 4000)),
                Frame(13000, Obj(2, 5000, 4000)), Frame(14000, Obj(2, 7000, 4000)), Frame(15000, Obj(2, 5000, 4000)),
                Frame(16000, Obj(2, 7000, 4000)), Frame(20000));

            // Object 1 is inside only at 1000, so the 2 s enter delay is never met. Object 2
            // enters at 11000 and triggers at 13000. It is out at 14000 but back at 15000, within
            // the 2 s leave delay, so the interval ends at its last inside frame, 15000.
            Assert.Equal(new[] { (11000, 13000, 15000) }, hits);
        }

        [Theory]
        [InlineData(ObjectDirect.eIn, new[] { 0 })]
        [InlineData(ObjectDirect.eOut, new[] { 2000 })]
        public void LineCrossingKeepsTheAskedDirection(ObjectDirect direction, int[] begins)
        {
            // Line drawn left to right: "In" is above it on screen. Object 3 passes beyond the line's end.
            var hits = Search(Criteria(SmartSearchRuleType.LineCrossingDetection, new[] { 1000, 5000, 9000, 5000 }, ("eDirection", direction)),
                Frame(0, Obj(1, 4000, 7000)), Frame(1000, Obj(1, 4000, 3000)),
                Frame(2000, Obj(2, 6000, 3000)), Frame(3000, Obj(2, 6500, 7000)),
                Frame(4000, Obj(3, 9500, 3000)), Frame(5000, Obj(3, 9500, 7000)));
            // The line is y = 5000 from x 1000 to 9000. Object 1 moves from y 7000 to 3000 (In);
            // object 2 moves from 3000 to 7000 (Out, beginning at 2000). Object 3 crosses at x
            // 9500 and matches neither. A hit begins at the frame before the crossing and triggers
            // and ends at the crossing frame.
            Assert.Equal(begins.Select(b => (b, b + 1000, b + 1000)), hits);
        }

        [Fact]
        public void LoiteringNeedsTheStayTime()
        {
            // object 1 stays 5 s, object 2 only 1 s, object 3 is still there when the search ends
            var hits = Search(Criteria(SmartSearchRuleType.LoiteringDetection, Zone, ("uiStayTime", (ushort)3)),
                Frame(0, Obj(1, 3000, 3000)), Frame(2000, Obj(1, 3500, 3000)), Frame(3000, Obj(1, 4000, 3000)),
                Frame(5000, Obj(1, 4000, 3500)), Frame(6000, Obj(1, 7000, 3000)),
                Frame(10000, Obj(2, 3000, 3000)), Frame(11000, Obj(2, 3000, 3000)), Frame(12000),
                Frame(20000, Obj(3, 3000, 3000)), Frame(22000, Obj(3, 3000, 3000)), Frame(24000, Obj(3, 3000, 3000)));
            // Object 1 is inside from 0 to 5000 and triggers at 3000, the first frame 3 s after
            // entry. Object 2 stays 1 s and never triggers. Object 3 reaches 4 s only at 24000, so
            // it triggers there and finished ends it at the same time.
            Assert.Equal(new[] { (0, 3000, 5000), (20000, 24000, 24000) }, hits);
        }

        [Fact]
        public void MotionIsCellActivityInTheZoneMergedAndAtLeastTheMinimumDuration()
        {
            // Zone: left half. 0x80 is the top left cell, 0x10 the top right one.
            string left = Cells(0x80, 0), right = Cells(0x10, 0);
            // The zone is x 0 to 5000. In each accepted run, the trigger is the first in-zone
            // frame at least 500 ms after the begin: 500 in the first run, 11400 in the last.
            // Frames at 8000 and 11000 have only right-side activity and do not count.
            var hits = Search(Criteria(SmartSearchRuleType.MotionDetection, new[] { 0, 0, 5000, 0, 5000, 10000, 0, 10000 }),
                FrameWithCells(0, left), FrameWithCells(500, left), FrameWithCells(1000, left),
                FrameWithCells(2000, right), FrameWithCells(3000, right),
                FrameWithCells(5000, left), FrameWithCells(5200, left), FrameWithCells(8000, right),
                FrameWithCells(10000, left), FrameWithCells(11000, right), FrameWithCells(11400, left));
            // 5000-5200 is shorter than 500 ms; 10000 and 11400 are 1400 ms apart, within the 1500 ms merge.
            Assert.Equal(new[] { (0, 500, 1000), (10000, 11400, 11400) }, hits);
        }

        [Fact]
        public void MotionWithHumanOrVehicleSwitchesCountsOnlyThoseObjects()
        {
            string all = Cells(0xFF, 0xFF);
            // Every cell is active, but with the vehicle switch on only frames holding a Vehicle
            // count. The human frames at 0 and 1000 give nothing, and the vehicle frames give 5000
            // to 6000, closed by finished.
            var hits = Search(Criteria(SmartSearchRuleType.MotionDetection, Zone, ("EnableVehicleDetection", true)),
                FrameWithCells(0, all, Obj(1, 3000, 3000)), FrameWithCells(1000, all, Obj(1, 3000, 3000)),
                FrameWithCells(5000, all, Obj(2, 3000, 3000, "Vehicle")), FrameWithCells(6000, all, Obj(2, 4000, 3000, "Vehicle")));
            Assert.Equal(new[] { (5000, 6000, 6000) }, hits);
        }

        [Fact]
        public void MotionWithSpeedNeedsEnoughFastObjects()
        {
            // The speed threshold is 3 and two runners are needed. At 0 and 1000 only object 1
            // (speed 5) is fast enough. At 5000 and 6000 both objects (3 and 4) qualify, so a
            // speed equal to the level counts.
            var hits = Search(Criteria(SmartSearchRuleType.MotionDetection, Zone, ("bEnableSpeed", true), ("iSpeedLevel", 3), ("iNumberOfPeopleRunning", 2)),
                Frame(0, Obj(1, 3000, 3000, speed: 5), Obj(2, 4000, 3000, speed: 1)),
                Frame(1000, Obj(1, 3000, 3000, speed: 5), Obj(2, 4000, 3000, speed: 1)),
                Frame(5000, Obj(1, 3000, 3000, speed: 3), Obj(2, 4000, 3000, speed: 4)),
                Frame(6000, Obj(1, 3000, 3000, speed: 3), Obj(2, 4000, 3000, speed: 4)));
            Assert.Equal(new[] { (5000, 6000, 6000) }, hits);
        }

        [Fact]
        public void SetCriteriaRefusesAZoneOfFewerThanThreePoints()
        {
            // Two points cannot make a zone, so SetCriteria returns false.
            var center = new CriteriaCenter(Criteria(SmartSearchRuleType.LoiteringDetection, new[] { 0, 0, 100, 100 }));
            Assert.False(center.SetCriteria("{\"Tag\":\"Project\"}", new VCASmartSearchWrapper()));
        }
    }
}
