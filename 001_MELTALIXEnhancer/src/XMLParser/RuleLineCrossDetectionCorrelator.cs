/*
 * Builds a line-crossing rule from parsed content, filling its name, event name, crossing
 * direction, and separate 2D and 3D line sets.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleLineCrossDetectionCorrelator
    {
        /// <summary>
        /// Only the exact strings "In" and "Out" map to their own modes. Any other value falls back
        /// to DirectionMode.Any, including "in" with a different case.
        /// </summary>
        private static DirectionMode GetDirection(Dictionary<string, object> contentDict)
        {
            switch (Utility.GetString("Direction", contentDict))
            {
                case @"In":
                    return DirectionMode.In;
                case @"Out":
                    return DirectionMode.Out;
                default:
                    return DirectionMode.Any;
            }
        }

        public static RuleLineCrossDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleLineCrossDetection rule = new RuleLineCrossDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"]);

            rule.RuleType = RuleType.LineCrossingDetection;

            rule.RuleName = Utility.GetString("RuleName", contentDict);
            rule.EventName = Utility.GetString("EventName", contentDict);
            rule.Direction = GetDirection(contentDict);
            rule.Lines = Utility.GetFields("Line", contentDict);
            // 3D lines come from their own "Line3D" key, kept apart from the plain "Line" entries.
            rule.Line3Ds = Utility.GetFields("Line3D", contentDict);

            return rule;
        }
    }
}
