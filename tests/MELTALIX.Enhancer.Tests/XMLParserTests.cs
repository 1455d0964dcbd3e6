/*
 * Tests XMLParser.Parse and the Hagrid class on hand-built metadata stream XML. Frame encodes a
 * JSON payload as UTF-8 base64 inside a MetaData element, FrameOf wraps any inner XML in a frame
 * with a fixed UtcTime, and J lets JSON be written with single quotes. Each test checks that a
 * JSON tag (Rule, Event, ObjMeta, Project, Status) or a set of Thumb elements becomes the matching
 * typed objects in Hagrid.Events, and that unreadable input yields none. The other test class
 * reuses these helpers through a static import.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using MELTALIX.Enhancer.Common;
using MELTALIX.Enhancer.XMLParser;
using Xunit;

namespace MELTALIX.Enhancer.Tests
{
    public class XMLParserTests
    {
        internal static string Frame(string json) =>
            FrameOf("<MetaData>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) + "</MetaData>");

        /// <summary>
        /// Every frame carries the same time, equal to FrameTime below.
        /// </summary>
        internal static string FrameOf(string inner) =>
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:VideoAnalytics>" +
            "<tt:Frame UtcTime=\"2026-12-18T10:00:00.000Z\">" + inner +
            "</tt:Frame></tt:VideoAnalytics></tt:MetadataStream>";

        /// <summary>
        /// Swaps every single quote, so payloads written with it cannot contain an apostrophe in a
        /// value.
        /// </summary>
        internal static string J(string singleQuoted) => singleQuoted.Replace('\'', '"');

        /// <summary>
        /// Events with no time of their own are expected to carry this frame time.
        /// </summary>
        static readonly DateTime FrameTime = new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void ParseFindsTheJsonTagAndTime()
        {
            // The time comes back as the attribute string, unchanged.
            var content = XMLParser.XMLParser.Parse(Frame("{\"Tag\":\"Status\"}"));
            Assert.Equal(XMLType.MetaData, content.XMLType);
            Assert.Equal(MetaDataJsonTag.Status, content.JsonRawDataTag);
            Assert.Equal("2026-12-18T10:00:00.000Z", content.XmlUTCTime);
        }

        [Fact]
        public void RuleSetBecomesTypedRulesOfEachKind()
        {
            var hagrid = new Hagrid(Frame(J(
                "{'Tag':'Rule','Ver':'1.0'," +
                "'IntrusionDetection':{'1':{'RuleName':'Door','EventName':'Enter','WalkingDirection':'OutToIn'," +
                    "'Field':[[{'x':1000,'y':1000},{'x':5000,'y':1000},{'x':5000,'y':5000}]]},'2':{'EventName':'NoName'}}," +
                "'LineCrossingDetection':{'1':{'RuleName':'Gate','Direction':'In','Line':[[{'x':0,'y':5000},{'x':10000,'y':5000}]]}}," +
                "'LoiteringDetection':{'1':{'RuleName':'Lobby','StayTime':30,'Field':[[{'x':0,'y':0},{'x':10,'y':0},{'x':10,'y':10}]]}}," +
                "'ExclusiveArea':{'Field':[[{'x':0,'y':0},{'x':100,'y':0},{'x':100,'y':100}]]}," +
                "'MotionDetection':{'Roi':[{'Name':'Zone1','Id':1,'PolygonStd':[{'x':1,'y':2},{'x':3,'y':4},{'x':5,'y':6}]," +
                    "'HumanDetection':{'Enable':true},'TemporalFilter':{'Enable':true,'MinActivityDuration':2,'ActivityMergeInterval':5}},{'Id':9}]," +
                    "'ScheduledRoi':[{'Name':'Night','Id':2}]}}")));

            // There are six events: one each of intrusion, line crossing, loitering and exclusive
            // area, plus two motion entries. The intrusion rule '2' and the Roi with only Id 9 are
            // dropped.
            Assert.True(hagrid.IsValid());
            Assert.Equal(6, hagrid.Events.Count);
            Assert.All(hagrid.Events, e => { Assert.Equal(ContentType.Rule, e.Type); Assert.Equal(FrameTime, e.UtcTime); });

            var intrusion = Assert.Single(hagrid.Events.OfType<RuleIntrusionDetection>());
            Assert.Equal(RuleType.IntrusionDetection, intrusion.RuleType);
            Assert.Equal("Door", intrusion.RuleName);
            Assert.Equal(WalkingDirectionMode.OutToIn, intrusion.WalkingDirection);
            // Fields is a list of polygons; the single Field polygon gives a single entry.
            Assert.Equal(new[] { new Point(1000, 1000), new Point(5000, 1000), new Point(5000, 5000) }, intrusion.Fields.Single());

            var line = Assert.Single(hagrid.Events.OfType<RuleLineCrossDetection>());
            Assert.Equal(("Gate", DirectionMode.In), (line.RuleName, line.Direction));
            Assert.Equal(new[] { new Point(0, 5000), new Point(10000, 5000) }, line.Lines.Single());

            Assert.Equal(30, Assert.Single(hagrid.Events.OfType<RuleLoiteringDetection>()).StayTime);
            Assert.Equal(new Point(100, 100), Assert.Single(hagrid.Events.OfType<RuleExclusiveArea>()).Fields[0][2]);

            var motion = hagrid.Events.OfType<RuleMotionDetection>().ToList();
            // The scheduled ROI follows the plain one and is the one flagged IsScheduled.
            Assert.Equal(new[] { "Zone1", "Night" }, motion.Select(m => m.RuleName));
            Assert.Equal(new[] { false, true }, motion.Select(m => m.IsScheduled));
            Assert.Equal(new[] { new Point(1, 2), new Point(3, 4), new Point(5, 6) }, motion[0].PolygonStd);
            Assert.True(motion[0].HumanDetection.Enable);
            Assert.Equal((2, 5), (motion[0].TemporalFilter.MinActivityDuration, motion[0].TemporalFilter.ActivityMergeInterval));
        }

        [Fact]
        public void EventFrameBecomesCellMotionAndBehaviourAlarmEvents()
        {
            var hagrid = new Hagrid(Frame(J(
                "{'Tag':'Event','Data':[" +
                "{'RuleType':'MotionDetection','CellMotionInfo':[{'Name':'Zone1','Id':1,'Status':1,'Activity':40,'MaxActivity':100," +
                    "'TriggerType':'Human','Time':'2026-12-18T10:00:01Z'},{'Id':3}]}," +
                "{'BehaviorAlarmInfo':[{'RuleType':'IntrusionDetection','RuleName':'Door','EdgeEvent':'Rising'," +
                    "'Objects':[{'Id':7,'Polygon2D':[{'x':1,'y':2},{'x':3,'y':4}]}]},{'RuleName':'NoType'}]}]}")));

            // The cell entry with only an Id and the alarm without a RuleType are dropped, leaving
            // two events in payload order.
            Assert.Equal(2, hagrid.Events.Count);
            var cell = Assert.IsType<EventCellMotionInfo>(hagrid.Events[0]);
            Assert.Equal(ContentType.Event, cell.Type);
            Assert.Equal(EventDataType.CellMotionInfo, cell.DataType);
            Assert.Equal(("Zone1", 1, 40, 100), (cell.Name, cell.Id, cell.Activity, cell.MaxActivity));
            // A Status of 1 maps to Trigger.
            Assert.Equal(CellMotionStatus.Trigger, cell.Status);
            Assert.Equal(CellMotionTriggerType.Human, cell.TriggerType);
            // The cell's own Time field is used, one second after the frame time.
            Assert.Equal(FrameTime.AddSeconds(1), cell.Time);

            var alarm = Assert.IsType<EventBehaviorAlarmInfo>(hagrid.Events[1]);
            Assert.Equal(EventDataType.BehaviorAlarmInfo, alarm.DataType);
            Assert.Equal(("Door", RuleType.IntrusionDetection, EdgeEventType.Rising), (alarm.RuleName, alarm.RuleType, alarm.EdgeEvent));
            var obj = Assert.Single(alarm.Objects);
            Assert.Equal(7, obj.Id);
            Assert.Equal(new[] { new Point(1, 2), new Point(3, 4) }, obj.Polygon2D);
        }

        [Fact]
        public void ObjMetaRecordBecomesObjectsWithTraceAttributesAndThumbnail()
        {
            var hagrid = new Hagrid(Frame(J(
                "{'Tag':'ObjMeta','ObjectMetaInfo':[" +
                "{'ID':'1766052000123','Type':'Human','Attribute':{'Gender':'Male'},'Thumbnail':[{'image':'abc'}]," +
                    "'Trajectory':{'2d_point':{'base':[100,200],'diff':[[10,-5],[3,4]]},'time':{'base':1766052000000,'diff':[500,500]}}}," +
                "{'ID':'1766052002500','Type':'Vehicle'}]}")));

            // All objects of one ObjMeta frame end up in a single ObjMeta event.
            var objMeta = Assert.IsType<ObjMeta>(Assert.Single(hagrid.Events));
            Assert.Equal(ContentType.ObjMeta, objMeta.Type);
            var objects = objMeta.ObjectMetaInfo.Objects;
            Assert.Equal(2, objects.Count);
            Assert.Equal((1766052000123L, "Human"), (objects[0].ID, objects[0].Type));
            // Diffs accumulate from the base. (100,200) + (10,-5) = (110,195), then + (3,4) =
            // (113,199), with times base, base + 500 and base + 1000 as the Z value.
            Assert.Equal("LINESTRING Z(100 200 1766052000000, 110 195 1766052000500, 113 199 1766052001000)", objects[0].Trace);
            Assert.Equal((1766052000000L, 1766052001000L), (objects[0].FirstTime, objects[0].LastTime));
            // Attribute and Thumbnail stay raw JSON strings rather than typed values.
            Assert.Equal("{\"Gender\":\"Male\"}", objects[0].Attribute);
            Assert.Equal("{\"Thumbnail\":[{\"image\":\"abc\"}]}", objects[0].Thumbnail);
            // Without a trajectory the times come from the ID, rounded down to the second.
            Assert.Null(objects[1].Trace);
            // 1766052002500 rounds down to 1766052002000, and the last time is one second later.
            Assert.Equal((1766052002000L, 1766052003000L), (objects[1].FirstTime, objects[1].LastTime));
        }

        [Fact]
        public void ThumbElementsBecomeObjMetaThumbnailsPerObject()
        {
            var xml = FrameOf("<Thumb oid=\"42\" index=\"1\">REVG</Thumb><Thumb oid=\"42\" index=\"0\">QUJD</Thumb><Thumb oid=\"43\">R0hJ</Thumb>");
            Assert.Equal(XMLType.Thumb, XMLParser.XMLParser.Parse(xml).XMLType);

            var objMeta = Assert.IsType<ObjMeta>(Assert.Single(new Hagrid(xml).Events));
            var thumbs = objMeta.ObjectMetaInfo.Thumbnails;
            Assert.Equal(new[] { 42L, 43L }, thumbs.Select(t => t.ID));
            // Thumbnails are grouped by oid in first-seen order and kept in document order, not
            // sorted by index. A missing index becomes 0.
            Assert.Equal("[{\"image\":\"REVG\",\"index\":1},{\"image\":\"QUJD\",\"index\":0}]", thumbs[0].Thumbnail);
            Assert.Equal("[{\"image\":\"R0hJ\",\"index\":0}]", thumbs[1].Thumbnail);
        }

        [Fact]
        public void ProjectAndStatusFramesBecomeProjectAndStatus()
        {
            var project = Assert.IsType<Project>(Assert.Single(new Hagrid(Frame(J(
                "{'Tag':'Project','CamHeight':300,'IsFishEye':1,'ModuleName':'CamA','ORGWidth':1920,'ORGHeight':1080," +
                "'TiltAngle':30.5,'RollAngle':2.25,'ZoomPos':4.5,'M1':[[1,0,960],[0,1,540],[0,0,1]],'D1':[[0.5],[0.25]]}"))).Events));
            Assert.Equal((300, true, "CamA", 1920, 1080), (project.CamHeight, project.IsFishEye, project.ModuleName, project.ORGWidth, project.ORGHeight));
            Assert.Equal((30.5, 2.25, 4.5), (project.TiltAngle, project.RollAngle, project.ZoomPos));
            // M1 is indexed [row, column], so row 1, column 2 is 540.
            Assert.Equal(540.0, project.M1[1, 2]);
            Assert.Equal(new[] { 0.5, 0.25 }, project.D1);
            // JSON keeps the raw payload alongside the typed fields.
            Assert.Contains("\"ModuleName\":\"CamA\"", project.JSON);

            var status = Assert.IsType<Status>(Assert.Single(new Hagrid(Frame("{\"Tag\":\"Status\",\"PTZInfo\":{\"Status\":\"Tracking\"}}")).Events));
            Assert.Equal(StatusPTZInfoStatus.Tracking, status.PTZInfo.Status);
        }

        [Fact]
        public void EmptyRuleSetBecomesOneEmptyRule()
        {
            // A rule set with no rule kinds still yields exactly one rule, a RuleEmpty.
            var rule = Assert.IsType<RuleEmpty>(Assert.Single(new Hagrid(Frame("{\"Tag\":\"Rule\",\"Ver\":\"1.0\"}")).Events));
            Assert.Equal((RuleType.Empty, "EmptyRule"), (rule.RuleType, rule.RuleName));
        }

        [Fact]
        public void UnreadableFramesGiveNoContent()
        {
            // Unknown JSON tag and bad base64: the frame is kept as Unknown, nothing is correlated.
            foreach (var xml in new[] { Frame("{\"Tag\":\"Weather\"}"), FrameOf("<MetaData>not*base64</MetaData>") })
            {
                // Both cases still give a content object, with type and tag Unknown, but Hagrid
                // marks it invalid.
                var content = XMLParser.XMLParser.Parse(xml);
                Assert.Equal((XMLType.Unknown, MetaDataJsonTag.Unknown), (content.XMLType, content.JsonRawDataTag));
                Assert.False(new Hagrid(xml).IsValid());
            }
            // Not XML, or no frame time: no content at all.
            Assert.Null(XMLParser.XMLParser.Parse("<tt:Frame"));
            Assert.Null(XMLParser.XMLParser.Parse("<Frame><MetaData>e30=</MetaData></Frame>"));
            // Hagrid on text that is not XML reports invalid rather than throwing.
            Assert.False(new Hagrid("<tt:Frame").IsValid());
            // An event frame whose Data holds nothing gives no event.
            Assert.False(new Hagrid(Frame("{\"Tag\":\"Event\",\"Data\":[]}")).IsValid());
        }
    }
}
