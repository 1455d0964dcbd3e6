/*
 * Rule subclass with a name, an event name and two sets of point-list fields; the dictionary
 * constructor fills them by running the content through RuleSmartVCACorrelator.
 */
using System.Collections.Generic;
using System.Windows;
using MELTALIX.Enhancer.Common;
using Newtonsoft.Json;

namespace MELTALIX.Enhancer.XMLParser
{
    public class RuleSmartVCA : Rule
    {
        public string RuleName;
        public string EventName;
        public List<List<Point>> Fields;
        public List<List<Point>> Field3Ds;

        public RuleSmartVCA(string tag, string utcTime) : base(tag, utcTime) { }

        /// <summary>
        /// Builds a temporary rule from the correlator and copies its four data fields; tag and
        /// time come from the arguments, and RuleType is left unset.
        /// </summary>
        public RuleSmartVCA(string tag, string utcTime, Dictionary<string, object> ruleContent) : base(tag, utcTime)
        {
            RuleSmartVCA ruleSmartVca = RuleSmartVCACorrelator.Correlate(ruleContent);

            this.EventName = ruleSmartVca.EventName;
            this.Fields = ruleSmartVca.Fields;
            this.Field3Ds = ruleSmartVca.Field3Ds;
            this.RuleName = ruleSmartVca.RuleName;
        }
    }
}
