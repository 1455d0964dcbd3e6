/*
 * Typed lookups over parsed entry dictionaries that do not throw on a missing key. A missing or
 * wrongly typed value yields null, 0, "", false or DateTime.MinValue, and point lists are rebuilt
 * from {x, y} dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Enhancer.XMLParser
{
	class Utility
	{
		public static int? GetNullableInteger(string key, Dictionary<string, object> dict)
		{
			object obj; 
			// The is-int test matches only a boxed Int32, so a long or double value counts as
			// absent.
			if (dict.TryGetValue(key, out obj) && obj is int)
			{
				return (int)obj;
			}
			return null;
		}

		public static int GetInteger(string key, Dictionary<string, object> dict)
		{
			object obj;
			if (dict.TryGetValue(key, out obj) && obj is int)
			{
				return (int)obj;
			}
			return 0;
		}

		public static string GetString(string key, Dictionary<string, object> dict)
		{
			object obj;
			if (dict.TryGetValue(key, out obj))
			{
				string str = obj as string;
				if (str != null)
				{
					return str;
				}
			}
			return "";
		}

		public static bool GetBool(string key, Dictionary<string, object> dict)
		{
			object obj;
			if (dict.TryGetValue(key, out obj) && obj is bool)
			{
				return (bool)obj;
			}
			return false;
		}

		/// <summary>
		/// Returns null unless the value is an IList. Items that are not dictionaries are skipped
		/// and missing coordinates become 0, so [{x:3}] gives one point (3, 0).
		/// </summary>
		public static List<Point> GetField(object fieldObj)
		{
			List<Point> field = null;
			var fieldList = fieldObj as IList;
			if (fieldList != null)
			{
				field = new List<Point>();
				foreach (var pointObj in fieldList)
				{
					var pointDict = pointObj as Dictionary<string, object>;
					if (pointDict != null)
					{
						Point point = new Point()
						{
							X = Utility.GetInteger("x", pointDict),
							Y = Utility.GetInteger("y", pointDict)
						};
						field.Add(point);
					}
				}
			}
			return field;
		}

		public static List<Point> GetField(string key, Dictionary<string, object> ruleContent)
		{
			List<Point> field = null;
			object polyObj;
			if (ruleContent.TryGetValue(key, out polyObj))
			{
				field = GetField(polyObj);
			}
			return field;
		}

		public static List<List<Point>> GetFields(string key, Dictionary<string, object> ruleContent)
		{
			List<List<Point>> fields = null;
			object polylineObj;
			if (ruleContent.TryGetValue(key, out polylineObj))
			{
				var polylineList = polylineObj as IList;
				// Returns null for a missing key, a non-list or an empty list. Inner entries that
				// are not lists are dropped.
				if (polylineList != null && polylineList.Count != 0)
				{
					fields = new List<List<Point>>();
					foreach (var polyObj in polylineList)
					{
						List<Point> field = GetField(polyObj);
						if (field != null)
						{
							fields.Add(field);
						}
					}
				}
			}
			return fields;
		}

		public static DateTime GetUTCDateTime(string dateTime)
		{
			DateTime dt;
			// Parsing uses the current culture. A string without an offset is taken as local time
			// before conversion to UTC, and unparsable text returns DateTime.MinValue.
			if (DateTime.TryParse(dateTime, out dt))
			{
				return dt.ToUniversalTime();
			}
			return DateTime.MinValue;
		}

		public static DateTime GetUTCDateTime(string key, Dictionary<string, object> dict)
		{
			return GetUTCDateTime(GetString(key,dict));
		}
	}
}
