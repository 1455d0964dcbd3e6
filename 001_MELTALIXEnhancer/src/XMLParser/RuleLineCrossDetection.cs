/*
 * Rule subclass for line crossing, holding a name, an event name, a crossing direction and lines
 * in two point sets.
 */
using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Enhancer.XMLParser
{
    public class RuleLineCrossDetection : Rule 
    {
        public string RuleName;
        public string EventName;
        public DirectionMode Direction;
        public List<List<Point>> Lines;
        /// <summary>
        /// Kept apart from Lines, and each inner list holds one line's points.
        /// </summary>
        public List<List<Point>> Line3Ds;

        public RuleLineCrossDetection(string tag, string utcTime) : base(tag, utcTime) { }
    }
}
