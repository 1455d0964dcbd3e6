/*
 * Sequential layout for native interop, with four plate corner points stored inline as a
 * fixed-size array, followed by the plate text.
 */
using System.Drawing;

using System.Runtime.InteropServices;

namespace MELTALIX.Enhancer.DllLoader
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RendererVCAVehicleLicensePlate
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public PointF[] Points;

        public string LicensePlateNumber;
    }
}
