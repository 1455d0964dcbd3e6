using System.Collections.Generic;

namespace MELTALIX.Search.WPF.Models
{
    public class RuleCanvasModel
    {
        //The number of points drawn on canvas
        public int PointsCount { get; set; }

        //All scaled points (0 to 10000) of each drawn rule line.
        public List<List<int>> ScaledPoints { get; set; }
    }
}
