/*
 * Turns detection coordinates into a 2D box and then into WPF shapes to draw. Build reads the
 * inherited rectangle fractions or four Pos2Ds, plus BasePoint, OriginBasePoint and the
 * attributes, and fills Origin, Peak, Points and Durations. BuildShapes then scales Points by
 * DisplaySize. It produces a faded outline and four solid corner brackets in DisplayColor, which
 * are read back through Shapes. Set the inputs before calling Build. Set DisplaySize and
 * DisplayColor before calling BuildShapes, because BuildShapes works only from the points Build
 * left in _points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using MELTALIX.Enhancer.XMLParser;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using Color = System.Windows.Media.Color;

namespace MELTALIX.Enhancer.Shapes
{
/// <summary>
/// class for bounding boxes
/// </summary>
public class BoundingBox2DBuilder : ObjectBoxBuilder
  {
  // building attributes
  private List<MetaDataObjectRuleAttribute> _attributes;

  // building members
  private List<int>   _durations = new List<int> ();

  // direct members
  private Point    _basePoint;
  private Point    _originBasePoint;
  private Size     _displaySize;
  private Color    _color;
  private PointF   _origin;
  private PointF   _peak;
  /// <summary>
  /// Four corners as fractions of the view, ordered top-left, top-right, bottom-right, bottom-left
  /// when they come from the rectangle. All start at zero, so BuildShapes before Build draws a box
  /// collapsed at the origin.
  /// </summary>
  private PointF[] _points = {new PointF (0.0f, 0.0f), new PointF(0.0f, 0.0f), new PointF(0.0f, 0.0f), new PointF(0.0f, 0.0f)};
  /// <summary>
  /// Only BuildShapes fills this list, and it clears it first; Shapes returns a new list holding
  /// the same Shape objects.
  /// </summary>
  private List<Shape> _shapes = new List<Shape>();

  public List<MetaDataObjectRuleAttribute> Attributes { set { _attributes = value;} }
  /// <summary>
  /// Durations, Shapes and Points hand out new lists, so callers cannot add to or remove from the
  /// builder's own collections.
  /// </summary>
  public List<int> Durations { get { return new List<int>(_durations); } }
  public Point BasePoint { get { return _basePoint; } set { _basePoint = value;} }
  public Point OriginBasePoint { get { return _originBasePoint; } set { _originBasePoint = value;} }
  public Size DisplaySize { get { return _displaySize; } set { _displaySize = value;} }
  public Color DisplayColor { get { return _color; } set { _color = value;} }
  public List<Shape> Shapes { get { return new List<Shape>(_shapes); } }
  public PointF Origin { get { return _origin; } }
  public PointF Peak { get { return _peak; } }
  public List <PointF> Points { get { return new List<PointF>(_points); } }

  /// <summary>
  /// building members
  /// </summary>
  /// <returns> true, if success </returns>
  public override bool Build()
    {
    // Only the rectangle's width and height decide the result; the points are rebuilt even when it
    // is false.
    bool bValid = _w != 0 && _h != 0;
    _durations.Clear ();

    // Durations is rebuilt from scratch on each call, one entry per attribute in list order; with
    // no attributes set it ends up empty.
    if (_attributes != null)
      {
      foreach (var att in _attributes)
        {
        _durations.Add(att.ObjDuration);
        }
      }
    // decompose point to floating values
    _origin = new PointF((float)_originBasePoint.X / 9999f, (float)_originBasePoint.Y / 9999f);
    // BasePoint uses the same 0..9999 scale as Pos2Ds, so (9999, 4999) becomes about (1.0, 0.5).
    _peak = new PointF((float)_basePoint.X / 9999f, (float)_basePoint.Y / 9999f);

    // if not empty, copy Pos2Ds to Points
    if (Pos2Ds != null && Pos2Ds.Count == 4)
      {
      // Only an exact count of four uses Pos2Ds; null or any other count falls back to the
      // rectangle. List order is kept, so the outline joins the points 0-1-2-3-0.
      _points[0].X = (float)Pos2Ds[0].X / 9999f;
      _points[0].Y = (float)Pos2Ds[0].Y / 9999f;
      _points[1].X = (float)Pos2Ds[1].X / 9999f;
      _points[1].Y = (float)Pos2Ds[1].Y / 9999f;
      _points[2].X = (float)Pos2Ds[2].X / 9999f;
      _points[2].Y = (float)Pos2Ds[2].Y / 9999f;
      _points[3].X = (float)Pos2Ds[3].X / 9999f;
      _points[3].Y = (float)Pos2Ds[3].Y / 9999f;
      }
    else // or synthesize from scalar properties
      {
      // The fields are already fractions set by Rectangle or X, Y, Width and Height, so nothing is
      // divided here. A Rect of (2000, 1000, 5000, 3000) gives corners from about (0.2, 0.1) to
      // (0.7, 0.4).
      _points[0].X = this._x;
      _points[0].Y = this._y;
      _points[1].X = this._x + this._w;
      _points[1].Y = this._y;
      _points[2].X = this._x + this._w;
      _points[2].Y = this._y + this._h;
      _points[3].X = this._x;
      _points[3].Y = this._y + this._h;
      }
    return bValid;
    }

  /// <summary>
  /// create shapes for draw
  /// </summary>
  public void BuildShapes()
    {
    // Turns fractions into pixels: 0.5 on a 640-wide display gives X = 320. A zero DisplaySize
    // collapses every corner to (0, 0).
    List<Point> corners = new List<Point>();

    foreach (var point in _points)
      {
      Point corner = new Point
        {
        X = point.X * this._displaySize.Width,
        Y = point.Y * this._displaySize.Height
        };

      corners.Add(corner);
      }

    var boundingBoxlines = new GeometryGroup();

    boundingBoxlines.Children.Add (new LineGeometry (corners[0], corners[1]));
    boundingBoxlines.Children.Add (new LineGeometry (corners[1], corners[2]));
    boundingBoxlines.Children.Add (new LineGeometry (corners[2], corners[3]));
    boundingBoxlines.Children.Add (new LineGeometry (corners[3], corners[0]));

    Path boundingBoxPath = new Path
      {
      Data            =  boundingBoxlines,
      Stroke          =  new SolidColorBrush (_color),
      StrokeThickness = 2
      };
    // Only the outline is faded; the bracket paths get their own brushes at full opacity.
    boundingBoxPath.Stroke.Opacity = 0.3;
    int aShortLine, bShortLine;
    // Edge lengths are cut to whole pixels and measured only along edges 0-1 and 1-2; the same two
    // direction vectors are reused at all four corners.
    int topLength = (int)Math.Sqrt ((corners[0].X - corners[1].X) * (corners[0].X - corners[1].X) +
                               (corners[0].Y - corners[1].Y) * (corners[0].Y - corners[1].Y));
    int sideLength = (int)Math.Sqrt((corners[1].X - corners[2].X) * (corners[1].X - corners[2].X) +
                               (corners[1].Y - corners[2].Y) * (corners[1].Y - corners[2].Y));

    // Bracket arms are 8 px, or half the edge (integer division) when the edge is under 16 px, so
    // arms from neighbouring corners do not cross.
    aShortLine = Math.Min(8, topLength/2);
    bShortLine = Math.Min(8, sideLength/2);

    // Unit edge direction times arm length; Math.Max keeps a zero-length edge from dividing by
    // zero. Corners (0,0), (100,0), (100,10) give topLength 100, arm 8, tv (8,0), and sideLength
    // 10, arm 5, sv (0,5).
    var topVectorX = (corners[1].X - corners[0].X) / Math.Max(topLength, 1) * aShortLine;
    var topVectorY = (corners[1].Y - corners[0].Y) / Math.Max(topLength, 1) * aShortLine;
    var tv = new Point((topVectorX), (topVectorY));
    var sideVectorX = (corners[2].X - corners[1].X) / Math.Max(sideLength, 1) * bShortLine;
    var sideVectorY = (corners[2].Y - corners[1].Y) / Math.Max(sideLength, 1) * bShortLine;
    var sv = new Point((sideVectorX), (sideVectorY));
    // Each bracket is one arm end, the corner, then the other arm end, with signs flipped per
    // corner so arms run inward along the edges. With the example above, tp1 is (0,5), (0,0),
    // (8,0).
    var tp1 = new Point[3] { new Point(corners[0].X + sv.X, corners[0].Y + sv.Y), corners[0], new Point(corners[0].X + tv.X, corners[0].Y + tv.Y)};
    var tp2 = new Point[3] { new Point(corners[1].X - tv.X, corners[1].Y - tv.Y), corners[1], new Point(corners[1].X + sv.X, corners[1].Y + sv.Y)};
    var tp3 = new Point[3] { new Point(corners[2].X - tv.X, corners[2].Y - tv.Y), corners[2], new Point(corners[2].X - sv.X, corners[2].Y - sv.Y) };
    var tp4 = new Point[3] { new Point(corners[3].X + tv.X, corners[3].Y + tv.Y), corners[3], new Point(corners[3].X - sv.X, corners[3].Y - sv.Y) };

    // The list order is the outline first, then one bracket per corner in point order.
    _shapes.Clear ();
    _shapes.Add(boundingBoxPath);
    _shapes.Add (PolyLinePath (tp1));
    _shapes.Add (PolyLinePath (tp2));
    _shapes.Add (PolyLinePath (tp3));
    _shapes.Add (PolyLinePath (tp4));
    }

  /// <summary>
  /// create a polyline path when at least 3 points are provided
  /// </summary>
  /// <param name="points"></param>
  /// <returns></returns>
  private Path PolyLinePath(Point[] points)
    {
    // Every call in this class passes exactly three points.
    if (points.Length < 3)
      {
      return null;
      }

    //this is our actual encapsulating geometry
    var pathGeometry = new PathGeometry();
    //there must be at least one figure, every figure consists of at least one segment
    var pathFigure = new PathFigure();
    // The PolyLineSegment starts again at points[0], so its first line has zero length; the true
    // argument makes the segments stroked.
    pathFigure.StartPoint = points[0];
    //every segment can contain multiple points, all the line segments begin 
    //at the end point of the previous line segment  
    var polylineSegment = new PolyLineSegment(points, true) { IsSmoothJoin = true };

    //add our segment to the figure
    pathFigure.Segments.Add(polylineSegment);

    //add our figure to the path geometry
    pathGeometry.Figures.Add(pathFigure);
    //add our geometry to our path
    return new Path()
      {
      Data            = pathGeometry,
      Stroke          = new SolidColorBrush (_color),
      StrokeThickness = 2
      };
    }
  }
}
