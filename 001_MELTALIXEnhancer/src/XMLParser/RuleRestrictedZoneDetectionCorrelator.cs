/*
 * Builds a restricted-zone rule from Tag, UtcTime and the full content dictionary, then adds two
 * zone field sets.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleRestrictedZoneDetectionCorrelator
    {
        public static RuleRestrictedZoneDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleRestrictedZoneDetection rule = new RuleRestrictedZoneDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            rule.RuleType = RuleType.RestrictedZoneDetection;

            // The defined zone and the restricted zone are read from separate keys, so each one
            // fills only its own property.
            rule.DefinedZone = Utility.GetFields("DefinedZone", contentDict);
            rule.RestrictedZone = Utility.GetFields("RestrictedZone", contentDict);

            return rule;
        }
    }
}
