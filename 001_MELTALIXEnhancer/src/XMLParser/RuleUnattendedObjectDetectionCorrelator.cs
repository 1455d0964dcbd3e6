/*
 * Builds an unattended-object rule from Tag, UtcTime and the full content dictionary, then adds
 * its duration.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleUnattendedObjectDetectionCorrelator
    {
        public static RuleUnattendedObjectDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleUnattendedObjectDetection rule = new RuleUnattendedObjectDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            rule.RuleType = RuleType.UnattendedObjectDetection;
            // Duration is converted through Utility.GetInteger from the "Duration" entry.
            rule.Duration = Utility.GetInteger("Duration", contentDict);

            return rule;
        }
    }
}
