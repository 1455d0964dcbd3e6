/*
 * Rule subclass whose only data is a set of point-list areas.
 */
using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Enhancer.XMLParser
{
    public class RuleExclusiveArea : Rule
    {
        /// <summary>
        /// Each inner list holds one area's points.
        /// </summary>
        public List<List<Point>> Fields; 

        public RuleExclusiveArea(string tag, string utcTime) : base(tag, utcTime) { }
    }
}
