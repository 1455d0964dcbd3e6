/*
 * Edit control for the deep search filter, holding a search criteria view model. Every property
 * change is serialized into the filter's StringFilterValue text, which the search definition later
 * reads. Init raises the shared OverlayConfig flag, listens for scope changes, resets the criteria
 * when the filter text is empty, rebuilds the camera list from the scope and refreshes the
 * snapshot; Close undoes the flag, the subscription and the thumbnail. When exactly one camera is
 * selected, a snapshot of it is fetched in the background and cached per camera.
 */
using System;
using System.Windows;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using DeepSearchClient.Background;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using MELTALIX.Enhancer.Config;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.ViewModels;
using MELTALIX.Search.WPF.Views;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;

namespace DeepSearchClient.SearchUserControl
{
    /// <summary>
    /// Interaction logic for DeepSearchClientSearchFilterEditControl.xaml
    /// </summary>
    public partial class DeepSearchClientSearchFilterEditControl
    {
        private readonly SearchCriteriaViewModel _searchCriteriaViewModel;
        /// <summary>
        /// This snapshot cache is keyed by camera FQID and never cleared, so a camera seen once
        /// reuses its first image, even across Close and Init.
        /// </summary>
        private readonly ConcurrentDictionary<FQID, ImageSource> _snapshotDict = new ConcurrentDictionary<FQID, ImageSource>();
        /// <summary>
        /// The camera whose snapshot is shown; GetSnapshot compares against it to avoid refetching
        /// for the same camera.
        /// </summary>
        private Item _selectedCameraItem;

        public SearchCriteriaViewModel SearchCriteria
        {
            get { return _searchCriteriaViewModel; }
        }

        public DeepSearchClientSearchFilterEditControl()
        {
            InitializeComponent();
            // The flag starts false and is set true only by Init; Close clears it again.
            MELTALIX.Enhancer.Config.OverlayConfig.DeepSearchFilterSelected = false;
            _searchCriteriaViewModel = new SearchCriteriaViewModel();
            // This is subscribed once in the constructor and never removed, so criteria changes
            // keep updating the filter value even after Close.
            _searchCriteriaViewModel.PropertyChanged += SearchCriteriaViewModel_PropertyChanged;
            DataContext = this;
        }

        public override void Init()
        {
            OverlayConfig.DeepSearchFilterSelected = true;
            SearchScope.Changed += SearchScope_Changed;
            // An empty text means no criteria were saved yet, as with a freshly created filter
            // value, so the view model starts from its defaults. Otherwise the existing state is
            // kept.
            if (string.IsNullOrEmpty(((StringFilterValue)FilterValue).Text))
            {
                _searchCriteriaViewModel.Reset();
            }

            SetupCameraList();
            GetSnapshot();
        }

        public override void Close()
        {
            OverlayConfig.DeepSearchFilterSelected = false;
            _selectedCameraItem = null;
            _searchCriteriaViewModel.RuleFilter.CameraThumbnail = null;
            SearchScope.Changed -= SearchScope_Changed;
        }

        private void SearchScope_Changed(object sender, EventArgs e)
        {
            Trace.WriteLine($"SearchScope_Changed => {SearchScope.Items.Count()} {e}");
            SetupCameraList();
            GetSnapshot();
        }

        private void SearchCriteriaViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var searchCriteriaModel = new SearchCriteriaModel();
            // The whole criteria model is saved and turned into text with ToString on every
            // change, so the filter text always reflects the latest state.
            _searchCriteriaViewModel.SaveModel(searchCriteriaModel);
            ((StringFilterValue)FilterValue).Text = searchCriteriaModel.ToString();
            // Only a change to the camera selection triggers a new snapshot.
            if (e.PropertyName.Equals("CameraSelection"))
            {
                GetSnapshot();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog edits this same view model instance, so its changes flow back through
            // PropertyChanged into the filter value.
            var milestoneSearchCriteriaWindow = new MilestoneSearchCriteriaWindow(_searchCriteriaViewModel)
            {
                Owner = Application.Current.MainWindow
            };
            milestoneSearchCriteriaWindow.ShowDialog();
        }

        private void SetupCameraList()
        {
            _searchCriteriaViewModel.CameraSelection.ClearCameraList();
            foreach (var item in SearchScope.Items)
            {
                // Only scope cameras found in the background plugin's capability table with a
                // nonzero capability are listed. Cameras missing from the table, or with
                // capability 0, are left out. The table is keyed by the object id as a string.
                if (BackgroundCapabilityPlugin.CameraCapabilityDict.ContainsKey(item.FQID.ObjectId.ToString()))
                {
                    var capability = BackgroundCapabilityPlugin.CameraCapabilityDict[item.FQID.ObjectId.ToString()];
                    if (capability != 0)
                    {
                        _searchCriteriaViewModel.CameraSelection.AddCamera(new CameraModel
                        {
                            Name = item.Name ?? "",
                            CameraGuid = $"{item.FQID.ObjectId}",
                            VCACapability = capability
                        });
                    }
                }
            }
            // Every listed camera starts out selected, so a scope with several capable cameras
            // gives no single selection and no snapshot.
            _searchCriteriaViewModel.CameraSelection.Cameras.ToList().ForEach(item => item.IsSelected = true);
        }

        private void GetSnapshot()
        {
            // With zero or several cameras selected nothing changes, and the current thumbnail
            // stays as it is.
            if (_searchCriteriaViewModel.CameraSelection.SelectedGuids.Count == 1)
            {
                var guid = Guid.Parse(_searchCriteriaViewModel.CameraSelection.SelectedGuids.First());
                var item = Configuration.Instance.GetItem(guid, Kind.Camera);
                // A snapshot is refetched when no camera was shown yet, when the camera changed,
                // or when the thumbnail was cleared, as Close does.
                if (_selectedCameraItem == null || _selectedCameraItem.FQID != item.FQID || _searchCriteriaViewModel.RuleFilter.CameraThumbnail == null)
                {
                    _selectedCameraItem = item;
                    if (_snapshotDict.ContainsKey(_selectedCameraItem.FQID))
                    {
                        _searchCriteriaViewModel.RuleFilter.CameraThumbnail = _snapshotDict[_selectedCameraItem.FQID];
                    }
                    else
                    {
                        // A placeholder image from the assembly's resources is shown while the
                        // snapshot loads.
                        _searchCriteriaViewModel.RuleFilter.CameraThumbnail = new BitmapImage(new Uri("pack://application:,,,/ElmeTix;component/Images/ConnectingToServer.png", UriKind.RelativeOrAbsolute));
                        // A local copy keeps the task on the camera chosen now, even if
                        // _selectedCameraItem changes before the task finishes.
                        var cameraItem = _selectedCameraItem;
                        Task.Run(() =>
                        {
                            Trace.WriteLine("SearchFilterEditControl Start getting snapshot " + cameraItem.Name);
                            var bvs = new BitmapVideoSource(cameraItem);
                            bvs.Init(400, 300, BitmapFormat.RGB888);
                            // Takes the camera's newest frame at 400 by 300 in RGB888. With no
                            // data, the thumbnail is cleared and nothing is cached, so the next
                            // call tries again.
                            var data = bvs.GetEnd();
                            if (data != null)
                            {
                                var image = data.ConvertToBitmapSource();
                                // If two fetches for the same camera overlap, TryAdd keeps the
                                // first image while the thumbnail shows whichever fetch finishes
                                // last.
                                _snapshotDict.TryAdd(cameraItem.FQID, image);
                                Dispatcher.Invoke(() =>
                                {
                                    _searchCriteriaViewModel.RuleFilter.CameraThumbnail = image;
                                });
                            }
                            else
                            {
                                Dispatcher.Invoke(() =>
                                {
                                    _searchCriteriaViewModel.RuleFilter.CameraThumbnail = null;
                                });
                            }
                            bvs.Close();
                            Trace.WriteLine("SearchFilterEditControl Got snapshot " + cameraItem.Name);
                        }).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
