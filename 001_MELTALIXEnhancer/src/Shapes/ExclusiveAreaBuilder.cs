/*
 * Turns a polygon whose vertex coordinates run from 0 to 10000 into one semi-transparent filled
 * WPF shape. Assigning Field normalizes the vertices into Points. Build only reports whether any
 * vertices exist. BuildShapes then scales them to DisplaySize and wraps the polygon's geometry in
 * a Path drawn in DisplayColor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MELTALIX.Enhancer.Shapes
{
	public class ExclusiveAreaBuilder
	{
		private List<Point> _field = new();

		private System.Drawing.Size _displaySize;
		private Color _color;

		private List<Shape> _shapes = new();
		private List<System.Drawing.PointF> _points = new(); // The values of the points are normalized to [0, 1].

		public List<Point> Field
		{
			get => _field;
			set
			{
				// Divides each coordinate by 10000, e.g. (5000, 2500) becomes (0.5, 0.25).
				Func<Point, System.Drawing.PointF> GetPointByViplivePoint = (point) => new System.Drawing.PointF((float)(point.X / 10000), (float)(point.Y / 10000));

				_field = value;
				// A null value stores null in Field but keeps the earlier Points, so Build still
				// counts those.
				if (value != null)
				{
					System.Drawing.PointF[] points = new System.Drawing.PointF[value.Count];
					for (int i = 0; i < points.Length; i++)
					{
						points[i] = GetPointByViplivePoint(value[i]);
					}
					_points = new List<System.Drawing.PointF>(points);
				}
			}
		}
		public System.Drawing.Size DisplaySize { get => _displaySize; set => _displaySize = value; }
		public Color DisplayColor { get => _color; set => _color = value; }
		/// <summary>
		/// These return the internal lists themselves, so changes a caller makes to them alter the
		/// builder's state.
		/// </summary>
		public List<Shape> Shapes => _shapes;
		public List<System.Drawing.PointF> Points => _points;

		public bool Build()
		{
			return _points.Count != 0;
		}

		public void BuildShapes()
		{
			Func<List<System.Drawing.PointF>, Path> CreatePath = (points) =>
			{
				PointCollection pointCollection = new PointCollection();
				for (int i = 0; i < points.Count; i++)
				{
					// Scales back to pixels, e.g. 0.5 on a 640-wide display gives x = 320.
					pointCollection.Add(new Point(points[i].X * _displaySize.Width, points[i].Y * _displaySize.Height));
				}

				Polygon polygon = new Polygon
				{
					Points = pointCollection
				};

				polygon.Arrange(new Rect(new Size { Width = _displaySize.Width, Height = _displaySize.Height }));
				polygon.Measure(new Size { Width = _displaySize.Width, Height = _displaySize.Height });


				return new Path
				{
					Data = polygon.RenderedGeometry,
					Stroke = new SolidColorBrush(_color),
					StrokeThickness = 1,
					Fill = new SolidColorBrush(_color),
					Opacity = 0.5
				};
			};

			// Clearing first makes each call leave exactly one path, even after repeated builds.
			_shapes.Clear();
			_shapes.Add(CreatePath(_points));
		}
	}
}
