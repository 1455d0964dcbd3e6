/*
 * Builds a running-detection rule from Tag, UtcTime and the content dictionary, then adds three
 * integer settings.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleRunningDetectionCorrelator
    {
        public static RuleRunningDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleRunningDetection rule = new RuleRunningDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            rule.RuleType = RuleType.RunningDetection;
            // Speed level, people number and activity merge interval are each converted through
            // Utility.GetInteger from their own key.
            rule.SpeedLevel = Utility.GetInteger("SpeedLevel", contentDict);
            rule.PeopleNumber = Utility.GetInteger("PeopleNumber", contentDict);
            rule.ActivityMergeInterval = Utility.GetInteger("ActivityMergeInterval", contentDict);

            return rule;
        }
    }
}
