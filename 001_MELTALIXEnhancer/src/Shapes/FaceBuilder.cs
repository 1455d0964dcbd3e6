namespace MELTALIX.Enhancer.Shapes
{
/// <summary>
/// class for face contour
/// </summary>
public class FaceBuilder : ObjectBoxBuilder
  {

  }
}
