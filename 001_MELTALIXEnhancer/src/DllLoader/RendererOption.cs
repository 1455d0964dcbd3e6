/*
 * Managed mirrors of the renderer, fisheye and VCA drawing structures passed to native code.
 * RendererOption embeds the picture, text, outline and fisheye structs by value and carries raw
 * pointers for text and a VCA context, so its size depends on every nested layout. None of these
 * structs has a StructLayout attribute, so they use C#'s default sequential layout, and field
 * order must not change. The flag enums use single bits so that values can be OR-ed together.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MELTALIX.Enhancer.DllLoader
{
    /// <summary>
    /// Each flag is a distinct bit, so a mask such as OPTION_INPICTUREHEADER |
    /// OPTION_INPICTUREBUFFER equals 0x3, and each bit can be tested on its own.
    /// </summary>
    public enum RendererOptionFlag : uint
    {
        OPTION_INPICTUREHEADER = 0x1,
        OPTION_INPICTUREBUFFER = 0x2,
        OPTION_OUTPICTUREHEADER = 0x4,
        OPTION_OUTPICTUREBUFFER = 0x8,
        OPTION_OUTDISPLAYREGION = 0x10,
        OPTION_OUTDISPLAYSTRING = 0x20,
        OPTION_OUTLINEPARAMETER = 0x40,
        OPTION_LIVESTATUSSTRING = 0x80,
        OPTION_FISHEYEOPTION = 0x100,
        OPTION_VCACONTEXT = 0x200,
    };

    public enum RendererVPixelFormat : uint
    {
        VPIXELFORMAT_YV12 = 0,
        VPIXELFORMAT_RGBA,
    };

    /// <summary>
    /// Buffer is a raw pointer, so this struct carries only an address and not the pixel memory
    /// itself.
    /// </summary>
    public struct RendererVPicture
    {
        public uint Width;
        public uint Height;
        public uint Stride;
        public uint Format; ///< The member type accord to RendererVPixelFormat.
        public IntPtr Buffer;
    };

    public enum RendererVTextColor : uint
    {
        VOUTTEXTCOLOR_ANTIQUEWHITE = 0,
        VOUTTEXTCOLOR_RED,
        VOUTTEXTCOLOR_GREEN,
        VOUTTEXTCOLOR_YELLOW,
    };

    public struct RendererVOutTextParameters
    {
        /// <summary>
        /// Text is an IntPtr rather than a string, so no string conversion happens during
        /// marshalling and the pointer is passed as is.
        /// </summary>
        public IntPtr Text;
        public RendererVTextColor Color; ///< The member type accord to RendererVTextColor.
    };

    public enum RendererVOutlineType : uint
    {
        /// <summary>
        /// Outline kinds are separate bits; combining VOUTLINE_LINE and VOUTLINE_RECTANGLE gives
        /// 0x6.
        /// </summary>
        VOUTLINE_POINT = 0x1,
        VOUTLINE_LINE = 0x2,
        VOUTLINE_RECTANGLE = 0x4,
        VOUTLINE_ELLIPSE = 0x8,
    };

    public struct RendererVOutlineParameters
    {
        public int bEnable;
        /// <summary>
        /// Types is a plain uint, so a combined bit mask is stored here without any enum check.
        /// </summary>
        public uint Types;
        public Point BeginPos;
        public Point EndPos;
        /// <summary>
        /// System.Drawing.Rectangle marshals as X, Y, Width and Height (four ints), not as left,
        /// top, right and bottom.
        /// </summary>
        public Rectangle RectangleRoi;
        public Rectangle EllipseRoi;
    };

    public enum RendererFisheyeOptionFlag : uint
    {
        /// <summary>
        /// The flags occupy bits 0x1 to 0x10; combining all five gives 0x1F.
        /// </summary>
        OPTION_ENABLE = 0x1,
        OPTION_FOVCENTER = 0x2,
        OPTION_FOVRADIUS = 0x4,
        OPTION_MOUNTTYPE = 0x8,
        OPTION_PRESENTTYPE = 0x10,
    };

    public enum RendererFisheyeMountType : uint
    {
        MOUNT_WALL = 0,
        MOUNT_CEILING,
        MOUNT_FLOOR,
    };

    public enum RendererFisheyePresentType : uint
    {
        PRESENT_RECTILINEAR = 0,
        PRESENT_FULLVIEWPANORAMA,
        PRESENT_DUALVIEWPANORAMA,
        PRESENT_CLIPVIEWPANORAMA,
        PRESENT_AERIALVIEW,
        PRESENT_FULLHDEPTZ,
        /// <summary>
        /// PRESENT_NONE is the last value, 6.
        /// </summary>
        PRESENT_NONE,
    };

    public struct RendererFisheyePTZ
    {
        public float Pan;
        public float Tilt;
        public float Zoom;
    };

    public struct RendererFisheyeOption
    {
        /// <summary>
        /// MountType and PresentType are stored as uint rather than as their enums, so any number
        /// fits and no range check is made here.
        /// </summary>
        public uint Flags;
        public uint bEnable;
        public Point FOVCenter;
        public uint FOVRadius;
        public uint MountType; // The member type accord to RendererFisheyeMountType.
        public uint PresentType; // The member type accord to RendererFisheyePresentType.
    };

    public struct RendererOption
    {
        /// <summary>
        /// The nested structs are embedded by value, so their fields sit inline inside this
        /// struct's layout, between Flags and the trailing pointer.
        /// </summary>
        public uint Flags;
        public RendererVPicture InVPicture;
        public RendererVPicture OutVPicture;
        public Rectangle OutRoi;
        public IntPtr OutText;
        public RendererVOutTextParameters LiveStatParams;
        public RendererVOutlineParameters OutlineParams;
        public RendererFisheyeOption FisheyeOption;
        /// <summary>
        /// VcaContext is an opaque pointer; this struct does not declare what it points to.
        /// </summary>
        public IntPtr VcaContext;
    };

    /// <summary>
    /// Each Show field is an int switch rather than a bool, which gives a fixed 4-byte slot per
    /// field: ten fields, 40 bytes.
    /// </summary>
    public struct RendererVCAOption
    {
        public int Enable;
        public int ShowRule;
        public int ShowRuleName;
        public int ShowTrackingBlock;
        public int ShowTrackingPosition;
        public int ShowObjectID;
        public int ShowObjectDuration;
        public int ShowObjectSpeed;
        public int ShowExclusiveArea;
        public int ShowCellMotion;
    };

    public struct LibvcaPoint3I
    {
        public int x;
        public int y;
        public int z;
    };

    public struct LibvcaBoundingBox
    {
        /// <summary>
        /// ByValArray with SizeConst 8 marshals exactly eight PointF values inline (64 bytes)
        /// instead of a pointer to an array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public PointF[] Points;
    };

    public struct RendererVCAPolygon
    {
        /// <summary>
        /// Count pairs a length with the unmanaged Points pointer, and this struct does not fix the
        /// element type. The same pairing recurs in the motion, exclusive-area, field-detection and
        /// missing-object structs.
        /// </summary>
        public int Count;
        public IntPtr Points;
    };

    public struct RendererVCASummary
    {
        public int TotalIn;
        public int TotalOut;
    };

    public struct RendererVCAHuman
    {
        public int ID;
        public int Height;
        public PointF Origin;
        public PointF Peak;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public PointF[] Points;
        public int Loitering;
        public int Speed;
        public int Is2DBlockStyle;
    };

    public struct RendererVCAFace
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
    };

    public struct RendererVCAVehicle
    {
        /// <summary>
        /// Four PointF values are marshalled inline, 32 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public PointF[] Points;
    };

    public struct RendererVCABoundingBox
    {
        public int ID;
        /// <summary>
        /// The edges are floats given as left, top, right and bottom, unlike Rectangle's
        /// width-and-height form.
        /// </summary>
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;
        public int Loitering;
    };

    public struct RendererVCACellMotion
    {
        /// <summary>
        /// With default struct marshalling, a string field becomes a pointer to an ANSI character
        /// string, not inline characters.
        /// </summary>
        public string ActiveCells;
        public int LayoutWidth;
        public int LayoutHeight;
    };

    public struct RendererVCAMotionDetectionAlert
    {
        public int Count;
        public IntPtr Points;
    };

    public struct RendererVCAExclusiveArea
    {
        public int Count;
        public IntPtr Points;
    };

    public struct RendererVCAObjectAttribute
    {
        public int DurationCount;
        public IntPtr Durations;
    };

    public struct RendererVCALineDetection
    {
        public string RuleName;
        public int Triggered;
        /// <summary>
        /// Three inline PointF values; the counting struct uses the same fixed size, while
        /// flow-path counting uses 14.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PointF[] Points;
        public string DirectionText;
    };

    public struct RendererVCAFieldDetection
    {
        public string RuleName;
        public int Triggered;
        public int Count;
        public IntPtr Points;
        public int LineType;
    };

    public struct RendererVCACounting
    {
        public string RuleName;
        public int Triggered;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PointF[] Points;
        public int TotalIn;
        public int TotalOut;
    };

    public struct RendererVCAFlowPathCounting
    {
        public string RuleName;
        public int Triggered;
        /// <summary>
        /// Fourteen inline points take 112 bytes, so this struct is much larger than
        /// RendererVCACounting even though its other fields match.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public PointF[] Points;
        public int TotalIn;
        public int TotalOut;
    };

    public struct RendererVCAMissingObject
    {
        public int Count;
        public IntPtr Points;
    };
}
