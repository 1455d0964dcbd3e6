/*
 * Holds one search hit as plain data and turns it into labelled text for display.
 * GetSearchResultInformation starts with fixed camera and time labels, then parses ObjectAttribute
 * as a JSON object and keeps only a fixed set of attribute names. After that it appends the scores
 * and plate number when they are non-zero. Equality compares values across the data properties,
 * and == and != use the same comparison.
 */
using System.Collections.Generic;
using System;
using System.Windows.Media;
using Newtonsoft.Json;

namespace MELTALIX.Search.WPF.Models
{
    public class SearchResultModel
    {
        public SearchResultModel() { }
        public string CameraID { get; set; }
        public string CameraName { get; set; }
        public string ObjectID { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool SupportReid { get; set; }
        public ImageSource CameraThumbnail { get; set; }
        public string FullContentThumbnail { get; set; }
        public string KeyDetailThumbnail { get; set; }
        public string ObjectTrace { get; set; }
        public string ObjectType { get; set; }
        public string ObjectAttribute { get; set; }
        public string ReidBodyScore { get; set; }
        public string ReidFaceScore { get; set; }
        public string LicensePlateNumber { get; set; }
        /// <summary>
        /// Dictionary.Add throws on a duplicate key; the allowed attribute names never collide with
        /// the fixed labels, and keys parsed from one JSON object are distinct.
        /// </summary>
        public Dictionary<string, string> GetSearchResultInformation()
        {
            Dictionary<string, string> searchResultInformation = new Dictionary<string, string>();
            searchResultInformation.Add("Camera name", CameraName);
            // Uses a 24-hour clock with seconds; end time is formatted the same way.
            searchResultInformation.Add("Begin time", BeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
            searchResultInformation.Add("End time", EndTime.ToString("yyyy-MM-dd HH:mm:ss"));

            if (!string.IsNullOrEmpty(ObjectAttribute))
            {
                List<string> shownAttributeKeys = new List<string>() { "Age", "Gender", "Accessories", "UpperColor", "LowerColor", "Type", "Color" };
                // Newtonsoft maps JSON strings to string, arrays to enumerable tokens, and numbers
                // or booleans to boxed values. A number or boolean therefore fails both checks
                // below and is skipped, while an array such as ["hat","bag"] becomes "hat, bag".
                var parsedAttribute = JsonConvert.DeserializeObject<Dictionary<string,Object>>(ObjectAttribute);
                foreach (KeyValuePair<string, Object> attribute in parsedAttribute)
                {
                    if (!shownAttributeKeys.Contains(attribute.Key)) continue;

                    string stringValue = attribute.Value as string;
                    if (stringValue != null)
                    {
                        searchResultInformation.Add(attribute.Key, stringValue);
                        continue;
                    }

                    if (!(attribute.Value is System.Collections.IEnumerable enumerableValue)) continue;
                    var valueList = new List<string>();
                    foreach (var item in enumerableValue)
                    {
                        valueList.Add(item.ToString());
                    }
                    searchResultInformation.Add(attribute.Key, string.Join(", ", valueList.ToArray()));
                }
            }

            // An empty value or "0" counts as absent, so that row is left out. The same rule
            // applies to the face score and the plate number.
            if (!string.IsNullOrEmpty(ReidBodyScore) && ReidBodyScore != "0")
            {
                searchResultInformation.Add("Body score", ReidBodyScore);
            }
            if (!string.IsNullOrEmpty(ReidFaceScore) && ReidFaceScore != "0")
            {
                searchResultInformation.Add("Face score", ReidFaceScore);
            }
            if (!string.IsNullOrEmpty(LicensePlateNumber) && LicensePlateNumber != "0")
            {
                searchResultInformation.Add("Plate number", LicensePlateNumber);
            }
            return searchResultInformation;
        }
        /// <summary>
        /// Anything that is not a SearchResultModel becomes null and compares as not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as SearchResultModel);
        }

        public bool Equals(SearchResultModel other)
        {
            if (other is null)
            {
                return false;
            }

            // Compares every property except CameraThumbnail, using ordinal string equality, so it
            // treats two null strings as equal.
            return CameraID == other.CameraID &&
                   CameraName == other.CameraName &&
                   ObjectID == other.ObjectID &&
                   BeginTime == other.BeginTime &&
                   EndTime == other.EndTime &&
                   SupportReid == other.SupportReid &&
                   FullContentThumbnail == other.FullContentThumbnail &&
                   KeyDetailThumbnail == other.KeyDetailThumbnail &&
                   ObjectTrace == other.ObjectTrace &&
                   ObjectType == other.ObjectType &&
                   ObjectAttribute == other.ObjectAttribute &&
                   ReidBodyScore == other.ReidBodyScore &&
                   ReidFaceScore == other.ReidFaceScore &&
                   LicensePlateNumber == other.LicensePlateNumber;
        }

        /// <summary>
        /// XORs the hash of each property that Equals compares, with a null property contributing 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (object element in new object[] {
                CameraID, CameraName, ObjectID, BeginTime, EndTime, SupportReid,
                FullContentThumbnail, KeyDetailThumbnail, ObjectTrace, ObjectType, ObjectAttribute, ReidBodyScore, ReidFaceScore, LicensePlateNumber
            })
            {
                hash ^= element != null ? element.GetHashCode() : 0;
            }
            return hash;
        }

        /// <summary>
        /// The reference check comes first, so two nulls count as equal and Equals is never called
        /// on a null.
        /// </summary>
        public static bool operator ==(SearchResultModel a, SearchResultModel b)
        {
            if (ReferenceEquals(a, b)) return true;

            if (a is null || b is null) return false;

            return a.Equals(b);
        }

        public static bool operator !=(SearchResultModel a, SearchResultModel b)
        {
            return !(a == b);
        }
    }
}
