/*
 * Numbers rule kinds as uint values. Invalid is 0 and each later member counts up by one, so Empty
 * is 1 and ParkingViolationDetection is 14.
 */
using Newtonsoft.Json;

namespace MELTALIX.Enhancer.Common
{
    public enum RuleType : uint
    {
        Invalid = 0,
        Empty,
        ExclusiveArea,
        MotionDetection,
        CrowdDetection,
        IntrusionDetection,
        LoiteringDetection,
        MissingObjectDetection,
        UnattendedObjectDetection,
        LineCrossingDetection,
        FaceDetection,
        RunningDetection,
        SmartTrackingDetection,
        RestrictedZoneDetection,
        ParkingViolationDetection,
    }
} // end namespace MELTALIX.Enhancer.Common
