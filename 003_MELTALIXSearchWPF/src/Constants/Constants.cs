/*
 * Holds shared values for the search UI: an event payload carrying a camera's identifier, a
 * timestamp and a thumbnail image, sort-order labels with their tooltips, and the export status
 * icons as path markup strings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace MELTALIX.Search.WPF.Constants
{
    public class CameraThumbnailEventArgs : EventArgs
    {
        public CameraThumbnailEventArgs(Guid cameraGuid, DateTime timestamp, BitmapSource thumbnail)
        {
            CameraGuid = cameraGuid;
            Timestamp = timestamp;
            Thumbnail = thumbnail;
        }

        public Guid CameraGuid { get; }
        public DateTime Timestamp { get; }
        public BitmapSource Thumbnail { get; }
    }

    public class Constants
    {
        public Constants()
        {
        }

        /// <summary>
        /// Both dictionaries use the same two label keys, so a label taken from ResultOrder also
        /// finds its tooltip in ResultOrderTooltip; the bool is true for the earliest-first label.
        /// </summary>
        public static Dictionary<string, bool> ResultOrder { get; } = new Dictionary<string, bool>
        {
            {"↓ Time", false},
            {"↑ Time", true}
        };

        public static Dictionary<string, string> ResultOrderTooltip { get; } = new Dictionary<string, string>
        {
            { "↓ Time", "Latest first" },
            { "↑ Time", "Earliest first" },
        };

        public enum ExportStatus
        {
            None,
            Checkmark,
            Cross,
            Folder
        }

        /// <summary>
        /// These are WPF path markup strings that ExportStatusToPathMultiConverter parses with
        /// Geometry.Parse, using FolderPressed instead of Folder while the pressed flag is true.
        /// </summary>
        public static class ExportGeometry
        {
            public const string Checkmark = "M 0,5 L 2,7 L 5,2";
            public const string Cross = "M 0,0 L 5,5 M 0,5 L 5,0";
            public const string Folder = "M3,6V19H21V6H11L9,4H3Z";
            public const string FolderPressed = "M6,9V16H18V9H12L10,7H6Z";
        }
    }

    public enum ExportColorType
    {
        Stroke,
        Fill
    }
}
