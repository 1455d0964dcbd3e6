/*
 * Shows one deep search result. Init copies the object thumbnail, WKT trace and local start time
 * into a view model bound by the XAML. It then either uses the camera snapshot already on the
 * result, or polls SnapshotSearcher.SnapshotDict from a background task until the snapshot for
 * that camera and trimmed time appears. IsLoading stays true until a snapshot is shown, and Close
 * cancels the polling.
 */
using DeepSearchClient.SearchAgent;
using DeepSearchClient.SearchAgent.Core;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform.Search;
using MELTALIX.Search.WPF.ViewModels;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace DeepSearchClient.SearchUserControl
{
    /// <summary>
    /// Interaction logic for DeepSearchClientResultUserControl.xaml
    /// </summary>
    public partial class DeepSearchClientResultUserControl
    {
        /// <summary>
        /// This is created only when polling starts, so it stays null for results that arrived with
        /// a snapshot; Close uses null-conditional calls for that case.
        /// </summary>
        private CancellationTokenSource _cts;

        public MilestoneSearchResultViewModel SearchResult { get; private set; }

        public static readonly System.Windows.DependencyProperty IsLoadingProperty =
            System.Windows.DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(DeepSearchClientResultUserControl));

        /// <summary>True while the camera's snapshot of the result is being looked up.</summary>
        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public DeepSearchClientResultUserControl()
        {
            InitializeComponent();
            // Binding to the control itself lets the XAML reach SearchResult and IsLoading
            // directly.
            DataContext = this;

            SearchResult = new MilestoneSearchResultViewModel();
        }

        public override void Close()
        {
            _cts?.Cancel();
            _cts?.Dispose();
        }

        public override void Init(SearchResultData searchResultData)
        {
            IsLoading = true;
            var result = (DeepSearchClientSearchResultData)searchResultData;
            SearchResult.Thumbnail = MilestoneSearchResultViewModel.LoadBase64(result.ObjectThumbnail);
            SearchResult.WKTTrace = result.ObjectTrace;
            // The begin time is converted to local time and shown on a 24-hour clock, for example
            // 14:05:09.
            SearchResult.StartTime = result.BeginTime.ToLocalTime().ToString("HH:mm:ss");

            if (result.CameraThumbnail != null)
            {
                SearchResult.CameraThumbnail = result.CameraThumbnail;
                IsLoading = false;
            }
            else
            {
                _cts = new CancellationTokenSource();

                Task.Run(() =>
                {
                    // The loop checks every 100 ms until the snapshot is found or Close cancels.
                    // The lookup keys are the camera's FQID and then the local begin time passed
                    // through SnapshotSearcher.TrimDate, which must equal the key the searcher
                    // stored.
                    while (!_cts.IsCancellationRequested)
                    {
                        var snapshotTime = SnapshotSearcher.TrimDate(result.BeginTime.ToLocalTime());
                        if (SnapshotSearcher.SnapshotDict.ContainsKey(result.Item.FQID) &&
                            SnapshotSearcher.SnapshotDict[result.Item.FQID].ContainsKey(snapshotTime))
                        {
                            // The view model and the dependency property belong to the UI thread,
                            // so the update is marshalled there with Dispatcher.Invoke before the
                            // loop stops.
                            Dispatcher.Invoke(() =>
                            {
                                SearchResult.CameraThumbnail = SnapshotSearcher.SnapshotDict[result.Item.FQID][snapshotTime];
                                IsLoading = false;
                            });
                            break;
                        }

                        Thread.Sleep(100);
                    }
                }).ConfigureAwait(false);
            }
        }
    }
}
