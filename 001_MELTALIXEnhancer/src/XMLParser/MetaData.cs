/*
 * Wraps parsed metadata content around a single MetaDataFrame, which starts null. MetaData.Create
 * returns whatever MetaDataCorrelator.Correlate builds from the content dictionary.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using MELTALIX.Enhancer;
using MELTALIX.Enhancer.Common;

namespace MELTALIX.Enhancer.XMLParser
{
    public class MetaData : VCAContent
    {
        public MetaDataFrame Frame = null;

        public MetaData(string tag, string dateTime) : base( tag, dateTime) {            
        }

        public static MetaData Create(Dictionary<string, object> contentDict)
        {
            return MetaDataCorrelator.Correlate(contentDict);
        }
    }
}
