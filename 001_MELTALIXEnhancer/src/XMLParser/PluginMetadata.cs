/*
 * Result of XMLParser.Parse: the frame UTC time plus either tagged raw JSON or thumbnails keyed by
 * oid, then index.
 */
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
    public class PluginMetadata
    {
		public XMLType XMLType;
		public string JsonRawData;
		public MetaDataJsonTag JsonRawDataTag;
		public Dictionary<string, Dictionary<int, string>> Thumbnails;
		public string XmlUTCTime = string.Empty;
    }
}
