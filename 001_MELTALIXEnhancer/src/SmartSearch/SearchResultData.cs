/*
 * Holds three 64-bit time values for one search result: begin, trigger and end.
 */
namespace MELTALIX.Enhancer.SmartSearch
{
    public struct SearchResultData
    {
        public long BeginTime;
        public long TriggerTime;
        public long EndTime;
    }
}
