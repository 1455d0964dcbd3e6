/*
 * Turns one parsed event, held as a string-keyed dictionary, into a typed event object. Correlate
 * reads the EventType value and hands the whole dictionary to the builder for cell-motion or
 * behaviour-alarm events. Each builder maps raw strings and integers to enums through small switch
 * helpers, and each helper falls back to an Invalid member. The class holds no state, so calls are
 * independent and need no order. Tag and UtcTime must be present for either event type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using Common = MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class EventCorrelator
    {
        /// <summary>
        /// Returns null in two cases: the dictionary has no EventType key, or its value is not one
        /// of the two known event names. Callers must therefore check the result for null.
        /// </summary>
        public static Event Correlate(Dictionary<string, object> contentDict)
        {
            Event appEvent = null;

            // check if there is event type field
            if (!contentDict.TryGetValue(Fields.EVENT_TYPE, out object eventType))
            {
                return appEvent;
            }

            // The value is turned into text with ToString and compared exactly, so case matters:
            // "cellmotioninfo" falls to default and the method returns null.
            switch (eventType.ToString())
            {
                case Fields.CELL_MOTION_INFO:
                    appEvent = CorrelateCellMotionInfo(contentDict);
                    break;
                case Fields.BEHAVIOR_ALARM_INFO:
                    appEvent = CorrelateBehaviorAlarmInfo(contentDict);
                    break;
                default:
                    break;
            }

            return appEvent;
        }

        private static EventCellMotionInfo CorrelateCellMotionInfo(Dictionary<string, object> contentDict)
        {
            // The indexer throws KeyNotFoundException if Tag or UtcTime is missing. The dynamic
            // casts make the constructor overload be chosen at run time from the actual types of
            // the stored values.
            return new EventCellMotionInfo(
                    (dynamic)contentDict[Fields.TAG],
                    (dynamic)contentDict[Fields.UTC_TIME])
                {
                    DataType = EventDataType.CellMotionInfo,
                    Activity = Utility.GetInteger("Activity", contentDict),
                    Id = Utility.GetInteger("Id", contentDict),
                    IsScheduled = Utility.GetBool(Fields.IS_SCHEDULED, contentDict),
                    MaxActivity = Utility.GetInteger("MaxActivity", contentDict),
                    Name = Utility.GetString(Fields.NAME, contentDict),
                    Status = GetCellMotionStatus(contentDict),
                    Time = Utility.GetUTCDateTime("Time", contentDict),
                    TriggerType = GetTriggerType(contentDict),
                };
        }

        /// <summary>
        /// The Status integer 0 becomes Normal and 1 becomes Trigger. Any other integer, such as 2
        /// or -1, becomes Invalid.
        /// </summary>
        private static CellMotionStatus GetCellMotionStatus(Dictionary<string, object> dict)
        {
            switch (Utility.GetInteger(Fields.STATUS, dict))
            {
                case 0:
                    return CellMotionStatus.Normal;
                case 1:
                    return CellMotionStatus.Trigger;
                default:
                    return CellMotionStatus.Invalid;
            }
        }

        private static CellMotionTriggerType GetTriggerType(Dictionary<string, object> dict)
        {
            // Matching is exact and case-sensitive, so "human" or " Human" yields Invalid.
            switch (Utility.GetString("TriggerType", dict))
            {
                case "Human":
                    return CellMotionTriggerType.Human;
                case "Motion":
                    return CellMotionTriggerType.Motion;
                default:
                    return CellMotionTriggerType.Invalid;
            }
        }


        /// <summary>
        /// Builds one alarm object from a single entry of the Objects list; it reads only the Id
        /// and Polygon2D keys.
        /// </summary>
        private static BehaviorAlarmObject CorrelateBehaviorAlarmObject(Dictionary<string, object> objDict)
        {
            return new BehaviorAlarmObject()
            {
                Id = Utility.GetInteger("Id", objDict),
                Polygon2D = Utility.GetField("Polygon2D", objDict),
            };
        }

        /// <summary>
        /// Returns null, not an empty list, when Objects is absent or is not an IList. List entries
        /// that are not Dictionary&lt;string, object&gt; are skipped, so three entries with one
        /// plain string among them give two objects.
        /// </summary>
        private static List<BehaviorAlarmObject> GetBehaviorAlarmObjects(Dictionary<string, object> contentDict)
        {
            List<BehaviorAlarmObject> objs = null;

            if (contentDict.TryGetValue("Objects", out object objField))
            {
                if (objField is IList objList)
                {
                    objs = new List<BehaviorAlarmObject>();
                    foreach (object o in objList)
                    {
                        if (o is Dictionary<string, object> objDict)
                        {
                            objs.Add(CorrelateBehaviorAlarmObject(objDict));
                        } 
                    }
                }
            }

            return objs;
        }
        /// <summary>
        /// The text is taken from the EdgeEvent field; an unmatched or different-case value maps to
        /// Invalid.
        /// </summary>
        private static EdgeEventType GetEdgeEvent(string edgeEvent)
        {
            switch(edgeEvent)
            {
                case "Rising":
                    return EdgeEventType.Rising;
                case "Falling":
                    return EdgeEventType.Falling;
                case "Normal":
                    return EdgeEventType.Normal;
                default:
                    return EdgeEventType.Invalid;
            }
        }

        /// <summary>
        /// Compares against the detection-name constants in Fields, so the string must match one
        /// exactly. ExclusiveArea and EmptyRule are accepted as rule types alongside the detection
        /// rules, and anything else becomes Invalid.
        /// </summary>
        private static Common.RuleType GetRuleType(string type)
        {
            switch(type)
            {
                case Fields.MOTION_DETECTION:
                    return Common.RuleType.MotionDetection;
                case Fields.CROWD_DETECTION:
                    return Common.RuleType.CrowdDetection;
                case Fields.INTRUSION_DETECTION:
                    return Common.RuleType.IntrusionDetection;
                case Fields.LOITERING_DETECTION:
                    return Common.RuleType.LoiteringDetection;
                case Fields.MISSING_OBJECT_DETECTION:
                    return Common.RuleType.MissingObjectDetection;
                case Fields.UNATTENDED_OBJECT_DETECTION:
                    return Common.RuleType.UnattendedObjectDetection;
                case Fields.LINE_CROSSING_DETECTION:
                    return Common.RuleType.LineCrossingDetection;
                case Fields.FACE_DETECTION:
                    return Common.RuleType.FaceDetection;
                case Fields.RUNNING_DETECTION:
                    return Common.RuleType.RunningDetection;
                case Fields.SMART_TRACKING_DETECTION:
                    return Common.RuleType.SmartTrackingDetection;
                case Fields.PARKING_VIOLATION_DETECTION:
                   return Common.RuleType.ParkingViolationDetection;
                case Fields.RESTRICTED_ZONE_DETECTION:
                    return Common.RuleType.RestrictedZoneDetection;
                case Fields.EXCLUSIVE_AREA:
                    return Common.RuleType.ExclusiveArea;
                case Fields.EMPTY_RULE:
                    return Common.RuleType.Empty;
                default:
                   return Common.RuleType.Invalid;
            }
        }

        private static EventBehaviorAlarmInfo CorrelateBehaviorAlarmInfo(Dictionary<string, object> contentDict)
        {
            // Like the cell-motion builder, this needs Tag and UtcTime in the dictionary and picks
            // the constructor overload from their run-time types. Objects may be null when the
            // source has no usable Objects list.
            return new EventBehaviorAlarmInfo(
                (dynamic)contentDict[Fields.TAG],
                (dynamic)contentDict[Fields.UTC_TIME])
            {
                DataType = EventDataType.BehaviorAlarmInfo,
                Objects = GetBehaviorAlarmObjects(contentDict),
                RuleName = Utility.GetString(Fields.RULE_NAME, contentDict), 
                EdgeEvent = GetEdgeEvent(Utility.GetString("EdgeEvent", contentDict)),
                Time = Utility.GetUTCDateTime("Time", contentDict),
                OriginUtcTime = Utility.GetUTCDateTime("OriginUtcTime", contentDict),
                RuleType = GetRuleType(Utility.GetString(Fields.RULE_TYPE, contentDict))
            };
        }
    }
}
