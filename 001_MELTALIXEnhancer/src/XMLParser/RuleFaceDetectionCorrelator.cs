/*
 * Builds a face-detection rule, passing the full content dictionary to the constructor along with
 * Tag and UtcTime.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleFaceDetectionCorrelator
    {
        public static RuleFaceDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleFaceDetection rule = new RuleFaceDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            // Only the type is set here, and no other entry is read in this method.
            rule.RuleType = RuleType.FaceDetection;

            return rule;
        }
    }
}
