/*
 * Holds the settings of each smart VCA rule kind as plain public fields. Every Rule* class passes
 * tag, utcTime and the raw dictionary to the RuleSmartVCA base and has an empty constructor body.
 * Its own fields therefore stay at their defaults until a matching correlator assigns them after
 * construction. The three small classes at the top are optional parts of a motion rule, built by
 * RuleMotionDetectionCorrelator.
 */
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
	public class HumanDetection
	{
		public bool Enable;
	}

	public class VehicleDetection
	{
		public bool Enable;
	}

	public class TemporalFilter
	{
		/// <summary>
		/// Filled from the Enable, MinActivityDuration and ActivityMergeInterval keys of a
		/// TemporalFilter sub-dictionary.
		/// </summary>
		public bool Enable;
		public int MinActivityDuration;
		public int ActivityMergeInterval;
	}

	public class RuleCrowdDetection : RuleSmartVCA
    {

        

		/// <summary>
		/// Set by RuleCrowdDetectionCorrelator from the keys of the same names; they are 0 until
		/// then.
		/// </summary>
		public int PeopleNumber;
		public int EnterDelay;
		public int LeaveDelay;

		public RuleCrowdDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

    public class RuleIntrusionDetection : RuleSmartVCA
	{
		/// <summary>
		/// Direction text that is not recognised maps to WalkingDirectionMode.Any.
		/// </summary>
		public WalkingDirectionMode WalkingDirection;
		public RuleIntrusionDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

    public class RuleLoiteringDetection : RuleSmartVCA
	{
		public int StayTime;
		public RuleLoiteringDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

    public class RuleMissingObjectDetection : RuleSmartVCA
	{
		public int Duration;
		public RuleMissingObjectDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

	public class RuleUnattendedObjectDetection : RuleSmartVCA
	{
		public int Duration;
		public RuleUnattendedObjectDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

    public class RuleFaceDetection : RuleSmartVCA
	{
		public RuleFaceDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
    }

    public class RuleRunningDetection : RuleSmartVCA
    {
		public int SpeedLevel;
		public int PeopleNumber;
		public int ActivityMergeInterval;
		public RuleRunningDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

    public class RuleSmartTrackingDetection : RuleSmartVCA
	{
		public SmartTrackingType TrackingType;
		public RuleSmartTrackingDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}

	}

	public class RuleParkingViolationDetection : RuleSmartVCA
	{
		public int StayTime;
		public RuleParkingViolationDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}

	public class RuleRestrictedZoneDetection : RuleSmartVCA
	{
		/// <summary>
		/// Each zone is held as a list of point lists.
		/// </summary>
		public List<List<System.Windows.Point>> DefinedZone;
		public List<List<System.Windows.Point>> RestrictedZone;

		public RuleRestrictedZoneDetection(string tag, string utcTime, Dictionary<string, dynamic> dict) : base(tag, utcTime, dict)
		{

		}
	}
}
