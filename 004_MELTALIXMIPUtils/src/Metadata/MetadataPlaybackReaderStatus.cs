/*
 * Lists the states of a metadata playback reader, from uninitialized through reading to each stop
 * reason.
 */
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using VideoOS.Platform.ConfigurationItems;

namespace MELTALIX.MIP.Utils.Metadata
{
    public enum MetadataPlaybackReaderStatus
    {
        NotInitialized,
        NotStarted,
        Reading,
        ReachEndData,
        ReachEndTime,
        IsCancellationRequested
    }
}
