/*
 * Rule subclass whose only data beyond the base fields is a rule name.
 */
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    public class RuleEmpty : Rule
    {
        public string RuleName;
        public RuleEmpty(string tag, string utcTime) : base(tag, utcTime) {}
    }
}
