/*
 * Routes a parsed message to the frame-based correlator when it has a "Frame" entry. Without that
 * entry the result is null.
 */
using System;
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
    class MetaDataCorrelator
    {
        public static MetaData Correlate(Dictionary<string, Object> contentDict)
        {
            MetaData metaData = null;

            Object frameObject;
            if (contentDict.TryGetValue("Frame", out frameObject))
            {
                metaData = MetaDataFrameBasedCorrelator.Correlate(contentDict);
            }

            return metaData;
        }
    }
}
