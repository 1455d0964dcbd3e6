/*
 * Holds the three vertices of a two-segment line-crossing rule drawn on a camera snapshot, and
 * places an in marker and an out marker on opposite sides of the middle vertex. Vertices come from
 * defaults, from a model in 0–10000 scaled coordinates, or from canvas points. A "Vertices" change
 * with exactly three entries triggers the marker recompute.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class RuleLineCanvasViewModel : RuleCanvasViewModelBase
    {
        public VertexViewModel CircleInVertex { get; set; }
        public VertexViewModel CircleOutVertex { get; set; }

        public RuleLineCanvasViewModel()
        {
            this.PropertyChanged += RuleLineCanvasViewModel_PropertyChanged;
            Reset();
        }

        private void RuleLineCanvasViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Marker positions need all three points, so any other count skips the recompute.
            if (e.PropertyName == "Vertices" && Vertices.Count == 3)
            {
                UpdateInOutRects();
            }
        }

        // Reset all vertices to default
        public override void Reset()
        {
            Vertices.Clear();
            Vertices.Add(new VertexViewModel { Point = new Point(CanvasWidth * 3 / 4, CanvasHeight / 4), Index = 0 });
            Vertices.Add(new VertexViewModel { Point = new Point(CanvasWidth / 2, CanvasHeight / 2), Index = 1 });
            Vertices.Add(new VertexViewModel { Point = new Point(CanvasWidth * 3 / 4, CanvasHeight * 3 / 4), Index = 2 });
        }

        // Load the given Model
        public override void LoadModel(Models.SearchCriteriaModel model)
        {
            // Check if the model is null or not.
            //  PointsCount must be equal to 3 if the VMD is type of Rule DrawLine.
            if (model == null || model.RulePoints == null || model.RulePoints.PointsCount != 3 || model.RulePoints.ScaledPoints == null)
            {
                Reset();
                return;
            }

            Vertices.Clear();
            foreach (var scalePoint in model.RulePoints.ScaledPoints)
            {
                // Scaled coordinates span 0–10000 of the canvas, so 5000 on a 640-wide canvas
                // gives x = 320.
                var point = GetValidPoint((scalePoint[0] * CanvasWidth / 10000), (scalePoint[1] * CanvasHeight / 10000));

                Vertices.Add(new VertexViewModel { Point = point, Index = Vertices.Count });
            }
        }

        public override void SetVerticesByCanvasPoints(List<List<int>> canvasPoints)
        {
            // Only the outer count is checked; each inner list is read at positions 0 and 1 as x
            // and y.
            if (canvasPoints == null || canvasPoints.Count != 3)
            {
                Reset();
                return;
            }

            Vertices.Clear();
            Vertices.Add(new VertexViewModel { Point = GetValidPoint(canvasPoints[0][0], canvasPoints[0][1]), Index = 0 });
            Vertices.Add(new VertexViewModel { Point = GetValidPoint(canvasPoints[1][0], canvasPoints[1][1]), Index = 1 });
            Vertices.Add(new VertexViewModel { Point = GetValidPoint(canvasPoints[2][0], canvasPoints[2][1]), Index = 2 });
        }

        /// <summary>
        /// Rotation by theta radians; with theta = -π/2 a vector (x, y) becomes (y, -x).
        /// </summary>
        private Vector Rotate(Vector vec, double theta)
        {
            var cos = Math.Cos(theta);
            var sin = Math.Sin(theta);
            return new Vector(vec.X * cos - vec.Y * sin, vec.X * sin + vec.Y * cos);
        }

        private void UpdateInOutRects()
        {
            if (Vertices.Count != 3)
                return;

            var vertex0 = Vertices[0].Point;
            var vertex1 = Vertices[1].Point;
            var vertex2 = Vertices[2].Point;

            // A zero-length segment stays the zero vector, because Normalize is skipped.
            var vertex01 = new Vector(vertex1.X - vertex0.X, vertex1.Y - vertex0.Y);
            if (vertex01.Length > 0)
                vertex01.Normalize();
            var vertex12 = new Vector(vertex2.X - vertex1.X, vertex2.Y - vertex1.Y);
            if (vertex12.Length > 0)
                vertex12.Normalize();

            // The two unit directions, summed and turned a quarter turn, give the side normal at
            // the middle vertex. For (150,50), (100,100), (150,150), the sum (-0.707,0.707) +
            // (0.707,0.707) = (0,1.414) turns to (1.414,0) and normalizes to (1,0). Opposite
            // segments sum to zero and put both markers on one spot.
            var displaceVector = Rotate(vertex01 + vertex12, -(Math.PI / 2));
            if (displaceVector.Length > 0)
                displaceVector.Normalize();

            displaceVector = displaceVector * 27;

            // The in marker is offset 27 along the normal, less 19 on each axis, then truncated to
            // int; the example gives (108, 81).
            this.CircleInVertex = new VertexViewModel
            {
                Point = new Point((int)(vertex1.X + (float)displaceVector.X - 19), (int)(vertex1.Y + (float)displaceVector.Y - 19))
            };

            OnPropertyChanged("CircleInVertex");

            // Mirrored on the other side of the middle vertex, the example gives (54, 81).
            this.CircleOutVertex = new VertexViewModel
            {
                Point = new Point((int)(vertex1.X - (float)displaceVector.X - 19), (int)(vertex1.Y - (float)displaceVector.Y - 19))
            };

            OnPropertyChanged("CircleOutVertex");
        }
    }
}
