/*
 * Interop layouts. CustomParameters is written by Utility.VVTKMath_GetParameters through its out
 * pointer, the joystick state holds three ints, and both interpolation enums use the distinct bit
 * values 1, 2 and 4.
 */
using System.Drawing;

namespace MELTALIX.Enhancer.DllLoader
{
    struct CustomParameters
    {
        public Point Position;
        public int Radius;
        public Size VideoSize;
        public Size Resolution;
        public int bStretch;
    };

    struct InputHandlerJoystickState
    {
        public int X;
        public int Y;
        public int Z;
    };

    enum ResizeInterpolationType : uint
    {
        FAST = 0x1,
        BALANCED = 0x2,
        SMOOTH = 0x4,
    };

    enum RotateInterpolationType : uint
    {
        FAST = 0x1,
        BALANCED = 0x2,
        SMOOTH = 0x4,
    };
}
