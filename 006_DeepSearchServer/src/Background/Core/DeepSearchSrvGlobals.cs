/*
 * Holds the database folder and the free-space percentage as static fields with defaults. Each
 * getter reads the settings ini file again and overwrites its field.
 */
using System;
using MELTALIX.Search.ObjectDB;

namespace DeepSearchServer.Background.Core
{
    internal class DeepSearchSrvGlobals
    {
        /// <summary>
        /// This default is replaced by the first call to GetDatabaseFolder.
        /// </summary>
        public static string DatabaseFolder = $@"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\MELTALIX Inc\Milestone\ObjectMetaInfo";
        public static int KeepFreeSpacePercentage = 10;

        /// <summary>
        /// Each call creates a new SettingsIniManager, so code reading the field directly sees the
        /// last value that was read.
        /// </summary>
        public static string GetDatabaseFolder()
        {
            SettingsIniManager iniManager = new SettingsIniManager();

            DatabaseFolder = iniManager.GetDatabasePath();

            return DatabaseFolder;
        }

        public static int GetKeepFreeSpacePercentage()
        {
            SettingsIniManager iniManager = new SettingsIniManager();

            KeepFreeSpacePercentage = iniManager.GetFreeSpacePercentage();

            return KeepFreeSpacePercentage;
        }
    }
}
