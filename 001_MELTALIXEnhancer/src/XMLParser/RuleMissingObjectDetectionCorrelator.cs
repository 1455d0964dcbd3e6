/*
 * Builds a missing-object rule from Tag, UtcTime and the full content dictionary, then adds its
 * duration.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleMissingObjectDetectionCorrelator
    {
        public static RuleMissingObjectDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleMissingObjectDetection rule = new RuleMissingObjectDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            rule.RuleType = RuleType.MissingObjectDetection;
            // Duration is converted through Utility.GetInteger rather than cast straight from the
            // dictionary.
            rule.Duration = Utility.GetInteger("Duration", contentDict);

            return rule;
        }
    }
}
