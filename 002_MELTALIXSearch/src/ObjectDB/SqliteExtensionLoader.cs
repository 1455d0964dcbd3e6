/*
 * Loads native SQLite extensions from an x64 or x86 folder next to the executing assembly, chosen
 * by process bitness. Load first prepends that folder to the process Path, only once and under a
 * lock. It then loads each listed DLL into the given connection and returns false at the first one
 * that fails.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;

namespace MELTALIX.Search.ObjectDB
{
    public class SqliteExtensionLoader
    {
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, string> _dllDict = new Dictionary<string, string>
        {
            { "spatialite", "mod_spatialite.dll" },
            { "sqlite-vec", "vec0_0.1.6.dll" },
            { "sqlean", "sqlean.dll" },
        };

        private static bool _haveSetPath;

        private static readonly string LibPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), Environment.Is64BitProcess ? "x64" : "x86");

        public static bool SetSqliteExtensionEnvironment()
        {
            var libPath = LibPath;

            // The new value is built from the machine-level Path plus the library folder and
            // applies to this process only, so user-level Path entries are not included.
            var newPath = libPath + ";" + Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Machine);
            Environment.SetEnvironmentVariable("Path", newPath, EnvironmentVariableTarget.Process);

            foreach (var entry in _dllDict)
            {
                if (!File.Exists(Path.Combine(libPath, entry.Value)))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool Load(SQLiteConnection conn)
        {
            lock (Lock)
            {
                // The flag stays false while any listed DLL is missing, so the next Load sets the
                // path again; loading is attempted either way.
                if (!_haveSetPath && SetSqliteExtensionEnvironment()) _haveSetPath = true;
            }

            foreach (var entry in _dllDict)
            {
                try
                {
                    conn.LoadExtension(Path.Combine(LibPath, entry.Value));
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Cannot load " + entry.Value);
                    return false;
                }
            }

            return true;
        }
    }
}
