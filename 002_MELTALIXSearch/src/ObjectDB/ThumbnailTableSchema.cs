/*
 * Defines the Thumbnail table, keyed like ObjectTrace by (oid, camid), and builds its SQL: create,
 * single- and multi-row INSERT or REPLACE, and a lookup by key that can require feature data. The
 * thumbnail column holds JSON text. CorrelateThumbnailColumnData parses it with
 * JavaScriptSerializer and copies the image, feature vector and model version of the first object
 * thumbnail and the first face thumbnail into a ThumbnailColumnData. Parsing never throws: bad or
 * empty JSON leaves the result partly or wholly unset.
 */
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Web.Script.Serialization;
using System.Web;

namespace MELTALIX.Search.ObjectDB
{
    public class ThumbnailTableData
    {
        public long ID;
        public string CameraID;
        public string Thumbnail;
    }

    /// <summary>
    /// Each field stays null when the JSON lacks the matching entry.
    /// </summary>
    public class ThumbnailColumnData
    {
        public string ObjectImage;
        public List<double> ObjectFeature;
        public string ObjectFeatureModelVersion;

        public string FaceImage;
        public List<double> FaceFeature;
        public string FaceFeatureModelVersion;
    }

    public class ThumbnailTableSQLCommands
    {
        public static string CreateTableCommand()
        {
            return "CREATE TABLE IF NOT EXISTS Thumbnail (oid INTEGER, camid TEXT, thumbnail TEXT, PRIMARY KEY(oid, camid));";
        }

        /// <summary>
        /// Values are written as quoted text with single quotes doubled; INSERT or REPLACE
        /// overwrites any row with the same (oid, camid).
        /// </summary>
        public static string InsertDataCommand(ThumbnailTableData data)
        {
            return "INSERT or REPLACE INTO Thumbnail (oid, camid, thumbnail) " +
                string.Format("VALUES ('{0}', '{1}', '{2}')", data.ID, EscapeSqlText(data.CameraID), EscapeSqlText(data.Thumbnail));
        }

        /// <summary>
        /// Only a leading comma and one tuple, to follow an InsertDataCommand result in a multi-row
        /// insert.
        /// </summary>
        public static string InsertDataCommandAppendValue(ThumbnailTableData data)
        {
            return string.Format(", ('{0}', '{1}', '{2}')", data.ID, EscapeSqlText(data.CameraID), EscapeSqlText(data.Thumbnail));
        }

        /// <summary>
        /// hasFeature adds a substring match on "feature" over the whole JSON text, the same test
        /// that feature searches apply through the ObjectTrace join.
        /// </summary>
        public static string QueryDataCommand(long oid, string camid, bool hasFeature = false)
        {
            string query = string.Format("SELECT oid, camid, thumbnail FROM Thumbnail WHERE oid='{0}' AND camid='{1}'", oid, EscapeSqlText(camid));

            if (hasFeature)
            {
                query += " AND thumbnail LIKE '%feature%'";
            }

            return query;
        }

        /// <summary>
        /// Columns are read by position in the order QueryDataCommand selects them; the thumbnail
        /// cell must hold text, since it is cast directly.
        /// </summary>
        public static ThumbnailTableData CorrelateRowData(DataRow dataRow)
        {
            return new ThumbnailTableData
            {
                ID = (long)dataRow.ItemArray[0],
                CameraID = (string)dataRow.ItemArray[1],
                Thumbnail = (string)dataRow.ItemArray[2]
            };
        }

        /// <summary>
        /// JavaScriptSerializer yields Dictionary&lt;string, object&gt; for JSON objects and
        /// object[] for arrays. An object is read through its Thumbnail and FaceThumbnail arrays,
        /// so {"Thumbnail":[{"image":"abc","feature":[1,2]}]} sets ObjectImage to abc and
        /// ObjectFeature to [1.0, 2.0]. Any exception is swallowed, keeping the fields filled so
        /// far.
        /// </summary>
        public static ThumbnailColumnData CorrelateThumbnailColumnData(string jsonString)
        {
            var columnData = new ThumbnailColumnData();

            if (String.IsNullOrEmpty(jsonString))
            {
                return columnData;
            }

            try
            {
                var serializer = new JavaScriptSerializer();
                object jsonObject = MELTALIX.Enhancer.XMLParser.Acromantula.ToObjectArrays(serializer.Deserialize<object>(jsonString));

                if (jsonObject is Dictionary<string, object> jsonDictionary)
                {
                    if (jsonDictionary.ContainsKey("Thumbnail"))
                    {
                        // A Thumbnail value that is not an array is skipped.
                        object[] thumbnailObjectList = jsonDictionary["Thumbnail"] as object[];
                        if (thumbnailObjectList != null)
                        {
                            CorrelateObjectThumbnail(thumbnailObjectList, columnData);
                        }
                    }

                    if (jsonDictionary.ContainsKey("FaceThumbnail"))
                    {
                        object[] faceThumbnailList = jsonDictionary["FaceThumbnail"] as object[];
                        if (faceThumbnailList != null)
                        {
                            CorrelateFaceThumbnail(faceThumbnailList, columnData);
                        }
                    }
                }
                else
                {
                    // The jsonObject is not an object; an array is handled as a list of object thumbnails.
                    object[] thumbnailObjectList = jsonObject as object[];
                    if (thumbnailObjectList != null)
                    {
                        CorrelateObjectThumbnail(thumbnailObjectList, columnData);
                    }
                }
            }
            catch (Exception)
            {

            }

            return columnData;
        }

        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads only the first entry, and only when it is a JSON object. Numbers arrive as int or
        /// decimal, so each feature element implementing IConvertible is converted to double and
        /// other elements are dropped. An image or version that isn't a string throws here, ending
        /// the parse.
        /// </summary>
        private static void CorrelateObjectThumbnail(object[] thumbList, ThumbnailColumnData columnData)
        {
            if (thumbList.Length > 0) {
                // Update use the first item now
                if (thumbList[0] is IDictionary thumb)
                {
                    if (thumb.Contains("image"))
                    {
                        columnData.ObjectImage = (string)thumb["image"];
                    }

                    if (thumb.Contains("feature"))
                    {
                        if (thumb["feature"] is object[] features)
                        {
                            columnData.ObjectFeature = new List<double>();
                            foreach (var feature in features)
                            {
                                if (feature is IConvertible f)
                                {
                                    columnData.ObjectFeature.Add(Convert.ToDouble(f));
                                }
                            }
                        }
                    }

                    if (thumb.Contains("modelinfo"))
                    {
                        if (thumb["modelinfo"] is IDictionary modelinfo && modelinfo.Contains("version"))
                        {
                            columnData.ObjectFeatureModelVersion = (string) modelinfo["version"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the first face entry the same way CorrelateObjectThumbnail reads object entries,
        /// filling the face fields instead.
        /// </summary>
        private static void CorrelateFaceThumbnail(object[] thumbList, ThumbnailColumnData columnData)
        {
            if (thumbList.Length > 0)
            {
                // Update use the first item now
                if (thumbList[0] is IDictionary thumb)
                {
                    if (thumb.Contains("image"))
                    {
                        columnData.FaceImage = (string)thumb["image"];
                    }

                    if (thumb.Contains("feature"))
                    {
                        if (thumb["feature"] is object[] features)
                        {
                            columnData.FaceFeature = new List<double>();
                            foreach (var feature in features)
                            {
                                if (feature is IConvertible f)
                                {
                                    columnData.FaceFeature.Add(Convert.ToDouble(f));
                                }
                            }
                        }
                    }

                    if (thumb.Contains("modelinfo"))
                    {
                        if (thumb["modelinfo"] is IDictionary modelinfo && modelinfo.Contains("version"))
                        {
                            columnData.FaceFeatureModelVersion = (string) modelinfo["version"];
                        }
                    }
                }
            }
        }
    }
}
