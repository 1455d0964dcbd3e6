/*
 * Turns the entry dictionaries produced by Acromantula into typed VCAContent objects. Both
 * constructors keep the raw JSON and send each entry, in order, through Correlate. Correlate picks
 * a factory by the entry's "Tag" value and keeps only non-null results. IsValid reports whether at
 * least one entry survived.
 */
using System.Collections.Generic;
using MELTALIX.Enhancer.XMLParser;

namespace MELTALIX.Enhancer.XMLParser
{
	public class Hagrid
	{
		public string JsonRawData = string.Empty;
		public List<VCAContent> Events = new List<VCAContent>();

		public Hagrid(string xml)
		{
			Acromantula acromantula = new Acromantula(xml);
			// When Acromantula is not valid, JsonRawData stays empty and Events stays empty, so
			// IsValid returns false.
			if (acromantula.IsValid())
			{
				JsonRawData = acromantula.JsonRawData;
				acromantula.Events.ForEach(Correlate);
			}
		}

		public Hagrid(PluginMetadata content)
        {
			Acromantula acromantula = new Acromantula(content);
			if (acromantula.IsValid())
			{
				JsonRawData = acromantula.JsonRawData;
				acromantula.Events.ForEach(Correlate);
			}
		}

		public bool IsValid()
		{
			return Events.Count != 0;
		}

		void Correlate(Dictionary<string, object> dict)
		{
			object tagObj;
			// Entries with no Tag, or with a Tag outside the six listed, are skipped.
			if (!dict.TryGetValue("Tag", out tagObj))
			{
				return;
			}
			string tag = tagObj.ToString();
			switch (tag)
			{
				case "Project":
					this.CorrelateProject(dict);
					break;
				case "MetaData":
					this.CorrelateMetadata(dict);
					break;
				case "ObjMeta":
					this.CorrelateObjectMetadata(dict);
					break;
				case "Rule":
					this.CorrelateRule(dict);
					break;
				case "Event":
					this.CorrelateEvent(dict);
					break;
				case "Status":
					this.CorrelateStatus(dict);
					break;
			}
		}

		/// <summary>
		/// Each Correlate* method follows this pattern: a factory that returns null drops the
		/// entry.
		/// </summary>
		void CorrelateEvent(Dictionary<string, object> dict)
		{
			var events = Event.Create(dict);
			if (events != null)
			{
				Events.Add(events);
			}
		}

		void CorrelateMetadata(Dictionary<string, object> dict)
		{
			var metadata = MetaData.Create(dict);
			if (metadata != null)
			{
				Events.Add(metadata);
			}
		}

		void CorrelateObjectMetadata(Dictionary<string, object> dict)
		{
			var objMeta = ObjMeta.Create(dict);
			if (objMeta != null)
			{
				Events.Add(objMeta);
			}
		}

		void CorrelateProject(Dictionary<string, object> dict)
		{
			var project = Project.Create(dict);
			if (project != null)
			{
				Events.Add(project);
			}
		}

		void CorrelateRule(Dictionary<string, object> dict)
		{
			var rule = Rule.Create(dict);
			if (rule != null)
			{
				Events.Add(rule);
			}
		}

		void CorrelateStatus(Dictionary<string, object> dict)
		{
			var status = Status.Create(dict);
			if (status != null)
			{
				Events.Add(status);
			}
		}
	}
}
