/*
 * Converts parsed object-summary messages into ObjMeta records backed by MetaDataObjectMetaInfo.
 * Correlate picks one branch by key. An "ObjectMetaInfo" list becomes object records with trace
 * text, a time range, attribute JSON and thumbnail JSON, while a "Thumb" map becomes thumbnail
 * records. Trajectories arrive delta-encoded; CorrelateTrajectory2DPoint and
 * CorrelateTrajectoryTime expand them into parallel absolute lists, which the caller pairs by
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Windows.Media.Media3D;

namespace MELTALIX.Enhancer.XMLParser
{
    class ObjMetaCorrelator
    {
        /// <summary>
        /// "ObjectMetaInfo" takes precedence when both keys exist; null means neither key was
        /// found.
        /// </summary>
        public static ObjMeta Correlate(Dictionary<string, Object> contentDict)
        {
            Object val;
            if (contentDict.TryGetValue("ObjectMetaInfo", out val))
                return CorrelateObjectMetaInfo(contentDict, val);

            if (contentDict.TryGetValue("Thumb", out val))
                return CorrelateThumb(contentDict, val);

            return null;
        }

        /// <summary>
        /// Returns null when the value is not a list. Non-dictionary items are skipped, so the
        /// Objects list can end up empty. The top-level "Tag" and "UtcTime" entries must exist.
        /// </summary>
        static private ObjMeta CorrelateObjectMetaInfo(Dictionary<string, Object> contentDict, Object objMetaInfo)
        {
            ObjMeta objMeta = null;

            IList objList = objMetaInfo as IList;

            if (objList != null)
            {
                objMeta = new ObjMeta((dynamic)contentDict["Tag"], (dynamic)contentDict["UtcTime"])
                    { ObjectMetaInfo = new MetaDataObjectMetaInfo() { Objects = new List<MetaDataObjectDatabase>() } };
                foreach (var item in objList)
                {
                    var obj = item as Dictionary<string, Object>;
                    if (obj != null)
                    {
                        var objMetaData = new MetaDataObjectDatabase
                        {
                            ID = long.Parse(Utility.GetString("ID", obj)),
                            Type = Utility.GetString("Type", obj),
                        };

                        Object objTrajectory;
                        if (obj.TryGetValue("Trajectory", out objTrajectory))
                        {
                            var trajectoryDict = objTrajectory as Dictionary<string, Object>;
                            if (trajectoryDict != null)
                            {
                                List<List<int>> point2DList = new List<List<int>>();
                                CorrelateTrajectory2DPoint(trajectoryDict, point2DList);

                                List<long> timeList = new List<long>();
                                CorrelateTrajectoryTime(trajectoryDict, timeList);

                                // Points and times are paired by index, so a trace and time range
                                // are set only when both expansions give the same non-zero count.
                                // A mismatch leaves FirstTime at 0, which triggers the fallback.
                                if (point2DList.Count > 0 && point2DList.Count == timeList.Count)
                                {
                                    objMetaData.FirstTime = timeList[0];
                                    objMetaData.LastTime = timeList[timeList.Count - 1];

                                    // One point gives "POINT Z(x y t)"; more give a LINESTRING Z.
                                    // For example, points (10,20), (11,22), (14,21) at times 1000,
                                    // 1040, 1080 give "LINESTRING Z(10 20 1000, 11 22 1040, 14 21
                                    // 1080)".
                                    if (1 == point2DList.Count)
                                    {
                                        objMetaData.Trace = string.Format("POINT Z({0} {1} {2})", point2DList[0][0], point2DList[0][1], timeList[0]);
                                    }
                                    else
                                    {
                                        // The opening text leaves out the closing parenthesis; it
                                        // is appended after the loop adds the remaining points.
                                        objMetaData.Trace = string.Format("LINESTRING Z({0} {1} {2}", point2DList[0][0], point2DList[0][1], timeList[0]);
                                        for (int i = 1; i < point2DList.Count; ++i)
                                        {
                                            objMetaData.Trace += string.Format(", {0} {1} {2}", point2DList[i][0], point2DList[i][1], timeList[i]);
                                        }
                                        objMetaData.Trace += ")";
                                    }
                                }
                            }
                        }

                        // Without a usable trajectory, or when the first time really is 0, the
                        // range comes from the ID. The ID is truncated to a multiple of 1000 and
                        // the range spans 1000: ID 1234567 gives 1234000 to 1235000.
                        if (objMetaData.FirstTime == 0)
                        {
                            objMetaData.FirstTime = objMetaData.ID / 1000 * 1000;
                            objMetaData.LastTime = objMetaData.FirstTime + 1000;
                        }

                        Object objAttribute;
                        if (obj.TryGetValue("Attribute", out objAttribute))
                        {
                            // Attribute keeps whatever nested structure it had and is stored as
                            // compact JSON text.
                            objMetaData.Attribute = JsonConvert.SerializeObject(objAttribute, Newtonsoft.Json.Formatting.None);
                        }

                        // Only the thumbnail keys that exist are copied, so the JSON holds one or
                        // both of them. With neither key present, Thumbnail stays null.
                        var objThumbnail = new Dictionary<string, Object>();
                        if (obj.ContainsKey("Thumbnail"))
                        {
                            objThumbnail["Thumbnail"] = obj["Thumbnail"];
                        }
                        if (obj.ContainsKey("FaceThumbnail"))
                        {
                            objThumbnail["FaceThumbnail"] = obj["FaceThumbnail"];
                        }
                        if (objThumbnail.Count != 0)
                        {
                            objMetaData.Thumbnail = JsonConvert.SerializeObject(objThumbnail, Newtonsoft.Json.Formatting.None);
                        }

                        objMeta.ObjectMetaInfo.Objects.Add(objMetaData);
                    }
                }

            }

            return objMeta;
        }

        /// <summary>
        /// "Tag" and "UtcTime" must be present. The thumb value is expected to map object-ID
        /// strings to index-to-image maps.
        /// </summary>
        static private ObjMeta CorrelateThumb(Dictionary<string, Object> contentDict, Object thumb)
        {
            ObjMeta objMeta = new ObjMeta((dynamic)contentDict["Tag"], (dynamic)contentDict["UtcTime"])
                { ObjectMetaInfo = new MetaDataObjectMetaInfo() { Thumbnails = new List<MetaDataThumbnailDatabase>() } };

            var thumbDict = thumb as Dictionary<string, Dictionary<int, string>>;
            foreach (var objPair in thumbDict)
            {
                var thumbnail = new MetaDataThumbnailDatabase
                {
                    ID = long.Parse(objPair.Key),
                };

                List<string> buffer = new List<string>();
                foreach (var item in thumbDict[objPair.Key])
                {
                    string jsonString = "{";
                    // Each entry becomes an object with "image" and "index" fields. For example,
                    // key "42" with {0:"a",1:"b"} gives ID 42 and
                    // [{"image":"a","index":0},{"image":"b","index":1}].
                    jsonString += string.Format("\"image\":\"{0}\",\"index\":{1}", item.Value, item.Key);
                    jsonString += "}";
                    buffer.Add(jsonString);
                }

                thumbnail.Thumbnail = "[" + string.Join(",", buffer.ToArray()) + "]";
                objMeta.ObjectMetaInfo.Thumbnails.Add(thumbnail);
            }

            return objMeta;
        }

        /// <summary>
        /// The base pair is the first point, and each diff pair is added to the running position;
        /// with no base, diffs accumulate from (0,0). A base that is not exactly two elements is
        /// ignored, as are diff pairs of any other length. Values must be boxed ints for the
        /// unboxing casts to succeed.
        /// </summary>
        private static void CorrelateTrajectory2DPoint(Dictionary<string, Object> trajectoryDict, List<List<int>> point2DList)
        {
            int point2d_base_x = 0, point2d_base_y = 0;

            Object point2DObject;
            if (trajectoryDict.TryGetValue("2d_point", out point2DObject))
            {
                var point2Ddict = point2DObject as Dictionary<string, Object>;
                if (point2Ddict != null)
                {
                    Object baseObject;
                    if (point2Ddict.TryGetValue("base", out baseObject))
                    {
                        var baseList = baseObject as IList;
                        if (baseList != null && baseList.Count == 2)
                        {
                            point2d_base_x = (int)baseList[0];
                            point2d_base_y = (int)baseList[1];
                            point2DList.Add(new List<int> { point2d_base_x, point2d_base_y });
                        }
                    }

                    Object diffObject;
                    if (point2Ddict.TryGetValue("diff", out diffObject))
                    {
                        var diffList = diffObject as IList;
                        if (diffList != null)
                        {
                            // The foreach casts each diff element to IList. For example, base
                            // [10,20] with diffs [[1,2],[3,-1]] gives (10,20), (11,22), (14,21).
                            foreach (IList diff in diffList)
                            {
                                if (diff.Count == 2)
                                {
                                    point2d_base_x += (int)diff[0];
                                    point2d_base_y += (int)diff[1];
                                    point2DList.Add(new List<int> { point2d_base_x, point2d_base_y });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same running-sum scheme for timestamps: base 1000 with diffs [40,40] gives
        /// 1000, 1040, 1080. The base must be a boxed long and each diff a boxed int, or the casts
        /// throw InvalidCastException.
        /// </summary>
        private static void CorrelateTrajectoryTime(Dictionary<string, Object> trajectoryDict, List<Int64> timeList)
        {
            Int64 time_base = 0;

            Object timeObject;
            if (trajectoryDict.TryGetValue("time", out timeObject))
            {
                var timedict = timeObject as Dictionary<string, Object>;
                if (timedict != null)
                {
                    Object baseObject;
                    if (timedict.TryGetValue("base", out baseObject))
                    {
                        time_base = (Int64)baseObject;
                        timeList.Add(time_base);
                    }

                    Object diffObject;
                    if (timedict.TryGetValue("diff", out diffObject))
                    {
                        var diffList = diffObject as IList;
                        if (diffList != null)
                        {
                            foreach (int diff in diffList)
                            {
                                time_base += diff;
                                timeList.Add(time_base);
                            }
                        }
                    }

                }
            }

        }

    }
}
