/*
 * A VCAContent subtype carrying object metadata, whose factory method delegates construction from
 * a content dictionary to ObjMetaCorrelator.
 */
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
    public class ObjMeta : VCAContent
    {
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public MetaDataObjectMetaInfo ObjectMetaInfo;

        public ObjMeta(string tag, string dateTime) : base(tag, dateTime)
        {

        }

        public static ObjMeta Create(Dictionary<string, object> contentDict)
        {
            return ObjMetaCorrelator.Correlate(contentDict);
        }
    }
}
