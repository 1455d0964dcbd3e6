/*
 * Turns one dictionary of parsed rule content into a typed Rule object by reading its "RuleType"
 * entry and handing the same dictionary to the matching per-type correlator. Only empty rules are
 * built here. Every other recognised type goes to its own class, and each of those classes reads
 * "Tag" and "UtcTime" first. A missing "RuleType" entry returns null. So does an unrecognised one.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleCorrelator
    {
        /// <summary>
        /// Uses the dictionary indexer, so a missing "Tag" or "UtcTime" key throws
        /// KeyNotFoundException. The dynamic casts defer constructor overload resolution to run
        /// time, so the stored object types pick the overload.
        /// </summary>
        private static RuleEmpty CorrelateRuleEmpty(Dictionary<string, object> ruleContent)
        {
            RuleEmpty rule = new RuleEmpty(
                (dynamic)ruleContent["Tag"],
                (dynamic)ruleContent["UtcTime"]);

            rule.RuleType = RuleType.Empty;
            rule.RuleName = Utility.GetString("RuleName", ruleContent);

            return rule;
        }

        /// <summary>
        /// The string match is exact and case-sensitive. For example, "MotionDetection" goes to
        /// RuleMotionDetectionCorrelator, while "motiondetection" falls to default and returns
        /// null.
        /// </summary>
        public static Rule Correlate(Dictionary<string, object> ruleContent)
        {
            object ruleType;
            if (!ruleContent.TryGetValue("RuleType", out ruleType))
            {
                return null;
            }

            // ToString lets a stored value of any type take part in the string comparison.
            switch (ruleType.ToString())
            {
                case @"EmptyRule":
                    return CorrelateRuleEmpty(ruleContent);

                case @"MotionDetection":
                    return RuleMotionDetectionCorrelator.Correlate(ruleContent);

                case @"CrowdDetection":
                    return RuleCrowdDetectionCorrelator.Correlate(ruleContent);

                case @"IntrusionDetection":
                    return RuleIntrusionDetectionCorrelator.Correlate(ruleContent);

                case @"LoiteringDetection":
                    return RuleLoiteringDetectionCorrelator.Correlate(ruleContent);

                case @"MissingObjectDetection":
                    return RuleMissingObjectDetectionCorrelator.Correlate(ruleContent);

                case @"UnattendedObjectDetection":
                    return RuleUnattendedObjectDetectionCorrelator.Correlate(ruleContent);

                case @"LineCrossingDetection":
                    return RuleLineCrossDetectionCorrelator.Correlate(ruleContent);

                case @"FaceDetection":
                    return RuleFaceDetectionCorrelator.Correlate(ruleContent);

                case @"RunningDetection":
                    return RuleRunningDetectionCorrelator.Correlate(ruleContent);

                case @"SmartTrackingDetection":
                    return RuleSmartTrackingDetectionCorrelator.Correlate(ruleContent);

                case @"ParkingViolationDetection":
                    return RuleParkingViolationDetectionCorrelator.Correlate(ruleContent);

                case @"RestrictedZoneDetection":
                    return RuleRestrictedZoneDetectionCorrelator.Correlate(ruleContent);

                case @"ExclusiveArea":
                    return RuleExclusiveAreaCorrelator.Correlate(ruleContent);

                // An unknown type gives the same null as a missing "RuleType" key, so a caller
                // cannot tell the two cases apart.
                default:
                    return null;
            }
        }
    }
}
