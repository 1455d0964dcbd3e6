/*
 * Holds the file names of two native DLLs as compile-time string constants.
 */
namespace MELTALIX.Enhancer.DllLoader
{
    class DllFileName
    {
        public const string PLUGINAUX = @"pluginaux_6.0.0.2.dll";
        public const string LIBVCAWRAPPER = @"libvcawrapper.dll";
    }
}
