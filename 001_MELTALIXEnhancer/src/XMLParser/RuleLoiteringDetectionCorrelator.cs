/*
 * Builds a RuleLoiteringDetection from a rule dictionary: Tag and UtcTime go to the constructor,
 * the rule type is fixed, and StayTime is read as an integer.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;
using Microsoft.CSharp.RuntimeBinder;

namespace MELTALIX.Enhancer.XMLParser
{
	class RuleLoiteringDetectionCorrelator
	{
		static public RuleLoiteringDetection Correlate(Dictionary<string, dynamic> contentDict)
		{
			var result = new RuleLoiteringDetection((string)contentDict["Tag"], (string)contentDict["UtcTime"], contentDict);

			result.RuleType = RuleType.LoiteringDetection;
			result.StayTime = Utility.GetInteger("StayTime", contentDict);

			return result;
		}
	}
}
