/*
 * Represents one search result: its thumbnails, object type, selection state, re-identification
 * support and the object's path drawn on a small canvas. Setting WKTTrace reparses the path into
 * Vertices and an arrowhead in Arrow, scaled by CanvasWidth and CanvasHeight. Of the two images,
 * full content and key detail, Thumbnail holds the one shown; it is reselected from both images
 * and ThumbnailChoice whenever an image is set or a show command runs. The re-id command only
 * raises OnReidSearchButtonClick with this item as sender.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MELTALIX.Search.WPF.Commands;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchResultViewModel : ViewModelBase
    {
        private bool _isSelected = false;
        private ImageSource _thumbnail;
        private ImageSource _cameraThumbnail;
        private string _objectType;
        private bool _supportReid;
        private bool _supportKeyDetailThumbnail;
        private ImageSource _fullContentThumbnail;
        private ImageSource _keyDetailThumbnail;

        public SearchResultModel SearchResultModel { get; set; } = new SearchResultModel();

        public ReidSearchCriteriaModel ReidSearchCriteria { get; set; } = new ReidSearchCriteriaModel();

        public event EventHandler OnReidSearchButtonClick;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private int _canvasWidth = 400;
        public int CanvasWidth
        {
            get => _canvasWidth;
            set
            {
                // Equal values return early without notification, and a new size only affects
                // traces parsed afterwards.
                if (value.Equals(_canvasWidth))
                    return;
                _canvasWidth = value;
                OnPropertyChanged("CanvasWidth");
            }
        }

        private int _canvasHeight = 300;
        public int CanvasHeight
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

        public ObservableCollection<VertexViewModel> Vertices { get; } = new ObservableCollection<VertexViewModel>();

        public ObservableCollection<VertexViewModel> Arrow { get; } = new ObservableCollection<VertexViewModel>();

        /// <summary>
        /// The initializer does not run UpdateVertex, so Vertices stays empty until WKTTrace is
        /// assigned.
        /// </summary>
        private string _wktTrace = "LINESTRING Z(0 0 0, 0 0 0)";
        public string WKTTrace
        {
            get => _wktTrace;
            set 
            { 
                _wktTrace = value;
                // Parsing runs before the notification, so bindings reading WKTTrace see the
                // matching vertices.
                UpdateVertex(_wktTrace);
                OnPropertyChanged("WKTTrace");
            }
        }

        public ImageSource Thumbnail
        {
            get => _thumbnail;
            set
            {
                _thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }        

        public ImageSource CameraThumbnail
        {
            get => _cameraThumbnail;
            set
            {
                _cameraThumbnail = value;
                OnPropertyChanged("CameraThumbnail");
            }
        }

        public string ObjectType
        {
            get => _objectType; 
            set
            {
                _objectType = value;
                OnPropertyChanged("ObjectType");
            }
        }

        /// <summary>
        /// This is computed on each read from the first vertex, and falls back to the origin when
        /// there are no vertices.
        /// </summary>
        public Point StartVertice
        {
            get
            {
                if (Vertices.Count > 0)
                {
                    return Vertices[0].Point;
                }
                return new Point(0.0, 0.0);
            }
        }

        public string StartTime { get; set; }

        public bool SupportReid { 
            get => _supportReid;
            set
            {
                _supportReid = value;
                OnPropertyChanged("SupportReid");
            }
        }
        
        public bool SupportKeyDetailThumbnail 
        {
            get => _supportKeyDetailThumbnail;
            set
            {
                _supportKeyDetailThumbnail = value;
                OnPropertyChanged("SupportKeyDetailThumbnail");
            }
        }

        public ImageSource FullContentThumbnail
        {
            get => _fullContentThumbnail;
            set 
            { 
                _fullContentThumbnail = value;
                // Key detail is shown unless it is null or full content was chosen. With the
                // default KeyDetail choice and no key-detail image, full content is shown; setting
                // a key-detail image later switches the display to it.
                Thumbnail = _keyDetailThumbnail == null || _thumbnailChoice == ThumbnailType.FullContent ? _fullContentThumbnail : _keyDetailThumbnail;
            }
        }

        public ImageSource KeyDetailThumbnail
        {
            get => _keyDetailThumbnail;
            set 
            { 
                _keyDetailThumbnail = value;
                Thumbnail = _keyDetailThumbnail == null || _thumbnailChoice == ThumbnailType.FullContent ? _fullContentThumbnail : _keyDetailThumbnail;
                // SupportKeyDetailThumbnail is true exactly when a key-detail image is present.
                SupportKeyDetailThumbnail = _keyDetailThumbnail != null;
            }
        }

        private string _keyDetailText = string.Empty;
        public string KeyDetailText
        {
            get => _keyDetailText;
            set
            {
                _keyDetailText = value;
                OnPropertyChanged("KeyDetailText");
            }
        }

        /// <summary>
        /// The default of KeyDetail means the key-detail image is preferred whenever one exists.
        /// </summary>
        private string _thumbnailChoice = ThumbnailType.KeyDetail;
        public string ThumbnailChoice 
        { 
            get => _thumbnailChoice; 
            set
            {
                _thumbnailChoice = value;
                OnPropertyChanged("ThumbnailChoice");
            }
        }

        public ICommand ReidSearchCommand { get; private set; }
        public ICommand ShowKeyDetailThumbnailCommand { get; private set; }
        public ICommand ShowFullContentThumbnailCommand { get; private set; }

        public SearchResultViewModel()
        {
            ReidSearchCommand = new RelayCommand(ExecuteReidSearchCommand);
            ShowKeyDetailThumbnailCommand = new RelayCommand(ExecuteShowKeyDetailThumbnailCommand);
            ShowFullContentThumbnailCommand = new RelayCommand(ExecuteShowFullContentThumbnailCommand);
        }


        /// <summary>
        /// This only raises the event, passing this result as the sender.
        /// </summary>
        private void ExecuteReidSearchCommand(object obj)
        {
            OnReidSearchButtonClick?.Invoke(this, EventArgs.Empty);
        }

        private void ExecuteShowKeyDetailThumbnailCommand(object obj)
        {
            // This assigns the key-detail image directly and records the choice, so later image
            // setters keep showing key detail.
            Thumbnail = KeyDetailThumbnail;
            ThumbnailChoice = ThumbnailType.KeyDetail;
        }

        private void ExecuteShowFullContentThumbnailCommand(object obj)
        {
            Thumbnail = FullContentThumbnail;
            ThumbnailChoice = ThumbnailType.FullContent;
        }

        /// <summary>
        /// This uses the same parsing and arrow steps as the trace view: both collections are
        /// cleared, and each coordinate is scaled by the canvas size over 10000. With the default
        /// 400×300 canvas, (5000, 5000) becomes (200, 150). Invalid WKT leaves both collections
        /// empty.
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
                    var vertex = new VertexViewModel()
                    {
                        Point = new Point(coord.X* _canvasWidth/10000, coord.Y* _canvasHeight / 10000),
                        Index = Vertices.Count
                    };
                    Vertices.Add(vertex);
                }

                // arrow data
                var p1 = Vertices[Vertices.Count - 1].Point;
                // At least two coordinates are needed; with one, the Count-2 lookup throws and the
                // catch leaves the points drawn without an arrow.
                var slopeAngle = Math.Atan2(p1.Y - Vertices[Vertices.Count - 2].Point.Y, p1.X - Vertices[Vertices.Count - 2].Point.X) * 180 / Math.PI;
                double arrowSize = 12;
                // The tip lies 12 units past the last point along the final segment, and the barbs
                // lie 12 units back from the tip at ±20°. For a last segment (0,0)→(0,10), the tip
                // is (0,22) and the barbs are about (4.10,10.72) and (−4.10,10.72).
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

        /// <summary>
        /// Decodes a base64 image. Null or empty input, malformed base64 and an image that fails to
        /// decode all return null instead of throwing.
        /// </summary>
        public static BitmapImage LoadBase64(string base64)
        {
            if (string.IsNullOrEmpty(base64))
            {
                return null;
            }
            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                return image;
            }
            catch (Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// This reuses the command handlers, passing null because they ignore their parameter.
        /// </summary>
        public void SetThumbnailDisplay(bool isKeyDetail)
        {
            if(isKeyDetail)
            {
                ExecuteShowKeyDetailThumbnailCommand(null);
            }
            else
            {
                ExecuteShowFullContentThumbnailCommand(null);
            }
        }


        /// <summary>
        /// ThumbnailChoice is stored as one of these strings, and the image setters compare it
        /// against FullContent.
        /// </summary>
        public static class ThumbnailType
        {
            public const string FullContent = "FullContent";
            public const string KeyDetail = "KeyDetail";
        }
    }
}
