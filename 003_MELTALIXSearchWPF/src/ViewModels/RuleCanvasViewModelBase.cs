/*
 * Vertices of a rule drawn on a camera snapshot of CanvasWidth x CanvasHeight. Points are kept on
 * the canvas and stored in the model scaled to 0-10000 of the canvas. Adding, removing or moving a
 * vertex raises "Vertices".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public abstract class RuleCanvasViewModelBase : ViewModelBase
    {
        /// <summary>
        /// The default size is 400 x 300 in the same units as the vertex points. Derived Reset and
        /// LoadModel use whatever size is set when they run.
        /// </summary>
        private double _canvasWidth = 400;
        private double _canvasHeight = 300;

        public double CanvasWidth
        {
            get => _canvasWidth;
            set
            {
                // The setter does not move the existing vertices, so a later SaveModel scales
                // their unchanged points against the new size.
                _canvasWidth = value;
                OnPropertyChanged("CanvasWidth");
            }
        }

        public double CanvasHeight
        {
            get => _canvasHeight;
            set
            {
                _canvasHeight = value;
                OnPropertyChanged("CanvasHeight");
            }
        }

        public ObservableCollection<VertexViewModel> Vertices { get; } = new ObservableCollection<VertexViewModel>();

        protected RuleCanvasViewModelBase()
        {
            // Subscribing once here lets Vertices_CollectionChanged attach to every vertex added
            // later.
            Vertices.CollectionChanged += Vertices_CollectionChanged;
        }

        public abstract void Reset();

        public abstract void LoadModel(SearchCriteriaModel model);

        /// <summary>
        /// The points are in canvas units, and each inner list is read as x and then y.
        /// </summary>
        public abstract void SetVerticesByCanvasPoints(List<List<int>> canvasPoints);

        /// <summary>
        /// Stores the vertices scaled to 0-10000 of the canvas.
        /// </summary>
        public RuleCanvasModel SaveModel()
        {
            // Each coordinate is scaled to the canvas and rounded. For example, on a 400 x 300
            // canvas the vertex (100, 225) is stored as (2500, 7500).
            return new RuleCanvasModel
            {
                PointsCount = Vertices.Count,
                ScaledPoints = Vertices.Select(v => new List<int>
                {
                    (int)Math.Round(v.Point.X * 10000 / CanvasWidth),
                    (int)Math.Round(v.Point.Y * 10000 / CanvasHeight)
                }).ToList()
            };
        }

        /// <summary>
        /// The point clamped to the canvas.
        /// </summary>
        public Point GetValidPoint(double x, double y)
        {
            // Each coordinate is clamped to 0 through the canvas size. For example, on 400 x 300
            // the point (-5, 320) becomes (0, 300).
            return new Point(Math.Max(0, Math.Min(CanvasWidth, x)), Math.Max(0, Math.Min(CanvasHeight, y)));
        }

        private void Vertices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detaches removed vertices so they no longer raise "Vertices", and attaches added
            // ones so moving them does.
            if (e.OldItems != null)
                foreach (VertexViewModel vertex in e.OldItems)
                    vertex.PropertyChanged -= Vertex_PropertyChanged;
            if (e.NewItems != null)
                foreach (VertexViewModel vertex in e.NewItems)
                    vertex.PropertyChanged += Vertex_PropertyChanged;
            // Raised once for each collection change. A SetVertices call with four points
            // therefore raises "Vertices" five times: once for Clear and once for each Add.
            OnPropertyChanged("Vertices");
        }

        private void Vertex_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change of any vertex, such as a moved Point, is reported as a change of
            // "Vertices".
            OnPropertyChanged("Vertices");
        }
    }

    /// <summary>
    /// The region of an intrusion or loitering rule: a polygon of at least three vertices.
    /// </summary>
    public class RulePolygonCanvasViewModel : RuleCanvasViewModelBase
    {
        public RulePolygonCanvasViewModel()
        {
            // Runs while the canvas still has its default 400 x 300 size, because nothing can set
            // the size before the constructor.
            Reset();
        }

        // Reset to a rectangle over the middle half of the canvas
        public override void Reset()
        {
            // On a 400 x 300 canvas the corners are (100, 75), (300, 75), (300, 225) and (100,
            // 225), in clockwise order.
            SetVertices(new List<Point>
            {
                new Point(CanvasWidth / 4, CanvasHeight / 4),
                new Point(CanvasWidth * 3 / 4, CanvasHeight / 4),
                new Point(CanvasWidth * 3 / 4, CanvasHeight * 3 / 4),
                new Point(CanvasWidth / 4, CanvasHeight * 3 / 4)
            });
        }

        public override void LoadModel(SearchCriteriaModel model)
        {
            // A missing model, missing points or fewer than three points all fall back to the
            // default rectangle instead of a polygon that could not enclose an area.
            if (model?.RulePoints?.ScaledPoints == null || model.RulePoints.ScaledPoints.Count < 3)
            {
                Reset();
                return;
            }

            // The stored 0-10000 values are scaled back to the canvas and then clamped. For
            // example, (2500, 7500) on 400 x 300 becomes (100, 225), and a stored 12000 ends up on
            // the edge.
            SetVertices(model.RulePoints.ScaledPoints.Select(p => GetValidPoint(p[0] * CanvasWidth / 10000, p[1] * CanvasHeight / 10000)).ToList());
        }

        public override void SetVerticesByCanvasPoints(List<List<int>> canvasPoints)
        {
            if (canvasPoints == null || canvasPoints.Count < 3)
            {
                Reset();
                return;
            }

            // Canvas points are only clamped, not scaled, and each inner list must hold at least
            // two values.
            SetVertices(canvasPoints.Select(p => GetValidPoint(p[0], p[1])).ToList());
        }

        private void SetVertices(List<Point> points)
        {
            // Vertices.Count is read before each Add, so the indexes run 0, 1, 2 and so on in list
            // order.
            Vertices.Clear();
            foreach (var point in points)
                Vertices.Add(new VertexViewModel { Point = point, Index = Vertices.Count });
        }
    }
}
