/*
 * Builds a RuleIntrusionDetection from a rule dictionary, fixing its rule type and turning the
 * WalkingDirection text into an enum value.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;
using Microsoft.CSharp.RuntimeBinder;

namespace MELTALIX.Enhancer.XMLParser
{
	class RuleIntrusionDetectionCorrelator
	{
		static private WalkingDirectionMode GetWalkingDirection(string direction)
		{
			// Matching is exact and case-sensitive, so "outtoin" or a null string falls through to
			// Any.
			switch (direction)
			{
				case "OutToIn":
					return WalkingDirectionMode.OutToIn;
				case "InToOut":
					return WalkingDirectionMode.InToOut;
				default:
					return WalkingDirectionMode.Any;
			}
		}

		static public RuleIntrusionDetection Correlate(Dictionary<string, dynamic> contentDict)
		{
			var result = new RuleIntrusionDetection((string)contentDict["Tag"], (string)contentDict["UtcTime"], contentDict);

			result.RuleType = RuleType.IntrusionDetection;
			result.WalkingDirection = GetWalkingDirection(Utility.GetString("WalkingDirection", contentDict));

			return result;
		}
	}
}
