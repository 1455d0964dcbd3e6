namespace MELTALIX.Search.QueryMessage
{
    /// <summary>
    /// One SQL query against the database file Database of camera CameraId; the rows come back in
    /// batches of BatchResultSize (all in one batch when it is 0 or less).
    /// </summary>
    public class QueryRequestData
    {
        public string SessionId { get; set; }
        public string CameraId { get; set; }
        public string Database { get; set; }
        public string Query { get; set; }
        public int BatchResultSize { get; set; }
    }
}
