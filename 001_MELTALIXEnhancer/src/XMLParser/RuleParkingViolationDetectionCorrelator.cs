/*
 * Builds a parking-violation rule from Tag, UtcTime and the full content dictionary, then adds its
 * stay time.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleParkingViolationDetectionCorrelator
    {
        public static RuleParkingViolationDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleParkingViolationDetection rule = new RuleParkingViolationDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            rule.RuleType = RuleType.ParkingViolationDetection;
            // StayTime is read as an integer from the "StayTime" entry through Utility.GetInteger.
            rule.StayTime = Utility.GetInteger("StayTime", contentDict);

            return rule;
        }
    }
}
