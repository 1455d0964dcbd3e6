/*
 * Holds a VCA package's channel type, which defaults to Single, with its capability, function and
 * feature data.
 */
using static MELTALIX.Search.CameraDriver.VCAPackage;

namespace MELTALIX.Search.CameraDriver
{
    public class VCAPackageData
    {
        public ChannelType Channel {get; set;} = ChannelType.Single;
        public Capability Capability { get; set; }
        public Functions Functions { get; set; }
        public Features Features { get; set; }
    }
}
