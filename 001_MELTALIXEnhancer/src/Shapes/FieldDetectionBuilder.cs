/*
 * Converts a list of input points into scaled floating-point coordinates and draws them as one
 * outlined polygon. Setting Field divides each coordinate by 10000 and stores the result in
 * Points. BuildShapes multiplies Points by DisplaySize, strokes the outline in DisplayColor and
 * stores it in Shapes. BuildShapes reads DisplaySize and DisplayColor when it runs, so set them
 * first.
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
    public class FieldDetectionBuilder
    {
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<System.Windows.Point> Field
        {
            get { return _field; }
            set
            {
                // Each coordinate is divided by 10000, so a point (5000, 2500) becomes (0.5,
                // 0.25); BuildShapes later multiplies these by the display size.
                Func<System.Windows.Point, PointF> toPoint = (point) =>
                {
                    return new PointF((float)(point.X / 10000.0), (float)(point.Y / 10000.0));
                };

                _field = value;
                // A null value is stored in Field but leaves Points holding its previous list.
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
        /// Only reports whether Points has any entries; no shapes are made here.
        /// </summary>
        public bool Build()
        {
            return (_points.Count != 0);
        }

        public void BuildShapes()
        {
            // Scales each point back up, so 0.5 with a width of 640 gives 320. It then copies the
            // laid-out polygon's RenderedGeometry into a Path, so the result carries only
            // geometry, stroke colour and width.
            Func<List<PointF>, Shape> generatePolygon = (points) =>
            {
                PointCollection pointCollection = new PointCollection();

                for (int i = 0; i < points.Count; i++)
                {
                    pointCollection.Add(new System.Windows.Point((points[i].X * _displaySize.Width), (points[i].Y * _displaySize.Height)));
                }

                Polygon polygon = new Polygon() { Points = pointCollection };

                polygon.Arrange(new Rect(new System.Windows.Size(_displaySize.Width, _displaySize.Height)));
                polygon.Measure(new System.Windows.Size(_displaySize.Width, _displaySize.Height));

                return new System.Windows.Shapes.Path() { Data = polygon.RenderedGeometry, Stroke = new SolidColorBrush(_color), StrokeThickness = 2 };
            };

            // Clearing first means Shapes holds exactly one polygon after each call.
            _shapes.Clear();
            _shapes.Add(generatePolygon(_points));
        }

        private List<System.Windows.Point> _field = new List<System.Windows.Point>();
        private String _name = "";
        private System.Drawing.Size _displaySize;
        private System.Windows.Media.Color _color;
        private List<Shape> _shapes = new List<Shape>();
        private List<PointF> _points = new List<PointF>();
    }
}
