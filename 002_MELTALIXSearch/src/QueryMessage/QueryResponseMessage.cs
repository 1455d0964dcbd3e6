/*
 * Result codes for a query request; after None at 0, members number consecutively, so
 * QueryDatabaseCanceled is 8.
 */
namespace MELTALIX.Search.QueryMessage
{
    public enum QueryResponseMessage
    {
        None = 0,
        InvalidRequest,
        InvalidDatabaseName,
        InvalidQueryCommand,
        DatabaseFileNotExist,
        OpenDatabaseFailed,
        QueryDatabaseFailed,
        EmptyQueryResult,
        QueryDatabaseCanceled,
    }
}
