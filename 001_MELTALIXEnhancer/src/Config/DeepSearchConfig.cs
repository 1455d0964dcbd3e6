namespace MELTALIX.Enhancer.Config
{
    public class DeepSearchConfig
    {

        public static int ResultLimit { get; set; } = DefaultResultLimit;

        public const int DefaultResultLimit = 1000;
        public const int MinimunResultLimit = 100;
        public const int MaximunResultLimit = 50000;
    }
}
