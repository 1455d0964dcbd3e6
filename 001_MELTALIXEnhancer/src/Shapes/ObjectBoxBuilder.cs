using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Enhancer.Shapes
{
/// <summary>
///     abstract base class of face and bounding boxes
/// </summary>
public abstract class ObjectBoxBuilder
  {
  public Rect Rectangle
    {
    get { return _rect;}
    set
      {
      _rect = value;
      _x = (float)_rect.X / 9999f;
      _y = (float)_rect.Y / 9999f;
      _w = (float)_rect.Width / 9999f;
      _h = (float)_rect.Height / 9999f;
      }
    }

  /// <summary>
  /// actual position in detected view
  /// normalized to 0 .. 9999
  /// </summary>
  public List<Point> Pos2Ds { get; set; }

  /// <summary>
  /// top-left corner x of the rectangle, in [0.0, 1.0]
  /// </summary>
  public float X { get { return _x; } set { _x = value;} }

  /// <summary>
  /// top-left corner y of the rectangle, in [0.0, 1.0]
  /// </summary>
  public float Y { get { return _y; } set { _y = value;} }

  /// <summary>
  /// width of the rectangle, in [0.0, 1.0]
  /// </summary>
  public float Width { get { return _w; } set { _w = value;} }

  /// <summary>
  /// height of the rectangle, in [0.0, 1.0]
  /// </summary>
  public float Height { get { return _h; } set { _h = value;} }

  /// <summary>
  /// build memubers from _rect and members
  /// </summary>
  /// <returns>true, if all members are available </returns>
  public virtual bool Build () { return _w != 0 && _h != 0; }

  /// <summary>
  /// building shapes for visualization
  /// </summary>
  private void BuildShapes () {}

  protected Rect  _rect;
  protected float _x;
  protected float _y;
  protected float _w;
  protected float _h;

  }
}
