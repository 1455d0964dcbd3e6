/*
 * Sequential interop structs that describe smart search criteria for motion, line crossing,
 * intrusion and loitering, plus the enums they use. Each criteria struct carries a camera project
 * string marshalled as an ANSI pointer, and an unmanaged point pointer with its count.
 */
using System;
using System.Runtime.InteropServices;

namespace MELTALIX.Enhancer.SmartSearch
{
    public enum SmartSearchRuleType : uint
    {
        /// <summary>
        /// Numbering starts at 0 here, unlike Common.RuleType, where MotionDetection is 3, so a
        /// value cannot be cast from one enum to the other.
        /// </summary>
        MotionDetection = 0,
        LineCrossingDetection,
        IntrusionDetection,
        LoiteringDetection,
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct LibvcaPoint2I
    {
        public int x;
        public int y;
    };

    public enum ObjectDirect : uint
    {
        eUnknown = 0x0,
        eIn = 0x1,
        eOut = 0x2,
        /// <summary>
        /// eAny equals eIn | eOut (0x1 | 0x2 = 0x3).
        /// </summary>
        eAny = 0x3,
        eMAXNUM = 0x4,
    };

    public enum EdgeEventType : uint {
        /// <summary>
        /// Here eNormal is 0, while XMLParser.EdgeEventType has Invalid at 0 and Normal at 3, so
        /// values must be mapped by name between the two.
        /// </summary>
        eNormal = 0,
        eRising,
        eFalling,
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct LineCrossingCriteria
    {
        [MarshalAs(UnmanagedType.LPStr)] public string strCameraProject;
        public ObjectDirect eDirection;
        public IntPtr ptPoints;
        public int iPointsCount;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct IntrusionCriteria
    {
        [MarshalAs(UnmanagedType.LPStr)] public string strCameraProject;
        public int bIsOutToIn;
        /// <summary>
        /// The delays are 16-bit unsigned, so their range is 0 to 65535.
        /// </summary>
        public UInt16 uiEnterDelay;
        public UInt16 uiLeaveDelay;
        public IntPtr ptPoints;
        public int iPointsCount;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct LoiteringCriteria
    {
        [MarshalAs(UnmanagedType.LPStr)] public string strCameraProject;
        public UInt16 uiStayTime;
        public IntPtr ptPoints;
        public int iPointsCount;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct MotionCriteria
    {
        [MarshalAs(UnmanagedType.LPStr)] public string strCameraProject;
        public Int32 MinActivityDuration;
        public Int32 ActivityMergeInterval;
        public Int32 Sensitivity;
        public Int32 EnableHumanDetection;
        public Int32 EnableVehicleDetection;
        public IntPtr ptPoints;      // Get points from [Points, Points+PointsCount-1].
        public Int32 iPointsCount;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct SpeedOption {
        /// <summary>
        /// Three 4-byte ints, 12 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)] public Int32 bEnable;
        [MarshalAs(UnmanagedType.I4)] public Int32 iSpeedLevel;
        [MarshalAs(UnmanagedType.I4)] public Int32 iNumberOfPeopleRunning;
    };
} // end namespace MELTALIX.Enhancer.SmartSearch
