/*
 * Outcome codes for a database query: success, failure or cancellation.
 */
namespace MELTALIX.Search.Query
{
    public enum DBQueryStatus
    {
        Success = 0,
        Failure = 1,
        Canceled = 3,
    }
}
