/*
 * Builds an exclusive-area rule from Tag, UtcTime and the content's "Field" entries.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleExclusiveAreaCorrelator
    {
        public static RuleExclusiveArea Correlate(Dictionary<string, object> contentDict)
        {
            RuleExclusiveArea rule = new RuleExclusiveArea(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"]);

            rule.RuleType = RuleType.ExclusiveArea;

            // No RuleName is read for this rule type, so it stays at whatever the constructor
            // leaves.
            rule.Fields = Utility.GetFields("Field", contentDict);

            return rule;
        }
    }
}
