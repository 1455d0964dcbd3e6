/*
 * Turns a parsed metadata message, held as nested string-keyed dictionaries and lists, into a
 * MetaData object whose Frame carries cell-motion data and a list of detected objects. Correlate
 * reads the "Frame" entry and hands its dictionary to CorrelateCellMotion and CorrelateObjects.
 * CorrelateObjects then calls the point, face, behaviour, rule-attribute and type helpers for each
 * object entry. Most helpers read only their own keys, skip entries of the wrong shape and fall
 * back to null, an empty list or a zero default, so a sparse message still gives a partial result.
 * All methods are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Media.Media3D;
using Size = System.Drawing.Size;
using Point = System.Windows.Point;

namespace MELTALIX.Enhancer.XMLParser
{
    class MetaDataFrameBasedCorrelator
    {
        public static MetaData Correlate(Dictionary<string, Object> contentDict)
        {
            MetaData metaData = null;

            Object frameObject;
            if (!contentDict.TryGetValue("Frame", out frameObject))
                return metaData;
            // A "Frame" value of any other type gives null, just as a missing one does.
            if (frameObject is Dictionary<string, Object>)
            {
                var frameDict = (Dictionary<string, Object>)frameObject;
                var frame = new MetaDataFrame()
                {
                    CellMotion = CorrelateCellMotion(frameDict),
                    Objects = CorrelateObjects(frameDict)
                };
                frame.UtcTime = Utility.GetUTCDateTime("UtcTime", frameDict);
                frame.Continue = Utility.GetString("Continue", frameDict);

                // When a frame is present, the top-level "Tag" and "UtcTime" entries must exist,
                // or the indexer throws KeyNotFoundException. The dynamic casts let the MetaData
                // constructor overload be chosen from the runtime types of those two values.
                metaData = new MetaData((dynamic)contentDict["Tag"], (dynamic)contentDict["UtcTime"]);
                metaData.Frame = frame;
            }

            return metaData;
        }

        
        /// <summary>
        /// Returns null when "CellMotion" is absent or is not a dictionary. Otherwise it always
        /// returns an instance, and ActiveCells and Layout stay at their defaults when their keys
        /// are missing.
        /// </summary>
        static private MetaDataCellMotion CorrelateCellMotion(Dictionary<string, Object> frameDict)
        {
            MetaDataCellMotion cellMotion = null;

            Object cellMotionObject;
            if (!frameDict.TryGetValue("CellMotion", out cellMotionObject))
                return cellMotion;
            if (cellMotionObject is Dictionary<string, Object>)
            {
                var cellMotionDict = cellMotionObject as Dictionary<string, Object>;
                cellMotion = new MetaDataCellMotion();

                //parse ActiveCells
                Object activeCellsObject;
                if (cellMotionDict.TryGetValue("ActiveCells", out activeCellsObject))
                {
                    // ActiveCells keeps the text form of the raw value, with no further
                    // interpretation here.
                    cellMotion.ActiveCells = activeCellsObject.ToString();
                }

                //parse Layout
                Object layoutObject;
                if (cellMotionDict.TryGetValue("Layout", out layoutObject))
                {
                    // Layout is set only when its entry is a dictionary, with Height and Width
                    // read from it through Utility.GetInteger.
                    if (layoutObject is Dictionary<string, Object>)
                    {
                        var layoutDict = layoutObject as Dictionary<string, Object>;
                        var size = new Size()
                        {
                            Height = Utility.GetInteger("Height", layoutDict),
                            Width = Utility.GetInteger("Width", layoutDict)
                        };
                        cellMotion.Layout = size;
                    }
                }
            }
            return cellMotion;
        }

        /// <summary>
        /// A face is produced only when "Face" is a dictionary that holds both a complete rectangle
        /// and a parseable quality. If either part is missing, the object's Face stays null rather
        /// than being partly filled.
        /// </summary>
        static private MetaDataObjectFace CorrelateObjectFace(Dictionary<string, Object> objectDict)
        {
            MetaDataObjectFace objectFace = null;

            Object faceObject;
            if (objectDict.TryGetValue("Face", out faceObject))
            {
                if (faceObject is Dictionary<string, Object>)
                {
                    var faceDict = faceObject as Dictionary<string, Object>;
                    Rect? rectangle = GetObjectFaceRectangle(faceDict);
                    float? quality = GetObjectFaceQuality(faceDict);
                    if (rectangle.HasValue && quality.HasValue)
                    {
                        objectFace = new MetaDataObjectFace()
                        {
                            Rectangle = rectangle.Value,
                            Quality = quality.Value
                        };
                    }
                }
            }

            return objectFace;
        }

        /// <summary>
        /// The "x", "y", "w" and "h" keys must all be present; if any one is missing the result is
        /// null. The dictionary passed in is the face dictionary, not the object dictionary.
        /// </summary>
        static private Rect? GetObjectFaceRectangle(Dictionary<string, Object> objectDict)
        {
            Rect? rectangle = null;

            Object rectangleObject;
            if (objectDict.TryGetValue("Rectangle", out rectangleObject))
            {
                if (rectangleObject is Dictionary<string, Object>)
                {
                    var rectangleDict = rectangleObject as Dictionary<string, Object>;
                    Object xObject;
                    Object yObject;
                    Object heightObject;
                    Object widthObject;
                    if (rectangleDict.TryGetValue("x", out xObject) &&
                        rectangleDict.TryGetValue("y", out yObject) &&
                        rectangleDict.TryGetValue("h", out heightObject) &&
                        rectangleDict.TryGetValue("w", out widthObject))
                    {
                        rectangle = new Rect(Convert.ToDouble(xObject), Convert.ToDouble(yObject), Convert.ToDouble(widthObject), Convert.ToDouble(heightObject));
                    }
                }
            }
            return rectangle;
        }

        static private float? GetObjectFaceQuality(Dictionary<string, Object> objectDict)
        {
            float? quality = null;

            Object qualityObject;
            float qualityValue;
            // Quality is parsed from the value's text with float.TryParse under the current
            // culture. A value such as "0.85" gives 0.85f, while unparseable text gives null
            // instead of throwing.
            if (objectDict.TryGetValue("Quality", out qualityObject) &&
                float.TryParse(qualityObject.ToString(), out qualityValue))
            {
                quality = qualityValue;
            }
            return quality;
        }

        /// <summary>
        /// Returns null when "RuleAttribute" is missing or is not a list. Returns an empty list
        /// when the list holds no dictionaries, since non-dictionary elements are skipped without
        /// error.
        /// </summary>
        static private List<MetaDataObjectRuleAttribute> CorrelateObjectRuleAttributes(Dictionary<string, Object> objectDict)
        {
            List<MetaDataObjectRuleAttribute> ruleAttributes = null;

            Object ruleAttributeObject;
            if (objectDict.TryGetValue("RuleAttribute", out ruleAttributeObject))
            {
                if (ruleAttributeObject is IList)
                {
                    IList ruleAttributeList = ruleAttributeObject as IList;
                    ruleAttributes = new List<MetaDataObjectRuleAttribute>();
                    foreach (var ruleAttribute in ruleAttributeList)
                    {
                        if (ruleAttribute is Dictionary<string, Object>)
                        {
                            var ruleAttributeDict = ruleAttribute as Dictionary<string, Object>;
                            var objectRuleAttribute = new MetaDataObjectRuleAttribute()
                            {
                                ObjDuration = Utility.GetInteger("ObjDuration", ruleAttributeDict),
                                RuleName = Utility.GetString("RuleName", ruleAttributeDict)
                            };
                            ruleAttributes.Add(objectRuleAttribute);
                        }
                    }
                }
            }
            return ruleAttributes;
        }

        /// <summary>
        /// A missing key, a non-dictionary value or a missing "x" or "y" leaves that coordinate at
        /// 0, so an absent point reads as (0,0). Coordinates go through int.Parse on their text:
        /// "12" works, but "12.5" throws FormatException even though Point holds doubles.
        /// </summary>
        static private Point GetPoint2D(string key, Dictionary<string, Object> objectDict)
        {
            Point point = new Point();

            Object objectValue;
            if (objectDict.TryGetValue(key, out objectValue))
            {
                if (objectValue is Dictionary<string, Object>)
                {
                    var dict = objectValue as Dictionary<string, Object>;
                    Object xObject;
                    if (dict.TryGetValue("x", out xObject))
                    {
                        point.X = int.Parse(xObject.ToString());
                    }
                    Object yObject;
                    if (dict.TryGetValue("y", out yObject))
                    {
                        point.Y = int.Parse(yObject.ToString());
                    }
                }
            }
            return point;
        }

        /// <summary>
        /// Follows the same rules as GetPoint2D, extended with "z". An absent point gives (0,0,0),
        /// and each coordinate must be integer text for int.Parse.
        /// </summary>
        static private Point3D GetPoint3D(string key, Dictionary<string, Object> objectDict)
        {
            Point3D point = new Point3D();
            Object objectValue;
            if (objectDict.TryGetValue(key, out objectValue))
            {
                if (objectValue is Dictionary<string, Object>)
                {
                    var dict = objectValue as Dictionary<string, Object>;
                    Object xObject;
                    if (dict.TryGetValue("x", out xObject))
                    {
                        point.X = int.Parse(xObject.ToString());
                    }
                    Object yObject;
                    if (dict.TryGetValue("y", out yObject))
                    {
                        point.Y = int.Parse(yObject.ToString());
                    }
                    Object zObject;
                    if (dict.TryGetValue("z", out zObject))
                    {
                        point.Z = int.Parse(zObject.ToString());
                    }
                }
            }

            return point;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so any other string, including "human" or null,
        /// maps to Invalid. Only Human and Vehicle later lead to attribute parsing in
        /// CorrelateObjects.
        /// </summary>
        static private MetaDataObjectType GetObjectType(string type)
        {
            switch (type)
            {
                case "Unknown":
                    return MetaDataObjectType.Unknown;
                case "Human":
                    return MetaDataObjectType.Human;
                case "Face":
                    return MetaDataObjectType.Face;
                case "Vehicle":
                    return MetaDataObjectType.Vehicle;
                case "Other":
                    return MetaDataObjectType.Other;
                default:
                    return MetaDataObjectType.Invalid;
            }
        }

        /// <summary>
        /// Uses the same exact, case-sensitive matching. Unrecognised text becomes Invalid rather
        /// than being dropped, so the caller's list keeps one entry per input element.
        /// </summary>
        static private MetaDataBehaviourType GetBehaviourType(string behaviour)
        {
            switch (behaviour)
            {
                case "Unknown":
                    return MetaDataBehaviourType.Unknown;
                case "Missing":
                    return MetaDataBehaviourType.Missing;
                case "Unattended":
                    return MetaDataBehaviourType.Unattended;
                default:
                    return MetaDataBehaviourType.Invalid;
            }
        }

        /// <summary>
        /// Returns null when "Behaviour" is absent or is not a list. Otherwise it returns one entry
        /// per list element, in order; for example, ["Missing","x"] gives [Missing, Invalid].
        /// </summary>
        static private List<MetaDataBehaviourType> GetBehaviourTypes(Dictionary<string, Object> objectDict)
        {
            List<MetaDataBehaviourType> behaviourTypes = null;

            Object behaviourTypesObject;
            if (objectDict.TryGetValue("Behaviour", out behaviourTypesObject))
            {
                if (behaviourTypesObject is IList)
                {
                    var behaviourTypesList = behaviourTypesObject as IList;
                    behaviourTypes = new List<MetaDataBehaviourType>();
                    foreach (var behaviour in behaviourTypesList)
                    {
                        behaviourTypes.Add(GetBehaviourType(behaviour.ToString()));
                    }
                }
            }
            return behaviourTypes;
        }

        /// <summary>
        /// Unlike the other collection helpers, this always returns a list. The list is empty when
        /// "Objects" is missing or is not a list, so Frame.Objects can be iterated without a null
        /// check. Non-dictionary entries are skipped.
        /// </summary>
        static private List<MetaDataObject> CorrelateObjects(Dictionary<string, Object> frameDict)
        {
            var objects = new List<MetaDataObject>();

            Object objectsObject;
            if (!frameDict.TryGetValue("Objects", out objectsObject))
                return objects;
            if (objectsObject is IList)
            {
                IList objectsList = objectsObject as IList;
                foreach (var objectObject in objectsList)
                {
                    if (objectObject is Dictionary<string, Object>)
                    {
                        var objectDict = objectObject as Dictionary<string, Object>;
                        var obj = new MetaDataObject()
                        {
                            Centroid = GetPoint3D("Centroid", objectDict),
                            BasePoint = GetPoint2D("BasePoint", objectDict),
                            Origin= GetPoint3D("Origin", objectDict),
                            OriginBasePoint= GetPoint2D("OriginBasePoint",objectDict),
                            Face = CorrelateObjectFace(objectDict),
                            Pos2Ds = Utility.GetField("Pos2D", objectDict),
                            MotionRate = Utility.GetInteger("MotionRate", objectDict),
                            Height = Utility.GetInteger("Height", objectDict),
                            Id = Utility.GetInteger("Id", objectDict),
                            Type = GetObjectType(Utility.GetString("Type", objectDict)),
                            BehaviourTypes = GetBehaviourTypes(objectDict),
                            SpeedLevel = Utility.GetNullableInteger("SpeedLevel", objectDict),
                            RuleAttributes = CorrelateObjectRuleAttributes(objectDict),
                            OriginUtcTime = Utility.GetUTCDateTime("OriginUtcTime", objectDict)
                        };

                        // Type is resolved in the initializer first because it decides which
                        // attribute correlator runs. Face, Unknown, Other and Invalid objects get
                        // no attributes here.
                        if (obj.Type == MetaDataObjectType.Human)
                        {
                            obj.Attributes = MetaDataObjectAttributesCorrelator.CorrelateObjectHumanAttributes(objectDict);
                        }
                        else if (obj.Type == MetaDataObjectType.Vehicle)
                        {
                            obj.Attributes = MetaDataObjectAttributesCorrelator.CorrelateObjectVehicleAttributes(objectDict);
                        }

                        objects.Add(obj);
                    }
                }
            }


            return objects;
        }
    }
}
