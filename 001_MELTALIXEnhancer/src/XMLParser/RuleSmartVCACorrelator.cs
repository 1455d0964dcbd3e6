/*
 * Builds a base RuleSmartVCA from a rule dictionary, reading the rule and event names as strings
 * and the Field and Field3D entries through Utility.GetFields; no rule type is set here.
 */
using System.Collections.Generic;
using Microsoft.CSharp.RuntimeBinder;

namespace MELTALIX.Enhancer.XMLParser
{
	class RuleSmartVCACorrelator
	{
		static public RuleSmartVCA Correlate(Dictionary<string, dynamic> contentDict)
		{
			var result = new RuleSmartVCA((string)contentDict["Tag"], (string)contentDict["UtcTime"]);

			result.RuleName = Utility.GetString("RuleName", contentDict);
			result.EventName = Utility.GetString("EventName", contentDict);
			result.Fields = Utility.GetFields("Field", contentDict);
			result.Field3Ds = Utility.GetFields("Field3D", contentDict);

			return result;
		}
	}
}
