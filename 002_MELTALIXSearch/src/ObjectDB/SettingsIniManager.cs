/*
 * Finds the database folder and the free-space reserve in a small INI file that is read line by
 * line on every call; a missing file or key falls back to the defaults.
 */
using System;
using System.IO;
using System.Reflection;

namespace MELTALIX.Search.ObjectDB
{
    /// <summary>
    /// Reads the database settings from MELTALIX.Search.ini beside the assembly:
    /// [Database] Path (empty: the common application data folder; relative: from the assembly
    /// folder) and FreeSpacePercentage (free disk space to keep, in percent).
    /// </summary>
    public class SettingsIniManager
    {
        public const string DefaultFileName = "MELTALIX.Search.ini";
        public const int DefaultFreeSpacePercentage = 10;

        /// <summary>
        /// The file is looked for in the folder of the executing assembly.
        /// </summary>
        public string IniFilePath { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DefaultFileName);

        public string GetDatabasePath()
        {
            string path = ReadValue("Database", "Path");
            if (string.IsNullOrWhiteSpace(path))
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MELTALIX Inc", "Milestone", "ObjectMetaInfo");
            // A relative Path is resolved from the INI file's folder, and an absolute one is kept
            // as is because Path.Combine returns a rooted second part unchanged; for example,
            // Path=Data gives <assembly folder>\Data.
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(IniFilePath)), path.Trim());
        }

        public int GetFreeSpacePercentage()
        {
            // Any value that doesn't parse or lies outside 0 to 100 gives 10; for example, "150"
            // and "ten" both give 10.
            return int.TryParse(ReadValue("Database", "FreeSpacePercentage"), out int percentage) && percentage >= 0 && percentage <= 100
                ? percentage : DefaultFreeSpacePercentage;
        }

        private string ReadValue(string section, string key)
        {
            if (!File.Exists(IniFilePath))
                return null;

            string currentSection = null;
            // Section names and keys compare case-insensitively, and the first matching key in the
            // section wins, so a later duplicate is ignored.
            foreach (var rawLine in File.ReadAllLines(IniFilePath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                else if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase) && line.Contains("=") && !line.StartsWith(";"))
                {
                    // Splits at the first '=', so Path=a=b yields "a=b".
                    int index = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(index + 1).Trim();
                }
            }
            return null;
        }
    }
}
