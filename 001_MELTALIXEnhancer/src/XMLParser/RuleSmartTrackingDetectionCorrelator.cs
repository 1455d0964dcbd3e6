/*
 * Builds a smart-tracking rule from Tag, UtcTime and the full content dictionary, then maps its
 * "Type" string to a tracking mode.
 */
using System;
using System.Collections.Generic;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    class RuleSmartTrackingDetectionCorrelator
    {
        /// <summary>
        /// The match is exact and lowercase. For example, "zone" gives Zone and "full" gives Full,
        /// but "Zone" or any other string gives SmartTrackingType.Invalid.
        /// </summary>
        private static SmartTrackingType GetTrackingType(string type)
        {
            switch (type)
            {
                case @"zone":
                    return SmartTrackingType.Zone;

                case @"full":
                    return SmartTrackingType.Full;

                default:
                    return SmartTrackingType.Invalid;

            }
        }

        public static RuleSmartTrackingDetection Correlate(Dictionary<string, object> contentDict)
        {
            RuleSmartTrackingDetection rule = new RuleSmartTrackingDetection(
                (dynamic)contentDict["Tag"],
                (dynamic)contentDict["UtcTime"],
                contentDict);

            rule.RuleType = RuleType.SmartTrackingDetection;

            // The tracking type comes from the "Type" key, not from "RuleType", which the
            // dispatcher has already used.
            rule.TrackingType = GetTrackingType(Utility.GetString("Type", contentDict));

            return rule;
        }
    }
}
