/*
 * Holds the string keys and the exact values that the parsers look for in parsed dictionaries.
 * Lookups and switch comparisons use these strings exactly, so changing a constant changes which
 * input is recognised.
 */
namespace MELTALIX.Enhancer.XMLParser
{
    public class Fields
    {
        /// <summary>
        /// TAG and UTC_TIME are read with the dictionary indexer by the event builders, so input
        /// without them throws.
        /// </summary>
        public const string TAG = "Tag";
        public const string UTC_TIME = "UtcTime";
        public const string VER = "Ver";
        public const string PROJECT = "Project";
        public const string METADATA = "MetaData";
        public const string OBJECT_METADATA = "ObjMeta";
        public const string THUMB = "Thumb";
        public const string RULE = "Rule";
        public const string RULE_NAME = "RuleName";
        /// <summary>
        /// The value stored under RULE_TYPE is compared with the detection names below, with
        /// EXCLUSIVE_AREA and EMPTY_RULE, to choose a rule type.
        /// </summary>
        public const string RULE_TYPE = "RuleType";
        public const string EXCLUSIVE_AREA = "ExclusiveArea";
        public const string MOTION_DETECTION = "MotionDetection";
        public const string NAME = "Name";
        public const string ROI = "Roi";
        public const string SCHEDULED_ROI = "ScheduledRoi";
        public const string IS_SCHEDULED = "IsScheduled";
        public const string EMPTY_RULE = "EmptyRule";
        public const string CROWD_DETECTION = "CrowdDetection";
        public const string INTRUSION_DETECTION = "IntrusionDetection";
        public const string LOITERING_DETECTION = "LoiteringDetection";
        public const string MISSING_OBJECT_DETECTION = "MissingObjectDetection";
        public const string UNATTENDED_OBJECT_DETECTION = "UnattendedObjectDetection";
        public const string LINE_CROSSING_DETECTION = "LineCrossingDetection";
        public const string FACE_DETECTION = "FaceDetection";
        public const string RUNNING_DETECTION = "RunningDetection";
        public const string PARKING_VIOLATION_DETECTION = "ParkingViolationDetection";
        public const string RESTRICTED_ZONE_DETECTION = "RestrictedZoneDetection";
        public const string SMART_TRACKING_DETECTION = "SmartTrackingDetection";
        public const string EVENT = "Event";
        /// <summary>
        /// The value under this key chooses the event builder. Only CELL_MOTION_INFO and
        /// BEHAVIOR_ALARM_INFO are handled; other values produce no event.
        /// </summary>
        public const string EVENT_TYPE = "EventType";
        public const string DATA = "Data";
        public const string CELL_MOTION_INFO = "CellMotionInfo";
        public const string BEHAVIOR_ALARM_INFO = "BehaviorAlarmInfo";
        /// <summary>
        /// The value is read as an integer, where 0 means normal and 1 means trigger.
        /// </summary>
        public const string STATUS = "Status";
    }
}
