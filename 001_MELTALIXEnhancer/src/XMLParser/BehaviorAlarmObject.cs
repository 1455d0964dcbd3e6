using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Enhancer.XMLParser
{
    public class BehaviorAlarmObject
    {
        public int Id;
        public List<Point> Polygon2D;  // polygon2D at current frame. Could be null.
    }
}
