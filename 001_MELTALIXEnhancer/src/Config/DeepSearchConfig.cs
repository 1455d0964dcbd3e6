/*
 * Holds the process-wide deep search result limit, which starts at 1000, with declared bounds of
 * 100 and 50000.
 */
namespace MELTALIX.Enhancer.Config
{
    public class DeepSearchConfig
    {

        public static int ResultLimit { get; set; } = DefaultResultLimit;

        public const int DefaultResultLimit = 1000;
        public const int MinimumResultLimit = 100;
        public const int MaximumResultLimit = 50000;
    }
}
