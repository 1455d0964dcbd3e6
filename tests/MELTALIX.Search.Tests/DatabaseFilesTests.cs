using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MELTALIX.Search.CameraSimulator;
using MELTALIX.Search.ObjectDB;
using Xunit;

namespace MELTALIX.Search.Tests
{
    public class DatabaseFilesTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "meltalix-files-" + Guid.NewGuid().ToString("N"));

        private string MakeDatabase(string camera, string name)
        {
            Directory.CreateDirectory(Path.Combine(_root, camera));
            string fullName = Path.Combine(_root, camera, name);
            File.WriteAllText(fullName, "");
            return fullName;
        }

        [Fact]
        public void GetDatabaseNames_GivesOneDatabasePerUtcDayClippedToTheWindow()
        {
            var from = new DateTime(2026, 3, 1, 22, 0, 0, DateTimeKind.Utc);
            var to = new DateTime(2026, 3, 3, 1, 30, 0, DateTimeKind.Utc);

            var databases = DatabaseUtils.GetDatabaseNames(from, to);

            Assert.Equal(new[] { "20260301.db", "20260302.db", "20260303.db" }, databases.Select(d => d.Name));
            Assert.Equal(from, databases[0].StartTime);
            Assert.Equal(new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc), databases[1].StartTime);
            Assert.Equal(new DateTime(2026, 3, 2, 23, 59, 59, 999, DateTimeKind.Utc), databases[1].EndTime);
            Assert.Equal(to, databases[2].EndTime);

            var ranges = DatabaseUtils.DivideTimeRange(databases[2].StartTime, databases[2].EndTime, TimeSpan.FromMinutes(40));
            Assert.Equal(new[] { 0, 40, 80 }, ranges.Select(r => (int)(r.Item1 - databases[2].StartTime).TotalMinutes));
            Assert.Equal(to, ranges.Last().Item2);
        }

        [Fact]
        public void DeleteOldDatabases_DeletesDaysBeforeTheRetentionThatTheCallerAllows()
        {
            string old = MakeDatabase("cam", "20260301.db");
            string oldInUse = MakeDatabase("cam", "20260302.db");
            string recent = MakeDatabase("cam", "20260305.db");
            string other = MakeDatabase("cam", "notes.db");

            DatabaseUtils.DeleteOldDatebases(Path.Combine(_root, "cam"), new DateTime(2026, 3, 4, 12, 0, 0, DateTimeKind.Utc), name => name != oldInUse);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(oldInUse));
            Assert.True(File.Exists(recent));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void DeleteDatabaseFolder_RemovesTheFolderOnlyWhenEveryDatabaseMayGo()
        {
            string kept = MakeDatabase("cam", "20260301.db");
            MakeDatabase("cam", "20260302.db");

            Assert.False(DatabaseUtils.DeleteDatabaseFolder(Path.Combine(_root, "cam"), name => name != kept));
            Assert.Equal(new[] { kept }, Directory.GetFiles(Path.Combine(_root, "cam")));

            Assert.True(DatabaseUtils.DeleteDatabaseFolder(Path.Combine(_root, "cam"), name => true));
            Assert.False(Directory.Exists(Path.Combine(_root, "cam")));
        }

        [Fact]
        public void DeleteOldDatabasesToFreeUpSpace_DeletesOldestFirstOnlyWhileSpaceIsShort()
        {
            string a = MakeDatabase("cam1", "20260302.db");
            string b = MakeDatabase("cam2", "20260301.db");
            var asked = new List<string>();

            DatabaseUtils.DeleteOldDatabasesToFreeUpSpace(_root, 0, name => { asked.Add(name); return true; });
            Assert.Empty(asked);

            DatabaseUtils.DeleteOldDatabasesToFreeUpSpace(_root, 101, name => { asked.Add(name); return true; });
            Assert.Equal(new[] { b, a }, asked);
            Assert.False(File.Exists(a) || File.Exists(b));
        }

        [Fact]
        public void CameraSimulator_HandsOutTheConfiguredPathsInTurn()
        {
            var simulator = new CameraSimulator.CameraSimulator();
            Assert.Equal(string.Empty, simulator.GetNextCameraSimulatorPath());
            Assert.True(simulator.Initialize());

            var paths = Enumerable.Range(0, 3).Select(i => simulator.GetNextCameraSimulatorPath()).ToList();
            Assert.Equal(new[] { "CameraSimulator/Metadata/camera1.xml", "CameraSimulator/Metadata/camera2.xml", "CameraSimulator/Metadata/camera1.xml" }, paths);

            simulator.ConfigFileName = "missing.json";
            Assert.False(simulator.Initialize());
            Assert.False(simulator.IsInitialized);
        }

        public void Dispose()
        {
            try { Directory.Delete(_root, true); } catch (Exception) { }
        }
    }
}
