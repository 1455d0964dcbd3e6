/*
 * Process-wide static switches for overlay display and search-filter selection; each is false
 * until set.
 */
namespace MELTALIX.Enhancer.Config
{
    public class OverlayConfig
    {
        public static bool SmartSearchFilterSelected { get; set; }
        public static bool DeepSearchFilterSelected { get; set; }

        public static bool ShowBuiltInMetadataOverlay { get; set; }
    }
}
