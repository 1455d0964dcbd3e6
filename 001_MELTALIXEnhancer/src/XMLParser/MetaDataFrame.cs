/*
 * Plain data classes for one parsed metadata frame. A frame holds optional cell-motion data, a
 * list of detected objects and its UTC time. Each object carries 3D and 2D positions, an optional
 * face box, per-rule durations and an Attributes field typed as the abstract base, so code reading
 * it must test for the human or vehicle subclass.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

using Common = MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    public class MetaDataObjectFace
    {
        public float Quality;
        public Rect Rectangle;
    }

    public class MetaDataObjectRuleAttribute
    {
        public int ObjDuration;
        public string RuleName;
    }

    public class MetaDataFrame
    {
        public MetaDataCellMotion CellMotion;
        public List<MetaDataObject> Objects;
        public DateTime UtcTime;
        public string Continue;
    }

    /// <summary>
    /// Abstract with a protected constructor, so only the human and vehicle subclasses can be
    /// created and a single field can hold either kind.
    /// </summary>
    public abstract class MetaDataObjectAttributes
    {
        protected MetaDataObjectAttributes()
        {

        }
    }

    public class MetaDataObjectHumanAttributes: MetaDataObjectAttributes
    {
        public MetaDataObjectAttributeAge Age;
        public MetaDataObjectAttributeGender Gender;
        public List<MetaDataObjectAttributeColor> UpperColors;
        public List<MetaDataObjectAttributeColor> LowerColors;
        public List<MetaDataObjectAttributeAccessory> Accessories;
    }

    public class MetaDataObjectVehicleAttributes : MetaDataObjectAttributes
    {
        public MetaDataObjectAttributeVehicleType Type;
        public List<MetaDataObjectAttributeColor> Colors;
    }

    public class MetaDataObject 
    {
        public Point3D Centroid;
        public Point BasePoint;
        public Point3D Origin;
        public Point OriginBasePoint;
        public MetaDataObjectFace Face;
        public List<Point> Pos2Ds;
        public int MotionRate;
        public int Height;
        public int Id;
        public MetaDataObjectType Type;
        public List<MetaDataBehaviourType> BehaviourTypes;
        /// <summary>
        /// Nullable, so a missing speed level stays distinct from a level of zero.
        /// </summary>
        public int? SpeedLevel;
        public List<MetaDataObjectRuleAttribute> RuleAttributes;
        public DateTime OriginUtcTime;
        public MetaDataObjectAttributes Attributes;
    }
}
