/*
 * Builds a RuleMotionDetection from a rule dictionary. Correlate sets the scalar fields through
 * Utility helpers and hands the three optional sub-sections to private builders. Each builder
 * returns null when its key is absent or its value is not a nested dictionary. Consumers therefore
 * have to check HumanDetection, VehicleDetection and TemporalFilter for null.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
	class RuleMotionDetectionCorrelator
	{

		/// <summary>
		/// A HumanDetection value that is present but not a dictionary, such as plain text, also
		/// yields null rather than an empty object.
		/// </summary>
		static HumanDetection CorrelateHumanDetection(Dictionary<string, dynamic> contentDict)
		{
			HumanDetection result = null;

			dynamic humanDetection;
			if (contentDict.TryGetValue("HumanDetection", out humanDetection))
			{
				var humanDic = humanDetection as Dictionary<string, dynamic>;
				if (humanDic != null)
				{
					result = new HumanDetection();

					result.Enable = Utility.GetBool("Enable", humanDic);
				}
			}

			return result;
		}

		static VehicleDetection CorrelateVehicleDetection(Dictionary<string, dynamic> contentDict)
		{
			VehicleDetection result = null;

			dynamic vehicleDetection;
			if (contentDict.TryGetValue("VehicleDetection", out vehicleDetection))
			{
				var vehicleDic = vehicleDetection as Dictionary<string, dynamic>;
				if (vehicleDic != null)
				{
					result = new VehicleDetection();

					result.Enable = Utility.GetBool("Enable", vehicleDic);
				}
			}

			return result;
		}

		static TemporalFilter CorrelateTemporalFilter(Dictionary<string, dynamic> contentDict)
		{
			TemporalFilter result = null;

			dynamic temporalFilter;
			if (contentDict.TryGetValue("TemporalFilter", out temporalFilter))
			{
				var temporalDic = temporalFilter as Dictionary<string, dynamic>;
				if (temporalDic != null)
				{
					result = new TemporalFilter();

					result.Enable = Utility.GetBool("Enable", temporalDic);
					result.MinActivityDuration = Utility.GetInteger("MinActivityDuration", temporalDic);
					result.ActivityMergeInterval = Utility.GetInteger("ActivityMergeInterval", temporalDic);
				}
			}

			return result;
		}

		static public RuleMotionDetection Correlate(Dictionary<string, dynamic> contentDict)
		{
			// Unlike the VCA rules, the constructor takes only Tag and UtcTime, so every other
			// field is assigned below.
			var result = new RuleMotionDetection((string)contentDict["Tag"], (string)contentDict["UtcTime"]);

			result.RuleType = RuleType.MotionDetection;
			result.RuleName = Utility.GetString("RuleName", contentDict);
			result.Id = Utility.GetInteger("Id", contentDict);
			result.ItemSize = Utility.GetInteger("ItemSize", contentDict);
			result.HumanDetection = CorrelateHumanDetection(contentDict);
			result.VehicleDetection = CorrelateVehicleDetection(contentDict);
			result.TemporalFilter = CorrelateTemporalFilter(contentDict);
			// PolygonStd is read with Utility.GetField, not the GetFields used for the VCA zones.
			result.PolygonStd = Utility.GetField("PolygonStd", contentDict);
			result.IsScheduled = Utility.GetBool("IsScheduled", contentDict);

			return result;
		}
	}
}
