namespace MELTALIX.Search.QueryMessage
{
    /// <summary>
    /// Message ids of the query exchange between the client plug-in and the server plug-in.
    /// </summary>
    public static class QueryMessageId
    {
        public const string QueryRequest = "MELTALIX.Search.QueryRequest";
        public const string QueryResponse = "MELTALIX.Search.QueryResponse";
        public const string VCACapabilityRequest = "MELTALIX.Search.VCACapabilityRequest";
        public const string VCACapabilityResponse = "MELTALIX.Search.VCACapabilityResponse";
    }
}
