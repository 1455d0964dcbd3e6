/*
 * Builds a Status from an entry dictionary. Tag and UtcTime feed the constructor, and an optional
 * PTZInfo dictionary becomes a StatusPTZInfo.
 */
using System;
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
	class StatusCorrelator
	{
		public static Status Correlate(Dictionary<string, object> contentDict)
		{
			// The dynamic casts choose the constructor at run time from the stored types. A
			// missing Tag or UtcTime key throws KeyNotFoundException.
			Status status = new Status((dynamic)contentDict["Tag"], (dynamic)contentDict["UtcTime"]);
			status.PTZInfo = CorrelateObjectPTZInfo(contentDict);
			return status;
		}
		static StatusPTZInfoStatus GetPTZInfoStatus(String type)
		{
			// Unknown or empty text, including a missing Status key, maps to Sleep.
			switch (type)
			{
				case "Sleep":
					return StatusPTZInfoStatus.Sleep;
				case "Waiting":
					return StatusPTZInfoStatus.Waiting;
				case "Tracking":
					return StatusPTZInfoStatus.Tracking;
				default:
					return StatusPTZInfoStatus.Sleep;
			}
		}
		static StatusPTZInfo CorrelateObjectPTZInfo(Dictionary<string, object> objectDict)
		{
			StatusPTZInfo info = null;
			object infoObj;
			// Returns null when PTZInfo is absent or not a string-keyed dictionary.
			if (objectDict.TryGetValue("PTZInfo", out infoObj))
			{
				Dictionary<string, object> infoDict = infoObj as Dictionary<string, object>;
				if (infoDict != null)
				{
					info = new StatusPTZInfo()
					{
						Status = GetPTZInfoStatus(Utility.GetString("Status", infoDict))
					};
				}
			}
			return info;
		}
	}
}
