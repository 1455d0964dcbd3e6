/*
 * Builds a RuleCrowdDetection from a rule dictionary. Tag and UtcTime go to the constructor, the
 * rule type is fixed to CrowdDetection, and the people count and both delays are read through
 * Utility.GetInteger.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;
using Microsoft.CSharp.RuntimeBinder;

namespace MELTALIX.Enhancer.XMLParser
{
	class RuleCrowdDetectionCorrelator
	{
		static public RuleCrowdDetection Correlate(Dictionary<string, dynamic> contentDict)
		{
			var result = new RuleCrowdDetection((string)contentDict["Tag"], (string)contentDict["UtcTime"], contentDict);

			result.RuleType = RuleType.CrowdDetection;
			result.PeopleNumber = Utility.GetInteger("PeopleNumber", contentDict);
			result.LeaveDelay = Utility.GetInteger("LeaveDelay", contentDict);
			result.EnterDelay = Utility.GetInteger("EnterDelay", contentDict);

			return result;
		}
	}
}
