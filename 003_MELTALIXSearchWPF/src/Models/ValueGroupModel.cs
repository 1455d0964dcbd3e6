/*
 * Holds a list of selected values and the AND or OR that joins them, and renders them as a short
 * readable summary.
 */
using System;
using System.Collections.Generic;

namespace MELTALIX.Search.WPF.Models
{
    public class ValueGroupModel
    {
        public const string AND = "AND";
        public const string OR = "OR";

        public List<string> Values { get; set; }

        public string Combination { get; set; }

        public ValueGroupModel()
        {
            Values = new List<string>();
            // New groups default to AND.
            Combination = AND;
        }

        /// <summary>
        /// Example: Values Red and Blue with AND give "Red and Blue"; an empty list gives "Any".
        /// </summary>
        public string ToSummaryString()
        {
            string summary = "";

            if (Values.Count > 0)
            {
                summary = Values[0];

                for (int i = 1; i < Values.Count; i++)
                {
                    summary += " " + Combination.ToLower() + " " + Values[i];
                }
            }

            return string.IsNullOrEmpty(summary) ? "Any" : summary;
        }
    }
}
