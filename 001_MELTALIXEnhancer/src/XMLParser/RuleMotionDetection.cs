/*
 * Rule subclass for motion detection that groups an id, an item size, human and vehicle detection
 * settings, a temporal filter, a polygon and a schedule flag.
 */
using System.Collections.Generic;
using System.Windows;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    public class RuleMotionDetection : Rule
    {
        public string RuleName;
        public int Id;
        public int ItemSize;
        public HumanDetection HumanDetection;
        public VehicleDetection VehicleDetection;
        public TemporalFilter TemporalFilter;
        /// <summary>
        /// A single flat polygon, unlike the nested point lists that the other rules use.
        /// </summary>
        public List<Point> PolygonStd;
        public bool IsScheduled;

        public RuleMotionDetection(string tag, string utcTime) : base(tag, utcTime) { }
    }
}
