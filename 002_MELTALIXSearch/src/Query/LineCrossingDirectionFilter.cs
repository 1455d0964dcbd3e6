/*
 * Keeps only tracked objects whose trace crosses a configured line in a chosen direction.
 * SetOptions reads the rule type, three scaled points and a direction label from a
 * SearchCriteriaModel and stores them; ApplyFilter then parses each row's obj_trace WKT geometry
 * and asks LineCrossingDirectionHelper for the crossing direction between its first and last
 * coordinates. SetOptions must run first, because ApplyFilter does nothing until both a line and a
 * direction are stored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using MELTALIX.Search.WPF.Models;
using Point = System.Windows.Point;

namespace MELTALIX.Search.Query
{
    /// <summary>
    /// LineCrossingDirectionFilter
    /// </summary>
    public class LineCrossingDirectionFilter : IObjectMetaFilter
    {
        #region Public Properties
        /// <summary>
        /// FilterName
        /// </summary>
        public string FilterName { get { return "LineCrossingDirectionFilter"; } }
        #endregion
        #region Public Methods
        /// <summary>
        /// SetOptions
        /// </summary>
        /// Options = SearchCriteriaModel
        /// <param name="options"></param>
        /// <returns></returns>
        public bool SetOptions(object options)
        {
            // Init setting
            _line = null;
            // Both fields are reset first so a rejected call leaves the filter disabled instead of
            // keeping an earlier rule.
            _direction = LineDirection.Ignored;

            // Set setting
            if (options is SearchCriteriaModel criteria)
            {
                // Check rule type is line crossing
                if (!criteria.RuleType.Equals("Line crossing"))
                {
                    // The rule type comparison is exact and case-sensitive.
                    return false;
                }

                // Check rule points
                if (criteria.RulePoints == null || criteria.RulePoints.ScaledPoints == null || criteria.RulePoints.ScaledPoints.Count < 3)
                {
                    // Three points are needed because the rule takes B, A and C from the first
                    // three entries in that order; any further points are ignored.
                    return false;
                }

                // Set line setting
                _line = new LineCrossingRule
                {
                    B = new Point((double)criteria.RulePoints.ScaledPoints[0][0], (double)criteria.RulePoints.ScaledPoints[0][1]),
                    A = new Point((double)criteria.RulePoints.ScaledPoints[1][0], (double)criteria.RulePoints.ScaledPoints[1][1]),
                    C = new Point((double)criteria.RulePoints.ScaledPoints[2][0], (double)criteria.RulePoints.ScaledPoints[2][1])
                };

                // Set direction
                if (criteria.Direction.Equals("Out → In"))
                {
                    _direction = LineDirection.LeftToRight;
                }
                else if (criteria.Direction.Equals("In → Out"))
                {
                    _direction = LineDirection.RightToLeft;
                }
                else
                {
                    // Any label other than the two exact ones leaves Ignored, yet SetOptions still
                    // returns true, and ApplyFilter then leaves the rows untouched.
                    _direction = LineDirection.Ignored;
                }
                return true;
            }
            // Options of any type other than SearchCriteriaModel are rejected.
            return false;
        }

        /// <summary>
        /// ApplyFilter
        /// </summary>
        /// <param name="inputObjects">The intput objects of Dictionary<string, object> type.</param>
        /// <param name="outputObjects">The output objects of Dictionary<string, object> type.</param>
        /// <returns>
        /// true : Apply filter finished and outputObjects is available.
        /// false : No need for filter and outputObjects is null.
        /// </returns>
        public bool ApplyFilter(List<Dictionary<string, object>> inputObjects, out List<Dictionary<string, object>> outputObjects)
        {
            outputObjects = new List<Dictionary<string, object>>();
            if (_line == null || _direction == LineDirection.Ignored)
            {
                // Returning false tells the caller to keep its own list; DBQueryManager replaces
                // its rows only when this returns true.
                return false;
            }

            for (int trackIndex = 0; trackIndex < inputObjects.Count; trackIndex++)
            {
                Dictionary<string, object> trackObject = inputObjects[trackIndex];
                // Each row must carry an obj_trace string in WKT form, the name QueryDatabase
                // gives to the first column containing obj_trace.
                string trace = (string)trackObject["obj_trace"];
                var wktReader = new WKTReader();
                var g = wktReader.Read(trace);
                // Only the trace's first and last coordinates are passed on, so a track that
                // crosses and comes back is judged by its endpoints alone.
                Point first = new Point(g.Coordinates[0].X, g.Coordinates[0].Y);
                Point last = new Point(g.Coordinates[g.Coordinates.Length - 1].X, g.Coordinates[g.Coordinates.Length - 1].Y);
                if (LineCrossingDirectionHelper.GetCrossDirection(first, last, _line) == _direction)
                {
                    outputObjects.Add(trackObject);
                }
            }
            // True is returned even when no row matches, which hands the caller an empty list.
            return true;
        }
        #endregion
        #region Private Variables
        private LineCrossingRule _line;
        private LineDirection _direction;
        #endregion
    }
}
