/*
 * Sorts one XML document into a PluginMetadata. Parse loads the text and requires the UtcTime
 * attribute of the first tt:Frame element. It then reads the first MetaData element as
 * Base64-encoded UTF-8 JSON. If that yields text, the result is typed by tag; otherwise Thumb
 * elements are gathered. Each helper catches its own exceptions and returns null or an empty
 * result, so Parse returns null only for unloadable XML or a missing frame time.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Linq;

namespace MELTALIX.Enhancer.XMLParser
{
    public class XMLParser
    {
        public static PluginMetadata Parse(string xml)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                // Malformed XML ends here with null rather than an exception.
                document.LoadXml(xml);
            }
            catch(Exception)
            {
                return null;
            }

            string xmlUTCTime = ParseXmlUTCTime(document);
            if(string.IsNullOrEmpty(xmlUTCTime))
            {
                //Not found in Frame UTC Time, this XML is invalid.
                return null;
            }

            string xmlMetadataJson = ParseXMLMetadataToJson(document);

            //If fail to parse metadata into json format, take it as thumb
            if (!string.IsNullOrEmpty(xmlMetadataJson))
            {
                // Tags are tried in enum declaration order and the first match wins. The check is
                // a literal substring test, so "Tag":"X" matches but "Tag" : "X" with spaces does
                // not. JSON that matches no tag falls through to Unknown without trying
                // thumbnails.
                foreach (MetaDataJsonTag tag in Enum.GetValues(typeof(MetaDataJsonTag)))
                {
                    var tagName = Enum.GetName(typeof(MetaDataJsonTag), tag);
                    if (xmlMetadataJson.Contains("\"Tag\":\"" + tagName + "\""))
                    {
                        //Handle meta data
                        return new PluginMetadata
                        {
                            XmlUTCTime = xmlUTCTime,
                            XMLType = XMLType.MetaData,
                            JsonRawData = xmlMetadataJson,
                            JsonRawDataTag = tag,
                            Thumbnails = null
                        };
                    }
                }
            }
            else
            {
				Dictionary<string, Dictionary<int, string>> thumbnails = ParseXMLThumb(document);
                if (thumbnails.Count != 0)
				{
                    //Handle thumbnail
                    return new PluginMetadata()
                    {
                        XmlUTCTime = xmlUTCTime,
                        XMLType = XMLType.Thumb,
                        JsonRawData = null,
                        JsonRawDataTag = MetaDataJsonTag.Unknown,
                        Thumbnails = thumbnails
                    };
				}
			}
            //Existing in Frame UTC Time, but neither in Meta Data nor in Thumb, mark this XML as type Unknown.
            return new PluginMetadata(){
                XmlUTCTime = xmlUTCTime,
                XMLType = XMLType.Unknown,
                JsonRawData = null,
                JsonRawDataTag = MetaDataJsonTag.Unknown,
                Thumbnails = null
            };
        }

        public static string ParseXmlUTCTime(XmlDocument document)
        {
            try
            {
                // GetElementsByTagName matches the qualified name, so the prefix must be exactly
                // tt. For a frame without UtcTime, GetNamedItem returns null and the dereference
                // throws, which the catch turns into null.
                XmlNodeList frameNodeList = document.GetElementsByTagName("tt:Frame");
                if(frameNodeList.Count==0)
                {
                    return null;
                }    
                string utcTime = frameNodeList[0].Attributes.GetNamedItem("UtcTime").InnerText;
                if (string.IsNullOrEmpty(utcTime))
                {
                    return null;
                }
                return utcTime;
            }
            catch(Exception)
            {
            }
            return null;
        }

        public static string ParseXMLMetadataToJson(XmlDocument document)
        {
            string xmlMetadataJson = null;
            try
            {
                XmlNodeList metadataNodeList = document.GetElementsByTagName("MetaData");
                if (metadataNodeList.Count == 0)
                {
                    return xmlMetadataJson;
                }
                string xmlMetadataInnerText = metadataNodeList[0].InnerText;
                if (string.IsNullOrEmpty(xmlMetadataInnerText))
                {
                    return xmlMetadataJson;
                }
                // Text that is not valid Base64 throws here and leaves the result null.
                byte[] bytesJsonData = Convert.FromBase64String(xmlMetadataInnerText);
                xmlMetadataJson = Encoding.UTF8.GetString(bytesJsonData);
            }
            catch (Exception)
            {
            }
            return xmlMetadataJson;
        }

		public static Dictionary<string, Dictionary<int, string>> ParseXMLThumb(XmlDocument document)
		{
			Dictionary<string, Dictionary<int, string>> thumbnails = new Dictionary<string, Dictionary<int, string>>();
			try
			{
				XmlNodeList thumbnailNodeList = document.GetElementsByTagName("Thumb");
				if (thumbnailNodeList.Count == 0)
				{
					return thumbnails;
				}

				// A missing or empty index counts as 0. A non-numeric index makes int.Parse throw,
				// which ends the loop and returns the thumbnails gathered so far. Thumbs without
				// oid or text are skipped. For a repeated oid and index the first thumb wins, so
				// two thumbs for one oid with no index keep only the first.
				foreach (XmlNode thumb in thumbnailNodeList)
				{
					int index = 0;
					if (thumb.Attributes?["index"] != null)
					{
						string indexStr = thumb.Attributes.GetNamedItem("index").Value;
						if (!string.IsNullOrEmpty(indexStr))
						{
							index = int.Parse(indexStr);
						}
					}

					if (thumb.Attributes?["oid"] != null)
					{
						string oid = thumb.Attributes.GetNamedItem("oid").Value;
						string thumbData = thumb.InnerText;
						if (!string.IsNullOrEmpty(oid) && !string.IsNullOrEmpty(thumbData))
						{
							if (!thumbnails.ContainsKey(oid))
							{
								thumbnails.Add(oid, new Dictionary<int, string>());
							}
							if (!thumbnails[oid].ContainsKey(index))
							{
								thumbnails[oid].Add(index, thumb.InnerText);
							}
						}
					}
				}

			}
			catch (Exception)
			{
			}

			return thumbnails;
		}
	}
}
