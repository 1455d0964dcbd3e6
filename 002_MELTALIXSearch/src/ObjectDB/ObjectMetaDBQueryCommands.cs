/*
 * Builds the SQL text for re-identification and reads feature vectors out of the rows it returns.
 * FindFeatureQueryCommand fetches one object's stored body and face embeddings plus any thumbnail
 * text containing "feature". TryGetFeatures turns such a row into float lists, and falls back to
 * parsing the thumbnail text when neither embedding column holds data. PeopleReidQueryCommand
 * takes those lists and builds a query that scores the Human traces of a time window by embedding
 * distance, with the features written into it as JSON arrays.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELTALIX.Search.ObjectDB
{
    public class ObjectMetaDBQueryCommands
    {
        public static string FindFeatureQueryCommand(long objectID)
        {
            // The LEFT JOINs keep the row whenever the ObjectTrace oid exists, so a missing
            // embedding or thumbnail comes back as DBNull instead of dropping the object; the
            // feature tables are joined by a rowid equal to the oid.
            return "SELECT ot.oid, Thumbnail.thumbnail, feature_human.embedding AS body_feature, feature_face.embedding AS face_feature FROM ObjectTrace AS ot" +
                " LEFT JOIN Thumbnail ON Thumbnail.oid = ot.oid AND Thumbnail.thumbnail LIKE '%feature%'" +
                " LEFT JOIN feature_human ON feature_human.rowid = ot.oid" +
                " LEFT JOIN feature_face ON feature_face.rowid = ot.oid" +
                $" WHERE ot.oid = {objectID};";
        }

        public static bool TryGetFeatures(Dictionary<string, object> keyValuePairs, out List<float> bodyFeature, out List<float> faceFeature)
        {
            bodyFeature = TryGetFeatureArray(keyValuePairs, "body_feature");
            faceFeature = TryGetFeatureArray(keyValuePairs, "face_feature");

            // Return body and face features in thumbnail field
            if (bodyFeature == null && faceFeature == null)
            {
                // Consulted only when both columns are empty, so if one embedding was found the
                // thumbnail text is not read; its bool result is ignored and the outcome rests on
                // the lists alone.
                ObjectMetaDBQueryCommands.TryGetFeatureFromThumbnailTable(keyValuePairs, out bodyFeature, out faceFeature);
            }

            // True when at least one of the two lists is non-null.
            return bodyFeature != null || faceFeature != null;
        }

        private static bool TryGetFeatureFromThumbnailTable(Dictionary<string, object> keyValuePairs, out List<float> bodyFeature, out List<float> faceFeature)
        {
            bodyFeature = null;
            faceFeature = null;

            if (keyValuePairs.TryGetValue("thumbnail", out object thumbnailData) && thumbnailData != DBNull.Value)
            {
                var dataColumns = ThumbnailTableSQLCommands.CorrelateThumbnailColumnData((string)thumbnailData);
                // A missing or empty feature list becomes null, so callers treat it like an absent
                // embedding; each value is cast to float.
                bodyFeature = dataColumns.ObjectFeature != null && dataColumns.ObjectFeature.Count != 0 ? dataColumns.ObjectFeature.Select(f => (float)f).ToList() : null;
                faceFeature = dataColumns.FaceFeature != null && dataColumns.FaceFeature.Count != 0 ? dataColumns.FaceFeature.Select(f => (float)f).ToList() : null;

                // True whenever thumbnail text was present, even if both lists stayed null.
                return true;
            }
            return false;
        }

        private static List<float> TryGetFeatureArray(Dictionary<string, object> keyValuePairs, string key)
        {
            // DBNull marks a LEFT JOIN that found no feature row; a missing key also yields null.
            if (keyValuePairs.TryGetValue(key, out object featureData) && featureData != DBNull.Value)
            {
                return FeatureSerializationHelper.DeserializeFeatureArray((byte[])featureData);
            }
            return null;
        }

        public static string PeopleReidQueryCommand(DateTime from, DateTime to, List<float> bodyFeature, List<float> faceFeature, bool orderByDesc = false, int resultLimit = 0, bool withCTE = true)
        {
            // DateTimeOffset takes a DateTime of Local or Unspecified kind as local time; the
            // window is then compared with first_time and last_time in epoch ms.
            var fromMsec = new DateTimeOffset(from).ToUnixTimeMilliseconds();
            var toMsec = new DateTimeOffset(to).ToUnixTimeMilliseconds();

            // An empty list counts as absent, so no score column, join or distance clause is added
            // for it.
            var hasBody = bodyFeature != null && bodyFeature.Count != 0;
            var hasFace = faceFeature != null && faceFeature.Count != 0;

            string query = "SELECT ot.oid, camid, obj_type, obj_attribute, first_time, last_time, ST_AsText(obj_trace), ot.thumbnail, table_thumb.thumbnail AS thumbnail_with_feature";
            if (hasBody)
            {
                query += ", 1-human.distance AS human_score";
            }
            if (hasFace)
            {
                query += ", 1-face.distance AS face_score";
            }

            string from_table = "ObjectTrace AS ot";
            // With the CTE, the window is applied once in filtered, and both the outer FROM and
            // the feature subqueries reuse it; without it, the same overlap test is written out in
            // each place.
            if (withCTE)
            {
                from_table = "filtered AS ot";
                query = "WITH filtered AS " +
                    "(SELECT * FROM ObjectTrace " +
                    "WHERE last_time>=" + fromMsec.ToString() +
                    " AND first_time<=" + toMsec.ToString() + ") "
                + query;
            }
            query += " FROM " + from_table;

            // only search oids with feature in thumbnail
            query += " LEFT JOIN (SELECT Thumbnail.oid AS oid, Thumbnail.thumbnail FROM Thumbnail WHERE Thumbnail.thumbnail LIKE '%feature%') table_thumb ON table_thumb.oid=ot.oid";

            // The overlap test keeps any trace that touches the window: for 10:00 to 11:00, a
            // trace from 09:55 to 10:02 passes because last_time >= 10:00 and first_time <= 11:00.
            string timeCondition = withCTE ? $"rowid IN (SELECT oid FROM filtered)" : $"last_time>={fromMsec} AND first_time<={toMsec}";

            if (hasBody)
            {
                var bodyFeatureJson = JsonConvert.SerializeObject(bodyFeature);
                // Each match subquery is limited by k=200 and the time condition, and its rows are
                // joined back by oid; a trace outside the matches gets a NULL distance and a NULL
                // score.
                query += " LEFT JOIN (SELECT oid AS id, distance FROM feature_human JOIN ObjectTrace ON oid=rowid WHERE embedding MATCH '" + bodyFeatureJson + "' AND k=200 AND " + timeCondition + ") human ON human.id=ot.oid";
            }
            if (hasFace)
            {
                var faceFeatureJson = JsonConvert.SerializeObject(faceFeature);
                query += " LEFT JOIN (SELECT oid AS id, distance FROM feature_face JOIN ObjectTrace ON oid=rowid WHERE embedding MATCH '" + faceFeatureJson + "' AND k=200 AND " + timeCondition + ") face ON face.id=ot.oid";
            }
            query += " WHERE obj_type='Human'";

            if (!withCTE)
                query += string.Format(" AND last_time>={0} AND first_time<={1}", fromMsec, toMsec);

            if (hasBody && hasFace)
            {
                // A distance of 0.5 is a score of 0.5, the same bound as
                // PeopleReidFilter.MinimumScore; a trace with a feature thumbnail passes whatever
                // its distance. With neither feature, no clause is added and every Human trace in
                // the window is returned.
                query += " AND (human.distance<=0.5 OR face.distance<=0.5 OR table_thumb.thumbnail IS NOT NULL)";
            }
            else if (hasBody)
            {
                query += " AND (human.distance<=0.5 OR table_thumb.thumbnail IS NOT NULL)";
            }
            else if (hasFace)
            {
                query += " AND (face.distance<=0.5 OR table_thumb.thumbnail IS NOT NULL)";
            }

            if (orderByDesc)
            {
                query += " ORDER BY first_time DESC";
            }
            // Zero means no LIMIT clause.
            if (resultLimit != 0)
            {
                query += string.Format(" LIMIT {0}", resultLimit);
            }

            return query;
        }
    }
}
