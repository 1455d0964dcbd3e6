/*
 * Tests that ObjectMetaDBHandler only inserts metadata once today's database exists, and that
 * SQLConnectionHandler acts on the file it opened last. Each instance uses its own temporary root,
 * and Dispose closes the handler's connection before removing that root.
 */
using System;
using System.IO;
using MELTALIX.Search.ObjectDB;
using Xunit;

namespace MELTALIX.Search.Tests
{
    public class ObjectMetaDBHandlerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "meltalix-handler-" + Guid.NewGuid().ToString("N"));
        private readonly ObjectMetaDBHandler _handler;

        public ObjectMetaDBHandlerTests()
        {
            _handler = new ObjectMetaDBHandler { DatabaseRootFolderPath = _root, CameraInfo = new CameraInfo { Name = "Camera 2", Id = "cam-2" } };
        }

        [Fact]
        public void InsertObjectMetadata_FailsWithoutDatabaseOrObjects()
        {
            string oneObject = "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[{\"ID\":\"7\",\"Type\":\"Human\"}]}";
            // No database has been created yet, so even well-formed metadata for one object is
            // rejected.
            Assert.False(_handler.InsertObjectMetadata("cam-2", oneObject));

            Assert.True(_handler.CreateTodayDatabase());
            // Once the database exists, an empty ObjectMetaInfo list and text that is not JSON
            // both return false.
            Assert.False(_handler.InsertObjectMetadata("cam-2", "{\"Tag\":\"ObjMeta\",\"ObjectMetaInfo\":[]}"));
            Assert.False(_handler.InsertObjectMetadata("cam-2", "not json"));
            Assert.True(_handler.InsertObjectMetadata("cam-2", oneObject));
        }

        [Fact]
        public void OpenDB_OfAnotherDatabase_OpensAndDeletesThatOne()
        {
            Directory.CreateDirectory(_root);
            string first = Path.Combine(_root, "first.db"), second = Path.Combine(_root, "second.db");
            var connection = new SQLConnectionHandler();
            Assert.True(connection.OpenDB(first));
            // Opening a second file without closing the first switches the connection to it and
            // creates that file.
            Assert.True(connection.OpenDB(second));
            Assert.True(File.Exists(second));

            // DeleteDB removes only the file opened last; first.db stays on disk.
            Assert.True(connection.DeleteDB());
            Assert.False(File.Exists(second));
            Assert.True(File.Exists(first));
        }

        public void Dispose()
        {
            _handler.CloseDatabaseConnection();
            try { Directory.Delete(_root, true); } catch (Exception) { }
        }
    }
}
