/*
 * Builds the SQL text for the ObjectTrace table: its schema and index, single- and multi-row
 * insert statements, and SELECT statements that filter tracks by time overlap, camera list, object
 * type, JSON attributes and, optionally, a spatial rule drawn as a line or polygon. The public
 * query builders assemble the text from the private condition builders in a fixed order. The time
 * window comes first, so every later condition can begin with AND. Rule searches wrap the filtered
 * table in a subquery that also computes the part of each trace on the rule shape, then filter on
 * that part's Z range, which is compared with the same millisecond timestamps as the track times.
 * CorrelateRowData maps a returned row back to ObjectTraceTableData and relies on the SELECT
 * column order.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.ObjectDB
{
    public class ObjectTraceTableSQLCommands
    {
        #region Create TABLE and INDEX

        /// <summary>
        /// Each row is one tracked object per camera; the composite key (oid, camid) lets the same
        /// oid appear under different cameras, and INSERT or REPLACE overwrites a row with a
        /// matching pair.
        /// </summary>
        public static string CreateTableCommand()
        {
            return "CREATE TABLE IF NOT EXISTS ObjectTrace (oid INTEGER, camid TEXT, obj_type TEXT, obj_attribute TEXT, first_time INTEGER, last_time INTEGER, thumbnail TEXT, \"obj_trace\" LINESTRING NOT NULL DEFAULT '', PRIMARY KEY(oid, camid));";
        }

        /// <summary>
        /// Indexes the columns the query builders filter on, led by the two time bounds used in
        /// every WHERE clause.
        /// </summary>
        public static string CreateIndexCommand()
        {
            return "CREATE INDEX IF NOT EXISTS idx_object_trace ON ObjectTrace (first_time, last_time, camid, obj_type, obj_attribute)";
        }

        #endregion

        #region Insert and Query Database and Datatable

        /// <summary>
        /// Returns a complete single-row INSERT or REPLACE in which every value, numeric ones
        /// included, is written as quoted text, with single quotes inside text doubled by
        /// EscapeSqlText. An empty or null attribute is set to "{}" on the passed object itself, so
        /// the json_valid test in attribute searches accepts it.
        /// </summary>
        public static string InsertDataCommand(ObjectTraceTableData data)
        {
            if (string.IsNullOrEmpty(data.ObjectAttribute))
                data.ObjectAttribute = "{}";

            string insertString = "INSERT or REPLACE INTO ObjectTrace (oid, camid, obj_type, obj_attribute, first_time, last_time, thumbnail, \"obj_trace\") " +
                                  string.Format("VALUES ('{0}', '{1}', '{2}', '{3}'", data.ID, EscapeSqlText(data.CameraID), EscapeSqlText(data.ObjectType), EscapeSqlText(data.ObjectAttribute)) +
                                  string.Format(", '{0}', '{1}', '{2}'", data.FirstTime, data.LastTime, EscapeSqlText(data.Thumbnail));

            // With no trace WKT the column gets the empty string, matching its DEFAULT; otherwise
            // ST_GeomFromText turns the WKT into a geometry.
            if (string.IsNullOrEmpty(data.ObjectTrace))
                insertString += ", '')";
            else
                insertString += ", ST_GeomFromText('" + EscapeSqlText(data.ObjectTrace) + "'))";
            return insertString;
        }

        /// <summary>
        /// Returns only a leading comma and one value tuple, meant to follow an InsertDataCommand
        /// result in a multi-row insert, e.g. InsertDataCommand(a) +
        /// InsertDataCommandAppendValue(b). It applies the same "{}" default and the same
        /// empty-trace rule.
        /// </summary>
        public static string InsertDataCommandAppendValue(ObjectTraceTableData data)
        {
            if (string.IsNullOrEmpty(data.ObjectAttribute))
                data.ObjectAttribute = "{}";

            string insertString = string.Format(", ('{0}', '{1}', '{2}', '{3}'", data.ID, EscapeSqlText(data.CameraID), EscapeSqlText(data.ObjectType), EscapeSqlText(data.ObjectAttribute)) +
                                  string.Format(", '{0}', '{1}', '{2}'", data.FirstTime, data.LastTime, EscapeSqlText(data.Thumbnail));

            if (string.IsNullOrEmpty(data.ObjectTrace))
                insertString += ", '')";
            else
                insertString += ", ST_GeomFromText('" + EscapeSqlText(data.ObjectTrace) + "'))";
            return insertString;
        }


        /// <summary>
        /// Queries ObjectTrace alone, so thumbnail here is the column stored in ObjectTrace. The
        /// time test keeps every track whose span overlaps [from, to]: a track from 1000 to 5000 ms
        /// matches a window from 4000 to 9000, because last_time 5000 &gt;= 4000 and first_time
        /// 1000 &lt;= 9000. A resultLimit of 0 means no LIMIT.
        /// </summary>
        public static string QueryDataCommand(DateTime from, DateTime to, IEnumerable<string> items, SearchCriteriaModel model, int resultLimit = 0)
        {
            // Search by Camera ID, Object Type
            long startTimestamp = TransDateTimeToTimestamp(from);
            long endTimestamp = TransDateTimeToTimestamp(to);

            string geometryWKTFormat = "";
            string sqliteCommand = "SELECT oid, camid, obj_type, obj_attribute, first_time, last_time, ST_AsText(obj_trace), thumbnail";

            // With a rule, the outer SELECT reads from a subquery that adds geom, the part of
            // obj_trace lying on the rule shape; that subquery is closed further down, once its
            // WHERE is complete.
            if (model.IsRuleTypeSelected)
            {
                geometryWKTFormat = TransRuleToWKTFormat(model.RuleType, model.RulePoints.ScaledPoints);
                sqliteCommand += " FROM (SELECT *, ST_Intersection(obj_trace, ST_GeomFromText('" + geometryWKTFormat + "')) AS geom";
            }

            sqliteCommand += " FROM ObjectTrace";
            sqliteCommand += string.Format(" WHERE last_time >= {0} AND first_time <= {1}", startTimestamp, endTimestamp);

            sqliteCommand += AndCamidCommand("camid", items);
            sqliteCommand += AndObjectTypeCommand("obj_type", model.Object);

            sqliteCommand += AndAttributeCommand("obj_attribute", model);

            // Only tracks touching the shape pass. For a line crossing, Direction picks the
            // VV_LineCrossingDirection result required: 1 for Out → In, 2 for In → Out. Any other
            // Direction adds no direction test.
            if (model.IsRuleTypeSelected)
            {
                sqliteCommand += " AND ST_Intersects(obj_trace, ST_GeomFromText('" + geometryWKTFormat + "'))=1";
                if (model.RuleType == "Line crossing")
                {
                    if (model.Direction.Equals("Out → In"))
                        sqliteCommand += " AND VV_LineCrossingDirection(obj_trace, ST_GeomFromText('" + geometryWKTFormat + "'))=1";
                    else if (model.Direction.Equals("In → Out"))
                        sqliteCommand += " AND VV_LineCrossingDirection(obj_trace, ST_GeomFromText('" + geometryWKTFormat + "'))=2";
                }
                sqliteCommand += " )";
                // The outer WHERE checks that the clipped part itself falls in the window by its Z
                // range, so a track that overlaps the window but touched the shape only outside it
                // is dropped.
                sqliteCommand += string.Format(" WHERE ST_MaxZ(geom) >= {0} AND ST_MinZ(geom) <= {1}", startTimestamp, endTimestamp);
                sqliteCommand += AddGeomDurationCommand(model);
            }

            if (resultLimit != 0)
                sqliteCommand += string.Format(" LIMIT {0}", resultLimit);

            return sqliteCommand;
        }

        /// <summary>
        /// Applies the same filters as QueryDataCommand but takes the thumbnail from the Thumbnail
        /// table through a LEFT JOIN on (oid, camid). A track with no Thumbnail row still returns,
        /// with a null thumbnail, except in feature searches, whose LIKE test drops such rows. The
        /// selected column order matches CorrelateRowData, and IsReidSearch picks the feature path,
        /// which ignores attributes and rules.
        /// </summary>
        public static string QueryDataCommandJoinThumbnailTable(DateTime from, DateTime to, IEnumerable<string> items, SearchCriteriaModel model, bool orderByDesc = false, int resultLimit = 0)
        {
            long startTimestamp = TransDateTimeToTimestamp(from);
            long endTimestamp = TransDateTimeToTimestamp(to);
            string sqliteCommand = "SELECT ot.oid, ot.camid, ot.obj_type, ot.obj_attribute, ot.first_time, ot.last_time, ST_AsText(ot.obj_trace), Thumbnail.thumbnail";

            if (model.IsReidSearch)
                sqliteCommand += AddContainFeatureCommands(startTimestamp, endTimestamp, items, model); 
            else
                sqliteCommand += AddMatchAttributeOrRuleCommands(startTimestamp, endTimestamp, items, model);

            if (orderByDesc)
                sqliteCommand += " ORDER BY ot.first_time DESC";

            if (resultLimit != 0)
                sqliteCommand += string.Format(" LIMIT {0}", resultLimit);

            return sqliteCommand;
        }

        /// <summary>
        /// Reads columns by position, in the order both query builders select them. oid, camid,
        /// obj_type and the two times are cast directly, while attribute, trace and thumbnail
        /// become null when the cell isn't a string, such as a DBNull from the LEFT JOIN.
        /// </summary>
        public static ObjectTraceTableData CorrelateRowData(DataRow dataRow)
        {
            return new ObjectTraceTableData
            {
                ID = (long)dataRow.ItemArray[0],
                CameraID = (string)dataRow.ItemArray[1],
                ObjectType = (string)dataRow.ItemArray[2],
                ObjectAttribute = dataRow.ItemArray[3] is string ? dataRow.ItemArray[3] as string : null,
                FirstTime = (long)dataRow.ItemArray[4],
                LastTime = (long)dataRow.ItemArray[5],
                ObjectTrace = dataRow.ItemArray[6] is string ? dataRow.ItemArray[6] as string : null,
                Thumbnail = dataRow.ItemArray[7] is string ? dataRow.ItemArray[7] as string : null
            };
        }

        #endregion


        #region Basic Condition Command
        
        /// <summary>
        /// Doubles single quotes so the value stays inside its quoted literal: O'Neil becomes
        /// O''Neil. Null stays null, which string.Format writes as an empty string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// DateTimeOffset takes its offset from the DateTime's Kind: UTC for Utc, the local zone
        /// otherwise. The result is Unix milliseconds, the unit the time columns are compared in.
        /// </summary>
        private static long TransDateTimeToTimestamp(DateTime dateTime)
        {
            DateTimeOffset dateTimeOffset = new DateTimeOffset(dateTime);
            return dateTimeOffset.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// A null or empty camera list adds no condition, so all cameras match; cam1 and cam2 yield
        /// " AND camid IN ('cam1', 'cam2')".
        /// </summary>
        private static string AndCamidCommand(string columnName, IEnumerable<string> cameraItems)
        {
            string sqliteCommand = "";

            if (cameraItems != null)
            {
                if (cameraItems.Count() == 0)
                {
                    // not Search any camera, no command appended
                }
                else
                {
                    List<string> cameraItemsList = cameraItems.ToList();
                    
                    if (cameraItemsList.Count != 0)
                    {
                        sqliteCommand += " AND " + columnName + " IN ('" + EscapeSqlText(cameraItemsList[0]) + "'";
                        for (int i = 1; i < cameraItemsList.Count; i++)
                            sqliteCommand += ", '" + EscapeSqlText(cameraItemsList[i]) + "'";
                        sqliteCommand += ")";
                    }                  
                }
            }
            return sqliteCommand;
        }

        /// <summary>
        /// Matching is by substring, so "People" and "People with attribute" both map to the stored
        /// type Human, and Vehicle choices map to Vehicle; People is tested first, and anything
        /// else adds no type condition.
        /// </summary>
        private static string AndObjectTypeCommand(string columnName, string modelObject)
        {
            if (modelObject.Contains("People"))
                return " AND " + columnName + " = 'Human'";
            else if (modelObject.Contains("Vehicle"))
                return " AND " + columnName + " = 'Vehicle'";
            else
                return "";
        }

        /// <summary>
        /// One pair compares a single path: " AND json_extract(col, '$.Gender')='Male'". Several
        /// pairs use SQLite's multi-path json_extract, which returns a JSON array of the values,
        /// and compare it with an array literal built in list order. Gender Male plus Age Adult
        /// gives json_extract(col, '$.Gender', '$.Age')='["Male","Adult"]'. An empty list adds
        /// nothing.
        /// </summary>
        private static string AndJsonExtractCommand(string columnName, List<KeyValuePair<string, string>> kv)
        {
            string sqliteCommand = "";
            if (kv.Count == 1)
            {
                sqliteCommand += " AND json_extract(" + columnName + ", '$." + kv[0].Key + "')='" + EscapeSqlText(kv[0].Value) + "'";

            }
            else if (kv.Count > 1)
            {
                List<string> keys = kv.Select(kvp => kvp.Key).Distinct().ToList();

                sqliteCommand += " AND json_extract(" + columnName;
                foreach (string key in keys) {
                    sqliteCommand += ", '$." + key + "'";
                }
                sqliteCommand += ")='[";
                sqliteCommand += "\"" + EscapeSqlText(kv[0].Value) + "\"";
                for (int i = 1; i < kv.Count; i++)
                    sqliteCommand += ",\"" + EscapeSqlText(kv[i].Value) + "\"";
                sqliteCommand += "]'";
            }
            return sqliteCommand;
        }

        /// <summary>
        /// Tests an attribute that holds a JSON array. A single value only has to be present in the
        /// array. For several values the distinct matches are counted: with Red and Blue, an OR
        /// group needs a count above 0, while any other Combination needs the count to equal 2,
        /// meaning both are present. An empty Values list adds nothing.
        /// </summary>
        private static string AndSelectJsonEachCommand(string columnName, string attrKey, ValueGroupModel valueGroup)
        {
            List<string> values = valueGroup.Values;
            var sqliteCommand = "";

            if (values.Count == 1)  // No inner brackets
            {
                sqliteCommand += " AND EXISTS (SELECT 1 FROM json_each(" + columnName + ", '$." + attrKey + "') WHERE value='" + EscapeSqlText(values[0]) + "')";

            }
            else if (values.Count > 1)    // Set comparison by Combination
            {
                sqliteCommand += " AND (SELECT COUNT(DISTINCT value) FROM json_each(" + columnName + ", '$." + attrKey + "') WHERE value IN (";
                sqliteCommand += "'" + EscapeSqlText(values[0]) + "'";
                for (int i = 1; i < values.Count; i++)
                    sqliteCommand += ", '" + EscapeSqlText(values[i]) + "'";
                if (valueGroup.Combination == "OR")
                    sqliteCommand += "))>0";
                else 
                    sqliteCommand += $"))={values.Count}";
            }
            return sqliteCommand;
        }

        /// <summary>
        /// Gathers the scalar Gender and Age filters, skipping "Any", into one json_extract test,
        /// then adds array tests for upper colour, lower colour and accessories.
        /// </summary>
        private static string PeopleAttributeCommands(string columnName, SearchCriteriaModel model)
        {
            var sqliteCommand = "";
            List<KeyValuePair<string, string>> kv = new List<KeyValuePair<string, string>>();

            if (!model.PeopleGender.Equals("Any"))
                kv.Add(new KeyValuePair<string, string>("Gender", model.PeopleGender));
            if (!model.PeopleAge.Equals("Any"))
                kv.Add(new KeyValuePair<string, string>("Age", model.PeopleAge));

            sqliteCommand += AndJsonExtractCommand(columnName, kv);
            sqliteCommand += AndSelectJsonEachCommand(columnName, "UpperColor", model.PeopleUpperColors);
            sqliteCommand += AndSelectJsonEachCommand(columnName, "LowerColor", model.PeopleLowerColors);
            sqliteCommand += AndSelectJsonEachCommand(columnName, "Accessories", model.PeopleAccessories);

            // The json_valid test is put first only when some attribute condition exists, so rows
            // with invalid attribute JSON are left out of attribute searches; with no conditions
            // the result is an empty string.
            if (sqliteCommand.Length > 0) 
                sqliteCommand = " AND json_valid(" + columnName + ") = 1" + sqliteCommand;
            return sqliteCommand;
        }

        private static string VehicleAttributeCommands(string columnName, SearchCriteriaModel model)
        {
            var sqliteCommand = "";
            List<KeyValuePair<string, string>> kv = new List<KeyValuePair<string, string>>();

            if (!model.VehicleType.Equals("Any"))
            {
                // A VehicleType of Bike is searched as the stored value Bicycle; every other type
                // is used as given.
                var value = model.VehicleType == "Bike" ? "Bicycle" : model.VehicleType;
                kv.Add(new KeyValuePair<string, string>("Type", value));
            }
            
            sqliteCommand += AndJsonExtractCommand(columnName, kv);
            sqliteCommand += AndSelectJsonEachCommand(columnName, "Color", model.VehicleColors);

            if (sqliteCommand.Length > 0)
                sqliteCommand = " AND json_valid("  + columnName + ") = 1" + sqliteCommand;
            return sqliteCommand;
        }

        /// <summary>
        /// Attribute conditions apply only to the exact "with attribute" choices; plain People or
        /// Vehicle searches filter on type alone.
        /// </summary>
        private static string AndAttributeCommand(string columnName, SearchCriteriaModel model)
        {
            if (model.Object == "People with attribute")
                return PeopleAttributeCommands(columnName, model);
            else if (model.Object == "Vehicle with attribute")
                return VehicleAttributeCommands(columnName, model);
            else
                return "";
        }

        /// <summary>
        /// Line crossing rules become a LINESTRING; every other rule type becomes a POLYGON.
        /// </summary>
        private static string TransRuleToWKTFormat(string ruleType, List<List<int>> pointList)
        {
            if (ruleType.Equals("Line crossing"))
                return ComposeLineStringWKT(pointList);
            else
                return ComposePolygonWKT(pointList);
        }

        /// <summary>
        /// Each point is an inner list written as space-separated numbers, so [[10,20],[30,40]]
        /// gives LINESTRING(10 20,30 40); no points gives an empty string.
        /// </summary>
        private static string ComposeLineStringWKT(List<List<int>> pointList)
        {
            if (pointList.Count == 0)
                return "";

            string linearRingWKT = string.Join(",", pointList.Select(n => string.Join(" ", n)).ToArray());

            return "LINESTRING(" + linearRingWKT + ")";
        }

        /// <summary>
        /// A polygon ring must end where it starts, so the first point is appended before joining:
        /// [[0,0],[100,0],[100,100]] gives POLYGON((0 0,100 0,100 100,0 0)). No points gives a
        /// fixed square polygon.
        /// </summary>
        private static string ComposePolygonWKT(List<List<int>> pointList)
        {
            if (pointList.Count == 0)
                return "POLYGON((0 0, 9999 0, 9999 9999, 0 9999, 0 0))";

            pointList = pointList.Concat(new[] { pointList.First() }).ToList();

            string linearRingWKT = string.Join(",", pointList.Select(n => string.Join(" ", n)).ToArray());

            return "POLYGON((" + linearRingWKT + "))";
        }

        /// <summary>
        /// For loitering, the clipped part must span at least the stay time, multiplied by 1000 to
        /// match the millisecond Z range, so 5 becomes 5000. A negative stay time, or any other
        /// rule, adds no condition.
        /// </summary>
        private static string AddGeomDurationCommand(SearchCriteriaModel model)
        {
            if (model.RuleType == "Loitering" && model.LoiteringStayTime >= 0)
                return string.Format(" AND (ST_MaxZ(geom)-ST_MinZ(geom))>={0}", model.LoiteringStayTime * 1000);
            else
                return "";
        }

        #endregion

        #region Aggregate Command
        /// <summary>
        /// Builds the FROM and WHERE for attribute and rule searches under the alias ot. Without a
        /// rule, ObjectTrace joins Thumbnail directly. With a rule, the filtering runs inside a
        /// subquery that is aliased ot again, and the Thumbnail join is added outside it, so the
        /// outer SELECT's ot columns and geom come from the subquery.
        /// </summary>
        private static string AddMatchAttributeOrRuleCommands(long startTimestamp, long endTimestamp,
            IEnumerable<string> items, SearchCriteriaModel model)
        {
            string sqliteCommand = "";

            string geometryWKTFormat = "";

            if (model.IsRuleTypeSelected)
            {
                geometryWKTFormat = TransRuleToWKTFormat(model.RuleType, model.RulePoints.ScaledPoints);
                sqliteCommand += " FROM (SELECT *, ST_Intersection(obj_trace, ST_GeomFromText('" + geometryWKTFormat + "')) AS geom";
                sqliteCommand += " FROM ObjectTrace As ot";
            }
            else
            {
                sqliteCommand += " FROM ObjectTrace As ot";
                sqliteCommand += " LEFT JOIN Thumbnail On Thumbnail.oid=ot.oid AND Thumbnail.camid=ot.camid";
            }

            sqliteCommand += string.Format(" WHERE ot.last_time >= {0} AND ot.first_time <= {1}", startTimestamp, endTimestamp);
            sqliteCommand += AndCamidCommand("ot.camid", items);
            sqliteCommand += AndObjectTypeCommand("ot.obj_type", model.Object);
            sqliteCommand += AndAttributeCommand("ot.obj_attribute", model);

            if (model.IsRuleTypeSelected)
            {

                sqliteCommand += " AND ST_Intersects(ot.obj_trace, ST_GeomFromText('" + geometryWKTFormat + "'))=1";
                if (model.RuleType == "Line crossing")
                {
                    if (model.Direction.Equals("Out → In"))
                        sqliteCommand += " AND VV_LineCrossingDirection(ot.obj_trace, ST_GeomFromText('" + geometryWKTFormat + "'))=1";
                    else if (model.Direction.Equals("In → Out"))
                        sqliteCommand += " AND VV_LineCrossingDirection(ot.obj_trace, ST_GeomFromText('" + geometryWKTFormat + "'))=2";
                }
                sqliteCommand += " ) As ot";
                sqliteCommand += " LEFT JOIN Thumbnail On Thumbnail.oid=ot.oid AND Thumbnail.camid=ot.camid";
                sqliteCommand += string.Format(" WHERE ST_MaxZ(geom) >= {0} AND ST_MinZ(geom) <= {1}", startTimestamp, endTimestamp);
                sqliteCommand += AddGeomDurationCommand(model);
            }

            return sqliteCommand;
        }

        /// <summary>
        /// Feature searches keep tracks whose Thumbnail text contains "feature" anywhere; only
        /// time, camera and object type narrow them further.
        /// </summary>
        private static string AddContainFeatureCommands(long startTimestamp, long endTimestamp, IEnumerable<string> items, SearchCriteriaModel model)
        {
            string sqliteCommand = "";
            sqliteCommand += " FROM ObjectTrace As ot";
            sqliteCommand += " LEFT JOIN Thumbnail On Thumbnail.oid=ot.oid AND Thumbnail.camid=ot.camid";

            sqliteCommand += string.Format(" WHERE ot.last_time >= {0} AND ot.first_time <= {1}", startTimestamp, endTimestamp);
            sqliteCommand += AndCamidCommand("ot.camid", items);
            sqliteCommand += AndObjectTypeCommand("ot.obj_type", model.Object);
            sqliteCommand += " AND Thumbnail.thumbnail LIKE '%feature%'";
            return sqliteCommand;
        }
        #endregion
    }
}
