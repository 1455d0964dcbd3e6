/*
 * Holds a point list and a scaled floating-point copy of it without drawing anything: setting
 * Field divides each coordinate by 10000 into Points, and Build reports whether any points exist.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Linq;

namespace MELTALIX.Enhancer.Shapes
{
    public class FieldObjectBuilder
    {
        public List<System.Windows.Point> Field
        {
            get { return _field; }
            set
            {
                // For example, (10000, 5000) becomes (1.0, 0.5); a null value is stored in Field
                // and leaves Points unchanged.
                Func<System.Windows.Point, PointF> toPoint = (point) =>
                {
                    return new PointF((float)(point.X / 10000.0), (float)(point.Y / 10000.0));
                };

                _field = value;
                if (value != null)
                {
                    _points = new List<PointF>(value.Select(toPoint).ToArray());
                }
            }
        }

        public List<PointF> Points
        {
            get { return _points; }
        }

        public bool Build()
        {
            return (_points.Count != 0);
        }

        private List<System.Windows.Point> _field = new List<System.Windows.Point>();
        private List<PointF> _points = new List<PointF>();
    }
}
