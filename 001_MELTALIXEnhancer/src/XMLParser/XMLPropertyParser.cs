/*
 * Enums for metadata parsing: content kinds, JSON tags, object attributes, directions, edge events
 * and status values. Most of them start with an Invalid or Unknown member at 0, so a
 * default-initialised value of those enums reads as not set.
 */
namespace MELTALIX.Enhancer.XMLParser
{
    public enum XMLType
    {
        Unknown,
        MetaData,
        Thumb,
    }
    public enum ContentType : uint
    {
        /// <summary>
        /// ContentType and MetaDataJsonTag list the same names in the same order, so Project
        /// through Status carry the same numbers, 1 to 6, in both.
        /// </summary>
        Invalid,
        Project,
        MetaData,
        ObjMeta,
        Rule,
        Event,
        Status,
    }

    public enum MetaDataJsonTag
    {
        Unknown,
        Project,
        MetaData,
        ObjMeta,
        Rule,
        Event,
        Status,
    }

    public enum DirectionMode : uint
    {
        /// <summary>
        /// Out is 1 and In is 2 here, the reverse of SmartSearch.ObjectDirect, where eIn is 1 and
        /// eOut is 2.
        /// </summary>
        Any = 0,
        Out,
        In,
    }

    public enum MetaDataObjectType : uint
    {
        Invalid, Unknown, Human, Face, Vehicle, Other,
    }

    public enum MetaDataObjectAttributeColor : uint
    {
                Unknown = 0x00, Red, Brown, Orange, Yellow, Green, Blue, Purple, Pink, Gray, White, Black,
    }

    public enum MetaDataObjectAttributeGender : uint
    {
        Unknown = 0x00, Male, Female,
    }

    public enum MetaDataObjectAttributeAge : uint
    {
        Unknown = 0x00, Adult, Child,
    }

    public enum MetaDataObjectAttributeAccessory : uint
    {
        Unknown = 0x00, Bag, Hat,
    }

    public enum MetaDataObjectAttributeVehicleType : uint
    {
        /// <summary>
        /// There is no Unknown member and Car is 0, so default(MetaDataObjectAttributeVehicleType)
        /// is Car.
        /// </summary>
        Car = 0x00, Truck, Bus, Motorcycle, Bike, Other,
    }

    public enum EdgeEventType : uint
    {
        Invalid, Rising, Falling, Normal,
    }

    public enum MetaDataBehaviourType : uint
    {
        Invalid, Unknown, Missing, Unattended,
    }

    public enum SmartTrackingType : uint
    {
        Invalid, Zone, Full,
    }

    public enum WalkingDirectionMode : uint
    {
        Any = 0, OutToIn, InToOut,
    }

    public enum CellMotionStatus : uint
    {
        Invalid, Normal, Trigger,
    }

    public enum CellMotionTriggerType : uint
    {
        Invalid, Motion, Human,
    }

    public enum EventDataType : uint
    {
        Invalid,
        CellMotionInfo,
        BehaviorAlarmInfo,
    }

    public enum StatusPTZInfoStatus : uint
    {
        /// <summary>
        /// Sleep is 0, so a default value reads as Sleep.
        /// </summary>
        Sleep, Waiting, Tracking,
    }
}
