/*
 * Enumerations for a line's crossing direction and for where a point lies relative to a line.
 */
using MELTALIX.Search.CameraDriver;

namespace MELTALIX.Search.Query
{
    public enum LineDirection
    {
        Ignored = 0,
        LeftToRight = 1,
        RightToLeft = 2,
    }
    public enum PointLinePosition
    {
        OnLine = 0,
        OnExtendedLine = 1,
        LeftOfLine = 2,
        RightOfLine = 3,
    }
}
