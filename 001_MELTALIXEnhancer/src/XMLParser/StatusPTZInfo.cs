/*
 * Holds a single public Status field of type StatusPTZInfoStatus.
 */
namespace MELTALIX.Enhancer.XMLParser
{
    public class StatusPTZInfo
    {
        public StatusPTZInfoStatus Status;
    }
}
