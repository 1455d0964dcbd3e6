namespace MELTALIX.Search.ObjectDB
{
    /// <summary>
    /// One ObjectTrace row: ObjectTrace is the trace WKT (Z = time in epoch ms), times are epoch ms.
    /// </summary>
    public class ObjectTraceTableData
    {
        public long ID;
        public string CameraID;
        public string ObjectType;
        public string ObjectAttribute;
        public string ObjectTrace;
        public string Thumbnail;
        public long FirstTime;
        public long LastTime;
    }

    public class CameraInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// A daily database file name and the part of a searched time window it covers.
    /// </summary>
    public class DatabaseInfo
    {
        public string Name { get; set; }
        public System.DateTime StartTime { get; set; }
        public System.DateTime EndTime { get; set; }
    }
}
