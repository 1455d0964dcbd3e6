using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MELTALIX.Search.ObjectDB
{
    /// <summary>
    /// Daily database files: one per camera and UTC day, named yyyyMMdd.db in the camera's folder
    /// under the database root folder.
    /// </summary>
    public static class DatabaseUtils
    {
        public const string DatabaseExtension = ".db";
        private const string DateFormat = "yyyyMMdd";

        public static string GetDatabaseName(DateTime time)
        {
            return time.ToUniversalTime().ToString(DateFormat, CultureInfo.InvariantCulture) + DatabaseExtension;
        }

        /// <summary>
        /// The UTC day a database name stands for, or null when the name is not a database name.
        /// </summary>
        public static DateTime? GetDatabaseDay(string databaseFullName)
        {
            if (Path.GetExtension(databaseFullName) == DatabaseExtension &&
                DateTime.TryParseExact(Path.GetFileNameWithoutExtension(databaseFullName), DateFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime day))
                return day;
            return null;
        }

        /// <summary>
        /// One DatabaseInfo per UTC day touched by [from, to], its times clipped to the window.
        /// </summary>
        public static List<DatabaseInfo> GetDatabaseNames(DateTime from, DateTime to)
        {
            var databases = new List<DatabaseInfo>();
            DateTime start = from.ToUniversalTime(), end = to.ToUniversalTime();
            for (DateTime day = start.Date; day <= end; day = day.AddDays(1))
            {
                databases.Add(new DatabaseInfo
                {
                    Name = GetDatabaseName(day),
                    StartTime = day > start ? day : start,
                    EndTime = day.AddDays(1).AddMilliseconds(-1) < end ? day.AddDays(1).AddMilliseconds(-1) : end
                });
            }
            return databases;
        }

        /// <summary>
        /// Consecutive ranges of the given length from start to end, the last one cut at end.
        /// </summary>
        public static List<Tuple<DateTime, DateTime>> DivideTimeRange(DateTime start, DateTime end, TimeSpan span)
        {
            var ranges = new List<Tuple<DateTime, DateTime>>();
            for (DateTime rangeStart = start; rangeStart <= end; rangeStart += span)
            {
                DateTime rangeEnd = rangeStart + span < end ? rangeStart + span : end;
                ranges.Add(Tuple.Create(rangeStart, rangeEnd));
                if (rangeEnd == end)
                    break;
            }
            return ranges;
        }

        /// <summary>
        /// Deletes the folder's databases that shouldDeleteDatabase allows, then the folder once none is
        /// left. True when the folder is gone.
        /// </summary>
        public static bool DeleteDatabaseFolder(string databaseFolder, Func<string, bool> shouldDeleteDatabase)
        {
            if (!Directory.Exists(databaseFolder))
                return true;

            foreach (var databaseFullName in GetDatabaseFiles(databaseFolder))
                DeleteDatabase(databaseFullName, shouldDeleteDatabase);

            if (GetDatabaseFiles(databaseFolder).Any())
                return false;

            try
            {
                Directory.Delete(databaseFolder, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the folder's databases whose day ended before createTime.
        /// </summary>
        public static void DeleteOldDatabases(string databaseFolder, DateTime createTime, Func<string, bool> shouldDeleteDatabase)
        {
            if (!Directory.Exists(databaseFolder))
                return;

            foreach (var databaseFullName in GetDatabaseFiles(databaseFolder))
            {
                if (GetDatabaseDay(databaseFullName).Value.AddDays(1) <= createTime.ToUniversalTime())
                    DeleteDatabase(databaseFullName, shouldDeleteDatabase);
            }
        }

        /// <summary>
        /// Deletes databases of all camera folders, oldest day first, while the free space of the drive
        /// holding the root folder is below keepFreeSpacePercentage.
        /// </summary>
        public static void DeleteOldDatabasesToFreeUpSpace(string rootFolder, double keepFreeSpacePercentage, Func<string, bool> shouldDeleteDatabase)
        {
            if (!Directory.Exists(rootFolder))
                return;

            var databases = Directory.GetDirectories(rootFolder).SelectMany(GetDatabaseFiles)
                .OrderBy(name => GetDatabaseDay(name).Value).ToList();
            foreach (var databaseFullName in databases)
            {
                if (GetFreeSpacePercentage(rootFolder) >= keepFreeSpacePercentage)
                    return;
                DeleteDatabase(databaseFullName, shouldDeleteDatabase);
            }
        }

        /// <summary>
        /// Free space of the drive holding the path, in percent of its size.
        /// </summary>
        public static double GetFreeSpacePercentage(string path)
        {
            try
            {
                string fullPath = Path.GetFullPath(path);
                var drive = DriveInfo.GetDrives().Where(d => d.IsReady && fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
                if (drive != null && drive.TotalSize > 0)
                    return drive.AvailableFreeSpace * 100.0 / drive.TotalSize;
            }
            catch (Exception)
            {
            }
            return 100;
        }

        private static IEnumerable<string> GetDatabaseFiles(string databaseFolder)
        {
            return Directory.GetFiles(databaseFolder, "*" + DatabaseExtension).Where(name => GetDatabaseDay(name) != null);
        }

        private static void DeleteDatabase(string databaseFullName, Func<string, bool> shouldDeleteDatabase)
        {
            if (!shouldDeleteDatabase(databaseFullName))
                return;
            try
            {
                File.Delete(databaseFullName);
            }
            catch (Exception)
            {
            }
        }
    }
}
