/*
 * Base class for parsed rules, adding a RuleType field; Create hands a content dictionary to
 * RuleCorrelator.Correlate and returns its result unchanged.
 */
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    public class Rule : VCAContent
    {
        public RuleType RuleType;

        public Rule(string tag, string dateTime) : base(tag, dateTime) { }

        public static Rule Create(System.Collections.Generic.Dictionary<string, object> contentDict)
        {
            return RuleCorrelator.Correlate(contentDict);
        }
    }
}
