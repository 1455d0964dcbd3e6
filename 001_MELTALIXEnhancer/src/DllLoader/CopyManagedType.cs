/*
 * Three copy directions as uint values 0 to 2, starting with HOST_COPY.
 */
namespace MELTALIX.Enhancer.DllLoader
{
    public enum CopyManagedType : uint
    {
        HOST_COPY = 0,
        HOST_DEVICE_COPY,
        DEVICE_HOST_COPY,
    };
}
