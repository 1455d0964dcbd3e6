/*
 * Turns a WKT geometry string into canvas points for drawing an object's path, plus a three-point
 * arrowhead past its last point. UpdateTrace is the entry point: null clears both collections and
 * hides the canvas, while any other string is parsed by UpdateVertex and the canvas is shown.
 * Coordinates are scaled by the canvas size at parse time, so SetCanvasSize must run before
 * UpdateTrace to affect the drawing. Every change to Vertices or Arrow is re-announced as a
 * property change so bindings on the collections refresh.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Point = System.Windows.Point;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class ObjectTraceViewModel : ViewModelBase
    {
        private double _canvasWidth = 300;
        private double _canvasHeight = 300;
        private bool _canvasVisible;
        private Point _startVertice;
        public double CanvasWidth
        {
            get => _canvasWidth;
            set
            {
                // Equal values return early, so no change notification is raised.
                if (value.Equals(_canvasWidth))
                    return;
                _canvasWidth = value;
                OnPropertyChanged("CanvasWidth");
            }
        }
        
        public double CanvasHeight
        {
            get => _canvasHeight;
            set
            {
                if (value.Equals(_canvasHeight))
                    return;
                _canvasHeight = value;
                OnPropertyChanged("CanvasHeight");
            }
        }
        public bool CanvasVisible
        {
            get => _canvasVisible;
            set
            {
                _canvasVisible = value;
                OnPropertyChanged("CanvasVisible");
            }
        }

        public ObservableCollection<VertexViewModel> Vertices { get; } = new ObservableCollection<VertexViewModel>();

        public ObservableCollection<VertexViewModel> Arrow { get; } = new ObservableCollection<VertexViewModel>();

        public Point StartVertice
        {
            get => _startVertice;
            set 
            { 
                _startVertice = value;
                OnPropertyChanged("StartVertice");
            }
        }

        public ObjectTraceViewModel()
        {
            // Every clear and every add raises a notification, so loading n points raises n+1
            // Vertices notifications and the arrow raises 4.
            Vertices.CollectionChanged += Vertices_CollectionChanged;
            Arrow.CollectionChanged += Arrow_CollectionChanged;
        }

        public void UpdateTrace(string objectTrace)
        {
            if(objectTrace == null)
            {
                ClearTrace();
                return;
            }
            UpdateVertex(objectTrace);
            // This runs even when UpdateVertex swallowed a parse error and left both collections
            // empty.
            CanvasVisible = true;
        }

        /// <summary>
        /// This changes the scale only for the next parse; points already in Vertices keep their
        /// old positions.
        /// </summary>
        public void SetCanvasSize(int width, int height)
        {
            CanvasWidth = width;
            CanvasHeight = height;
        }

        public void ClearTrace()
        {
            Vertices.Clear();
            Arrow.Clear();
            CanvasVisible = false;
        }

        private void Vertices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Vertices");
        }

        private void Arrow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Arrow");
        }

        public void UpdateStartVertice()
        {
            if (Vertices.Count > 0)
            {
                StartVertice = Vertices[0].Point;
            }
            else
            {
                StartVertice = new Point(0.0, 0.0);
            }
        }

        /// <summary>
        /// Both collections are cleared first, so invalid WKT leaves nothing drawn.
        /// </summary>
        public void UpdateVertex(string wkt)
        {
            Vertices.Clear();
            Arrow.Clear();
            try
            {
                var reader = new WKTReader();
                var geom = reader.Read(wkt);
                foreach (var coord in geom.Coordinates)
                {
                    // Coordinates are scaled so that 10000 spans the full canvas: with the default
                    // 300×300 canvas, (5000, 2500) becomes (150, 75). Index records the point's
                    // position in Vertices.
                    var vertex = new VertexViewModel()
                    {
                        Point = new Point(coord.X * _canvasWidth / 10000, coord.Y * _canvasHeight / 10000),
                        Index = Vertices.Count
                    };
                    Vertices.Add(vertex);
                }

                // This runs before the arrow math, so the start point is set even if the arrow
                // step throws.
                UpdateStartVertice();

                // arrow data
                var p1 = Vertices[Vertices.Count - 1].Point;
                // The direction, in degrees, runs from the second-to-last point to the last one.
                // With a single coordinate the Count-2 lookup throws, and the catch leaves the
                // points drawn without an arrow.
                var slopeAngle = Math.Atan2(p1.Y - Vertices[Vertices.Count - 2].Point.Y, p1.X - Vertices[Vertices.Count - 2].Point.X) * 180 / Math.PI;
                double arrowSize = 12;
                // The tip lies 12 units past the last point along that direction, and the two
                // barbs lie 12 units back from the tip at ±20°. For points (0,0) then (10,0), the
                // tip is (22,0) and the barbs are about (10.72,−4.10) and (10.72,4.10).
                var aslope1 = new Point(p1.X + arrowSize * Math.Cos(slopeAngle * Math.PI / 180), p1.Y + arrowSize * Math.Sin(slopeAngle * Math.PI / 180));
                var aslope2 = new Point(aslope1.X - arrowSize * Math.Cos((slopeAngle + 20) * Math.PI / 180), aslope1.Y - arrowSize * Math.Sin((slopeAngle + 20) * Math.PI / 180));
                var aslope3 = new Point(aslope1.X - arrowSize * Math.Cos((slopeAngle - 20) * Math.PI / 180), aslope1.Y - arrowSize * Math.Sin((slopeAngle - 20) * Math.PI / 180));
               
                var arrow1 = new VertexViewModel()
                {
                    Point = new Point(aslope1.X, aslope1.Y),
                    Index = Arrow.Count
                };
                Arrow.Add(arrow1);
                var arrow2 = new VertexViewModel()
                {
                    Point = new Point(aslope2.X, aslope2.Y),
                    Index = Arrow.Count
                };
                Arrow.Add(arrow2);
                var arrow3 = new VertexViewModel()
                {
                    Point = new Point(aslope3.X, aslope3.Y),
                    Index = Arrow.Count
                };
                Arrow.Add(arrow3);
            }
            catch (Exception)
            {
            }
        }
    }
}
