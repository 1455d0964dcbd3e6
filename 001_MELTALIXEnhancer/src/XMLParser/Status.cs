/*
 * Status content that carries PTZ information and is built from a parsed key-value dictionary by a
 * correlator.
 */
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
    public class Status : VCAContent
    {
        /// <summary>
        /// The constructor does not set this field, so it stays null unless assigned afterwards.
        /// </summary>
        public StatusPTZInfo PTZInfo;

        public Status(string type, string dateTime) : base(type, dateTime)
        {
        }

        public static Status Create(Dictionary<string, object> contentDict)
        {
            return StatusCorrelator.Correlate(contentDict);
        }
    }
}
