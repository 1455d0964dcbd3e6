/*
 * Re-identification filter of the deep search. SetOptions finds the body and face features of the
 * reference person (ReidSearchCriteria: camera and object id; an object id is its time in epoch
 * ms, so it names the database of that day). ApplyFilter scores the candidates of one query by
 * those features with PeopleReidQueryCommand and keeps those within its distance (score >= 0.5),
 * each with its "human_score" / "face_score".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.QueryMessage;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// PeopleReidFilter
    /// </summary>
    public class PeopleReidFilter : IObjectMetaFilter
    {
        #region Public Properties
        /// <summary>
        /// FilterName
        /// </summary>
        public string FilterName { get { return "PeopleReidFilter"; } }

        /// <summary>
        /// The least score kept (1 - the cosine distance of PeopleReidQueryCommand).
        /// </summary>
        public const double MinimumScore = 0.5;
        #endregion
        #region Public Methods
        public PeopleReidFilter(IQueryRequestDataHandler queryRequestDataHandler)
        {
            _handler = queryRequestDataHandler;
        }

        /// <summary>
        /// SetOptions
        /// </summary>
        /// Options = SearchCriteriaModel
        /// <param name="options"></param>
        /// <returns>true when the reference object and its features are found.</returns>
        public bool SetOptions(object options)
        {
            _bodyFeature = null;
            _faceFeature = null;
            if (!(options is SearchCriteriaModel criteria) || !criteria.IsReidSearch || criteria.ReidSearchCriteria == null)
            {
                return false;
            }
            if (!long.TryParse(criteria.ReidSearchCriteria.ObjectID, out long objectId))
            {
                return false;
            }

            var objectTime = DateTimeOffset.FromUnixTimeMilliseconds(objectId).LocalDateTime;
            foreach (var db in DatabaseUtils.GetDatabaseNames(objectTime, objectTime))
            {
                var request = new QueryRequestData
                {
                    CameraId = criteria.ReidSearchCriteria.CameraID,
                    Database = db.Name,
                    Query = ObjectMetaDBQueryCommands.FindFeatureQueryCommand(objectId)
                };
                if (_handler.QueryDatabase(request, out var rows) == QueryResponseMessage.None &&
                    ObjectMetaDBQueryCommands.TryGetFeatures(rows[0], out _bodyFeature, out _faceFeature))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ApplyFilter
        /// </summary>
        /// <param name="inputObjects">The rows of one camera's query.</param>
        /// <param name="outputObjects">The rows scored at least MinimumScore, with their scores.</param>
        /// <returns>
        /// true : Apply filter finished and outputObjects is available.
        /// false : No need for filter (no reference features).
        /// </returns>
        public bool ApplyFilter(List<Dictionary<string, object>> inputObjects, out List<Dictionary<string, object>> outputObjects)
        {
            outputObjects = new List<Dictionary<string, object>>();
            if (_bodyFeature == null && _faceFeature == null)
            {
                return false;
            }

            foreach (var cameraObjects in inputObjects.GroupBy(row => row["camid"] as string))
            {
                var from = DateTimeOffset.FromUnixTimeMilliseconds(cameraObjects.Min(row => Convert.ToInt64(row["first_time"]))).LocalDateTime;
                var to = DateTimeOffset.FromUnixTimeMilliseconds(cameraObjects.Max(row => Convert.ToInt64(row["last_time"]))).LocalDateTime;

                // Scores of the candidates, by object id
                var scores = new Dictionary<long, Dictionary<string, object>>();
                foreach (var db in DatabaseUtils.GetDatabaseNames(from, to))
                {
                    var request = new QueryRequestData
                    {
                        CameraId = cameraObjects.Key,
                        Database = db.Name,
                        Query = ObjectMetaDBQueryCommands.PeopleReidQueryCommand(db.StartTime, db.EndTime, _bodyFeature, _faceFeature)
                    };
                    if (_handler.QueryDatabase(request, out var rows) == QueryResponseMessage.None)
                    {
                        rows.ForEach(row => scores[Convert.ToInt64(row["oid"])] = row);
                    }
                }

                foreach (var row in cameraObjects)
                {
                    if (scores.TryGetValue(Convert.ToInt64(row["oid"]), out var scored) &&
                        (Score(scored, "human_score") >= MinimumScore || Score(scored, "face_score") >= MinimumScore))
                    {
                        var output = new Dictionary<string, object>(row);
                        output["human_score"] = Score(scored, "human_score");
                        output["face_score"] = Score(scored, "face_score");
                        outputObjects.Add(output);
                    }
                }
            }
            return true;
        }
        #endregion
        #region Private Methods
        private static double Score(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out object value) && value != null && value != DBNull.Value ? Convert.ToDouble(value) : 0;
        }
        #endregion
        #region Private Variables
        private readonly IQueryRequestDataHandler _handler;
        private List<float> _bodyFeature;
        private List<float> _faceFeature;
        #endregion
    }
}
