/*
 * Turns an input polyline into drawable shapes: consecutive points become stroked segments, and
 * the first three points also get a pair of labelled circles on either side of the line. Setting
 * Line divides each coordinate by 10000 into Points. BuildShapes scales them by DisplaySize, draws
 * with DisplayColor and replaces the contents of Shapes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;

namespace MELTALIX.Enhancer.Shapes
{
    public class LineDetectionBuilder
    {
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<System.Windows.Point> Line
        {
            get { return _line; }
            set
            {
                // Dividing by 10000 maps (10000, 10000) to (1.0, 1.0), which BuildShapes turns
                // into the far corner of the display; a null value leaves Points as it was.
                Func<System.Windows.Point, PointF> toPoint = (point) =>
                {
                    return new PointF((float)(point.X / 10000.0), (float)(point.Y / 10000.0));
                };

                _line = value;
                if (value != null)
                {
                    _points = new List<PointF>(value.Select(toPoint).ToArray());
                }
            }
        }

        public System.Drawing.Size DisplaySize
        {
            get { return _displaySize; }
            set { _displaySize = value; }
        }

        public System.Windows.Media.Color DisplayColor
        {
            get { return _color; }
            set { _color = value; }
        }

        public List<Shape> Shapes
        {
            get { return _shapes; }
        }

        public List<PointF> Points
        {
            get { return _points; }
        }

        /// <summary>
        /// True when at least one point was converted; it creates no shapes.
        /// </summary>
        public bool Build()
        {
            return (_points.Count != 0);
        }

        public void BuildShapes()
        {
            // Scales both endpoints by the display size and joins them with a straight segment of
            // thickness 2.
            Func<PointF, PointF, Shape> generateLine = (point1, point2) =>
            {
                System.Windows.Point p1 = new System.Windows.Point() { X = (point1.X * _displaySize.Width), Y = (point1.Y * _displaySize.Height) };
                System.Windows.Point p2 = new System.Windows.Point() { X = (point2.X * _displaySize.Width), Y = (point2.Y * _displaySize.Height) };

                return new System.Windows.Shapes.Path() { Data = new LineGeometry(p1, p2), Stroke = new SolidColorBrush(_color), StrokeThickness = 2 };
            };

            // Rotates a vector by theta radians; for example, (1, 0) rotated by -π/2 gives (0,
            // -1).
            Func<Vector, double, Vector> Rotate = (vec, theta) =>
            {
                double cos = Math.Cos(theta);
                double sin = Math.Sin(theta);

                return new Vector(vec.X * cos - vec.Y * sin, vec.X * sin + vec.Y * cos);
            };

            // Places one circle on each side of the line at the middle point p2, labelled In and
            // Out, along the perpendicular to the summed direction of the two segments meeting
            // there.
            Func<PointF, PointF, PointF, List<Shape>> generateTendencySign = (point1, point2, point3) =>
            {
                List<Shape> shapes = new List<Shape>();

                System.Windows.Point p1 = new System.Windows.Point() { X = (point1.X * _displaySize.Width), Y = (point1.Y * _displaySize.Height) };
                System.Windows.Point p2 = new System.Windows.Point() { X = (point2.X * _displaySize.Width), Y = (point2.Y * _displaySize.Height) };
                System.Windows.Point p3 = new System.Windows.Point() { X = (point3.X * _displaySize.Width), Y = (point3.Y * _displaySize.Height) };

                Vector v1 = new Vector(p2.X - p1.X, p2.Y - p1.Y);
                // The Length checks skip Normalize for zero-length vectors, such as a repeated
                // point, so no NaN appears; if v1 and v2 cancel out, direct stays zero and both
                // circles sit on p2.
                if (v1.Length > 0) v1.Normalize();

                Vector v2 = new Vector(p3.X - p2.X, p3.Y - p2.Y);
                if (v2.Length > 0) v2.Normalize();

                // For p1 (0, 0), p2 (100, 0) and p3 (200, 0): v1 + v2 is (2, 0), rotation gives
                // (0, -2), and normalizing and scaling by 27 gives (0, -27). The In circle is then
                // centred at (100, -27) and the Out circle at (100, 27).
                Vector direct = Rotate((v1 + v2), -Math.PI / 2);
                if (direct.Length > 0) direct.Normalize();
                direct = direct * 27;

                // Each box is 38 by 38 and centred on p2 plus or minus direct, giving circles of
                // radius 19; with p2 (100, 0) and direct (0, -27), r1 starts at (81, -46).
                Rect r1 = new Rect((p2.X + (float)direct.X) - 19, (p2.Y + (float)direct.Y) - 19, 38, 38);
                Rect r2 = new Rect((p2.X - (float)direct.X) - 19, (p2.Y - (float)direct.Y) - 19, 38, 38);

                Shape s1 = new System.Windows.Shapes.Path() { Data = new EllipseGeometry(r1), Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 38, 96, 183)) };
                Shape s2 = new System.Windows.Shapes.Path() { Data = new EllipseGeometry(r2), Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 224, 96, 32)) };
                Typeface typeface = new Typeface(new System.Windows.Media.FontFamily("sans courier"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                FormattedText text1 = new FormattedText("In", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, new SolidColorBrush(System.Windows.Media.Colors.White));
                text1.TextAlignment = TextAlignment.Center;
                FormattedText text2 = new FormattedText("Out", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12, new SolidColorBrush(System.Windows.Media.Colors.White));
                text2.TextAlignment = TextAlignment.Center;
                // Labels become filled geometry with centred alignment, anchored at the circle's
                // centre and raised by 6.
                Shape s3 = new System.Windows.Shapes.Path() { Data = text1.BuildGeometry(new System.Windows.Point(((r1.X + r1.Width / 2)), ((r1.Y + r2.Height / 2) - 6))), Fill = new SolidColorBrush(System.Windows.Media.Colors.White) };
                Shape s4 = new System.Windows.Shapes.Path() { Data = text2.BuildGeometry(new System.Windows.Point(((r2.X + r2.Width / 2)), ((r2.Y + r2.Height / 2) - 6))), Fill = new SolidColorBrush(System.Windows.Media.Colors.White) };

                shapes.Add(s1);
                shapes.Add(s2);
                shapes.Add(s3);
                shapes.Add(s4);

                return shapes;
            };

            _shapes.Clear();

            // Nothing is added while either display dimension is zero, so Shapes stays empty after
            // the Clear. Otherwise n points give n - 1 segments, and a single point gives none.
            if (_displaySize.Width != 0 && _displaySize.Height != 0)
            {
                for (int i = 0; i < (_points.Count - 1); i++)
                {
                    _shapes.Add(generateLine(_points[i], _points[i + 1]));
                }

                // The side markers need three points and use only the first three, so a two-point
                // line gets segments alone.
                if (_points.Count > 2)
                    _shapes.AddRange(generateTendencySign(_points[0], _points[1], _points[2]));
            }
        }

        private String _name = "";
        private List<System.Windows.Point> _line = new List<System.Windows.Point>();
        private System.Drawing.Size _displaySize;
        private System.Windows.Media.Color _color;
        private List<Shape> _shapes = new List<Shape>();
        private List<PointF> _points = new List<PointF>();
    }
}
