/*
 * Stores one camera's object metadata in that camera's daily SQLite file, through a single
 * connection that DatabaseFullName and the SQLite wrapper hold together under _lock.
 * CreateTodayDatabase must succeed before InsertObjectMetadata can write anything. It also
 * switches to the new file once the UTC day changes. InsertObjectMetadata parses the JSON into
 * ObjMeta events outside the lock. Under the lock it then writes trace rows, then thumbnail rows,
 * then feature rows, and stops at the first step that fails.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MELTALIX.Enhancer.XMLParser;

namespace MELTALIX.Search.ObjectDB
{
    /// <summary>
    /// Keeps one camera's daily database open under DatabaseRootFolderPath/CameraInfo.Id and stores
    /// the camera's object metadata in it: ObjectTrace rows, Thumbnail rows and the body/face
    /// feature rows found in the thumbnails.
    /// </summary>
    public class ObjectMetaDBHandler
    {
        /// <summary>
        /// GetDatabaseFolder combines these two, so both must be set before GetDatabaseFolder or
        /// CreateTodayDatabase is called.
        /// </summary>
        public string DatabaseRootFolderPath { get; set; }
        public CameraInfo CameraInfo { get; set; }
        /// <summary>
        /// May stay null; Print then drops the message.
        /// </summary>
        public Action<string> PrintMessage { get; set; }

        /// <summary>
        /// Full name of the open database, empty when none is open.
        /// </summary>
        public string DatabaseFullName { get; private set; } = string.Empty;

        public string GetDatabaseFolder()
        {
            return Path.Combine(DatabaseRootFolderPath, CameraInfo.Id);
        }

        public bool IsDatabaseConnected(string databaseFullName)
        {
            lock (_lock)
            {
                // True only while a connection is open and its file name matches, ignoring case.
                // CreateTodayDatabase calls this while already holding _lock, which works because
                // C# locks are reentrant on the same thread.
                return _connectionHandler.Connection != null && string.Equals(DatabaseFullName, databaseFullName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Opens today's (UTC) database, creating the file and its schema when missing; the database
        /// of an earlier day is closed first.
        /// </summary>
        public bool CreateTodayDatabase()
        {
            // The name comes from DateTime.UtcNow, so the first call after UTC midnight no longer
            // matches the open file and switches to the new day.
            string databaseFullName = Path.Combine(GetDatabaseFolder(), DatabaseUtils.GetDatabaseName(DateTime.UtcNow));
            lock (_lock)
            {
                // If the open file has vanished from disk, the method does not return early but
                // falls through and opens the file again.
                if (IsDatabaseConnected(databaseFullName) && File.Exists(databaseFullName))
                    return true;

                // Any other open database is closed first, so a handler never holds more than one
                // connection.
                CloseDatabaseConnection();
                try
                {
                    Directory.CreateDirectory(GetDatabaseFolder());
                }
                catch (Exception ex)
                {
                    Print("[DB] cannot create folder " + GetDatabaseFolder() + ": " + ex.Message);
                    return false;
                }

                // The name is set before OpenDB and cleared again if opening fails, so it never
                // names a database that is not open.
                DatabaseFullName = databaseFullName;
                if (!_connectionHandler.OpenDB(databaseFullName))
                {
                    Print("[DB] cannot open " + databaseFullName);
                    DatabaseFullName = string.Empty;
                    return false;
                }

                // A file with no tables is new and gets the full schema; any existing file has its
                // schema upgraded instead.
                bool schemaReady = DBSchemaManager.GetTableCount(_connectionHandler.Connection) == 0
                    ? DBSchemaManager.CreateDatabaseSchema(_connectionHandler.Connection)
                    : DBSchemaManager.UpgradeDatabaseSchema(_connectionHandler.Connection);
                if (!schemaReady)
                {
                    Print("[DB] cannot create the schema of " + databaseFullName);
                    // Closing also clears DatabaseFullName, so the next CreateTodayDatabase call
                    // retries from the start.
                    CloseDatabaseConnection();
                    return false;
                }

                Print("[DB] opened " + databaseFullName);
                return true;
            }
        }

        public void CloseDatabaseConnection()
        {
            lock (_lock)
            {
                _connectionHandler.CloseDB();
                DatabaseFullName = string.Empty;
            }
        }

        /// <summary>
        /// Stores the camera's object metadata answer (ObjMeta JSON: {"Tag":"ObjMeta","ObjectMetaInfo":[...]})
        /// in the open database. False when no database is open, the JSON holds no object or a write fails.
        /// </summary>
        public bool InsertObjectMetadata(string cameraId, string objectMetadata)
        {
            List<ObjMeta> objMetas;
            try
            {
                // Parsing happens before the lock is taken. Events whose ObjectMetaInfo is null
                // are dropped here.
                objMetas = new Hagrid(new PluginMetadata
                {
                    XMLType = XMLType.MetaData,
                    JsonRawDataTag = MetaDataJsonTag.ObjMeta,
                    JsonRawData = objectMetadata,
                    XmlUTCTime = DateTime.UtcNow.ToString("o")
                }).Events.OfType<ObjMeta>().Where(objMeta => objMeta.ObjectMetaInfo != null).ToList();
            }
            catch (Exception ex)
            {
                Print("[DB] cannot parse the object metadata of camera " + cameraId + ": " + ex.Message);
                return false;
            }

            // Objects from every event are flattened into one list, skipping events whose Objects
            // list is null.
            var objects = objMetas.Where(objMeta => objMeta.ObjectMetaInfo.Objects != null).SelectMany(objMeta => objMeta.ObjectMetaInfo.Objects).ToList();
            // Thumbnail rows come from two sources: objects that carry a non-empty Thumbnail, and
            // each event's separate Thumbnails list.
            var thumbnails = objects.Where(obj => !string.IsNullOrEmpty(obj.Thumbnail))
                .Select(obj => new ThumbnailTableData { ID = obj.ID, CameraID = cameraId, Thumbnail = obj.Thumbnail }).ToList();
            thumbnails.AddRange(objMetas.Where(objMeta => objMeta.ObjectMetaInfo.Thumbnails != null).SelectMany(objMeta => objMeta.ObjectMetaInfo.Thumbnails)
                .Select(thumb => new ThumbnailTableData { ID = thumb.ID, CameraID = cameraId, Thumbnail = thumb.Thumbnail }));
            // With nothing to store, the method returns false without taking the lock or touching
            // the database.
            if (objects.Count == 0 && thumbnails.Count == 0)
                return false;

            lock (_lock)
            {
                if (_connectionHandler.Connection == null)
                {
                    Print("[DB] no open database for camera " + cameraId);
                    return false;
                }

                if (objects.Count != 0)
                {
                    var traces = objects.Select(obj => new ObjectTraceTableData
                    {
                        ID = obj.ID,
                        CameraID = cameraId,
                        ObjectType = obj.Type,
                        ObjectAttribute = obj.Attribute,
                        ObjectTrace = obj.Trace,
                        Thumbnail = obj.Thumbnail,
                        FirstTime = obj.FirstTime,
                        LastTime = obj.LastTime
                    }).ToList();
                    // All rows go into one command: the first row's insert command plus an
                    // appended value part for every other row. For example, three traces give one
                    // InsertDataCommand followed by two appended parts. Indexing traces[0] is safe
                    // because objects is not empty here.
                    string command = ObjectTraceTableSQLCommands.InsertDataCommand(traces[0]) +
                        string.Concat(traces.Skip(1).Select(ObjectTraceTableSQLCommands.InsertDataCommandAppendValue));
                    // A failure here returns before any thumbnails or features are written. A
                    // thumbnail failure below leaves the already-stored traces in place.
                    if (!_connectionHandler.ExecuteTransaction(command))
                    {
                        Print("[DB] cannot insert object traces of camera " + cameraId);
                        return false;
                    }
                }

                if (thumbnails.Count != 0)
                {
                    string command = ThumbnailTableSQLCommands.InsertDataCommand(thumbnails[0]) +
                        string.Concat(thumbnails.Skip(1).Select(ThumbnailTableSQLCommands.InsertDataCommandAppendValue));
                    if (!_connectionHandler.ExecuteTransaction(command))
                    {
                        Print("[DB] cannot insert thumbnails of camera " + cameraId);
                        return false;
                    }
                }

                // Feature rows come only from objects' own thumbnails, never from the separate
                // Thumbnails list. The call still runs inside the lock.
                return InsertFeatures(objects);
            }
        }

        /// <summary>
        /// All feature rows of one call share a single transaction, so any exception rolls back
        /// every feature row of that call. Trace and thumbnail rows committed earlier are kept.
        /// </summary>
        private bool InsertFeatures(List<MetaDataObjectDatabase> objects)
        {
            var connection = _connectionHandler.Connection;
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (var obj in objects.Where(o => !string.IsNullOrEmpty(o.Thumbnail)))
                    {
                        var columnData = ThumbnailTableSQLCommands.CorrelateThumbnailColumnData(obj.Thumbnail);
                        // Body features go to the human table and face features to the face table.
                        // One object can therefore add zero, one or two rows, and null or empty
                        // lists add none.
                        if (columnData.ObjectFeature != null && columnData.ObjectFeature.Count != 0)
                            InsertFeature(connection, FeatureHumanTableSQLCommands.PrepareInsertDataCommand, obj, columnData.ObjectFeature);
                        if (columnData.FaceFeature != null && columnData.FaceFeature.Count != 0)
                            InsertFeature(connection, FeatureFaceTableSQLCommands.PrepareInsertDataCommand, obj, columnData.FaceFeature);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    Print("[DB] cannot insert features: " + ex.Message);
                    transaction.Rollback();
                    return false;
                }
            }
            return true;
        }

        private static void InsertFeature(SQLiteConnection connection, Action<SQLiteCommand, object> prepare, MetaDataObjectDatabase obj, List<double> feature)
        {
            using (var command = connection.CreateCommand())
            {
                // Each double is narrowed to float, keeping only about seven significant digits.
                // The feature row takes its ID and time range from the object.
                prepare(command, new FeatureTableData { ID = obj.ID, Feature = feature.Select(f => (float)f).ToList(), FirstTime = obj.FirstTime, LastTime = obj.LastTime });
                command.ExecuteNonQuery();
            }
        }

        private void Print(string message)
        {
            PrintMessage?.Invoke(message);
        }

        private readonly SQLConnectionHandler _connectionHandler = new SQLConnectionHandler();
        /// <summary>
        /// Guards both _connectionHandler and DatabaseFullName; every public member that reads or
        /// changes them takes this lock.
        /// </summary>
        private readonly object _lock = new object();
    }
}
