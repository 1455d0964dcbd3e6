/*
 * A bounding-box record laid out for marshaling with native code.
 */
using System.Runtime.InteropServices;
using System.Drawing;



namespace MELTALIX.Enhancer.DllLoader
{
    public struct RendererVCABoundingBox3D
    {
        public int ID;
        public int Height;
        public PointF Origin;
        public PointF Peak;
        /// <summary>
        /// Marshaled inline as exactly eight PointF values, not as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public PointF[] Points;
        public int Loitering;
        public int Speed;
    }

}
