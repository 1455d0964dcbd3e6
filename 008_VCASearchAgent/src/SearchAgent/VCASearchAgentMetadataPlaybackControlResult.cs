/*
 * Carries one record from a metadata playback control: raw text that Type marks as project or
 * metadata, its camera and time, and whether it ends the stream.
 */
using System;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Metadata;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Search;
using MELTALIX.Enhancer.SmartSearch;

namespace VCASearchAgent.SearchAgent
{
    public class VCASearchAgentMetadataPlaybackControlResult
    {
        public bool Finished { get; set; }
        public string Metadata { get; set; }
        public JsonType Type { get; set; }
        public Item CameraItem { get; set; }
        public DateTime Time { get; set; }
    }
}
