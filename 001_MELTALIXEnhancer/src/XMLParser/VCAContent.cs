/*
 * Base for every parsed item. It maps the tag string to ContentType, with unknown tags becoming
 * Invalid, and the time string to UTC, with unparsable times becoming DateTime.MinValue.
 */
using System;

namespace MELTALIX.Enhancer.XMLParser
{
	public abstract class VCAContent
	{
		public ContentType Type;
		public DateTime UtcTime;
		public VCAContent(string type, string dateTime)
		{
			Type = GetType(type);
			UtcTime = Utility.GetUTCDateTime(dateTime);
		}
		static ContentType GetType(string type)
		{
			switch (type)
			{
				case "Project":
					return ContentType.Project;
				case "MetaData":
					return ContentType.MetaData;
				case "ObjMeta":
					return ContentType.ObjMeta;
				case "Rule":
					return ContentType.Rule;
				case "Event":
					return ContentType.Event;
				case "Status":
					return ContentType.Status;
				default:
					return ContentType.Invalid;
			}
		}
	}
}
