/*
 * Collects search results tagged with a query id into one master list and two filtered lists (key
 * detail and full content), then shows one of them, sorted by begin time, in pages of PageSize
 * items. CurrentResultViewModels always points at whichever list is selected, and sorting, the
 * result message, page counts and the visible page all read through it. Callers start with
 * StartNewQuery, then assign SearchGuid and feed results through AddQueryResult, and finish with
 * UpdateOnQueryEnd. Camera thumbnails arrive separately and are matched to results by camera and
 * hour. Clicks, export and re-search requests are passed on as events instead of being handled
 * here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Commands = MELTALIX.Search.WPF.Commands;
using Constants = MELTALIX.Search.WPF.Constants;
using System.Threading;
using System.Threading.Tasks;
using MELTALIX.Search.WPF.Models;
using System.Windows;
using SearchResultModel = MELTALIX.Search.WPF.Models.SearchResultModel;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchResultWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Replaced on every page step, so a fill still running for the previous page stops adding
        /// items once a newer one starts.
        /// </summary>
        private CancellationTokenSource _updatePageItemsCancellationTokenSource;

        /// <summary>
        /// Results whose query id differs are dropped by AddQueryResult. StartNewQuery resets this
        /// to Guid.Empty, so it has to be assigned after that call for the new query's results to
        /// be accepted.
        /// </summary>
        public Guid SearchGuid { get; set; }

        public ICommand GroupBoxClickCommand { get; }

        public event EventHandler<SearchResultModel> GroupBoxClickEvent;

        public ICommand ExportResultCommand { get; }

        public event EventHandler<List<SearchResultModel>> ExportButtonClickEvent;

        public event EventHandler<SearchResultViewModel> ReSearchButtonClickEvent;

        private double _verticalOffset;
        private bool _pageInfoVisible;
        private bool _isExportButtonEnabled;
        private bool _isResearch;
        private bool _canGoNext;
        private bool _canGoPrevious;
        private string _pageInfo;
        private int _totalPages;
        /// <summary>
        /// The key is the display text taken from Constants.ResultOrder. A Value of false sorts
        /// newest first and true sorts oldest first.
        /// </summary>
        private KeyValuePair<string, bool> _selectedResultOrder;

        /// <summary>
        /// Holds a reference to ResultViewModels, KeyDetailResultViewModels or
        /// FullContentResultViewModels, never a copy. A result added to the master list therefore
        /// shows at once while "All" is selected.
        /// </summary>
        public BindingList<SearchResultViewModel> CurrentResultViewModels { get; set; }
        /// <summary>
        /// Stays null until UpdateCurrentPageItems first creates it and raises the change
        /// notification.
        /// </summary>
        public ObservableCollection<SearchResultViewModel> CurrentPageResultViewModels { get; set; }
        /// <summary>
        /// Keeps every thumbnail event received, so a result that arrives after its thumbnail can
        /// still find it. Every read and write locks on the list itself.
        /// </summary>
        private List<Constants.CameraThumbnailEventArgs> _cameraThumbnailEventArgsCache = new List<Constants.CameraThumbnailEventArgs>();

        /// <summary>
        /// Button mode to restore when a re-identification search ends, because a re-search forces
        /// the panel to "All".
        /// </summary>
        private string _backupButtonSearchMode = "All";

        public BindingList<SearchResultViewModel> ResultViewModels
        {
            get; set;
        } = new BindingList<SearchResultViewModel>();
        public BindingList<SearchResultViewModel> KeyDetailResultViewModels
        {
            get; set;
        } = new BindingList<SearchResultViewModel>();
        public BindingList<SearchResultViewModel> FullContentResultViewModels
        {
            get; set;
        } = new BindingList<SearchResultViewModel>();
        public SearchModePanelViewModel SearchModePanelViewModel
        {
            get; set;
        }
        public ExportStatusButtonViewModel ExportStatusButtonViewModel
        {
            get; set;
        }

        private string _resultMessage = string.Empty;
        public string ResultMessage
        {
            get
            {
                return _resultMessage;
            }
            set
            {
                _resultMessage = value;
                OnPropertyChanged(nameof(ResultMessage));
            }
        }

        /// <summary>
        /// Once the master list holds this many results, later ones are discarded and the message
        /// gains a trailing "+".
        /// </summary>
        public int MaximumResult => 200;

        public double VerticalOffset
        {
            get => _verticalOffset;
            set
            {
                _verticalOffset = value;
                OnPropertyChanged(nameof(VerticalOffset));
            }
        }

        public bool PageInfoVisible
        {
            get => _pageInfoVisible;
            set
            {
                _pageInfoVisible = value;
                OnPropertyChanged(nameof(PageInfoVisible));
            }
        }
        public bool IsExportButtonEnabled
        {
            get => _isExportButtonEnabled;
            set
            {
                _isExportButtonEnabled = value;
                OnPropertyChanged(nameof(IsExportButtonEnabled));
            }
        }

        /// <summary>
        /// The setter pushes the flag into the panel, so SearchModePanelViewModel must already
        /// exist; the constructor creates it first.
        /// </summary>
        public bool IsReSearch
        {
            get => _isResearch;
            set
            {
                _isResearch = value;
                this.SearchModePanelViewModel.IsReidSearch = IsReSearch;
                OnPropertyChanged(nameof(IsReSearch));
            }
        }

        private int _pageSize = 24;
        public int PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
                OnPropertyChanged(nameof(PageSize));
                UpdatePageInfo();
            }
        }

        private int _currentPage = 1;
        /// <summary>
        /// Setting the same value returns before UpdatePageInfo runs, which is why
        /// ClearPreviousResult refreshes the page info itself after resetting to page 1.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage == value) return;
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
                UpdatePageInfo();
            }
        }

        public bool CanGoNext
        {
            get => _canGoNext;
            set
            {
                _canGoNext = value;
                OnPropertyChanged(nameof(CanGoNext));
            }
        }
        public bool CanGoPrevious
        {
            get => _canGoPrevious;
            set
            {
                _canGoPrevious = value;
                OnPropertyChanged(nameof(CanGoPrevious));
            }
        }

        public string PageInfo
        {
            get => _pageInfo;
            set
            {
                _pageInfo = value;
                OnPropertyChanged(nameof(PageInfo));
            }
        }
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        /// <summary>
        /// Setting this re-sorts the current list and redraws the page. During construction
        /// CurrentResultViewModels is still null, so both steps return early.
        /// </summary>
        public KeyValuePair<string, bool> SelectedResultOrder
        {
            get => _selectedResultOrder;
            set
            {
                _selectedResultOrder = value;
                OnPropertyChanged(nameof(SelectedResultOrder));
                SortResultViewModels();
                UpdatePage();
            }
        }

        public ICommand PreviousPageCommand => new Commands.RelayCommand(ExecutePreviousPageCommand);

        public ICommand NextPageCommand => new Commands.RelayCommand(ExecuteNextPageCommand);

        /// <summary>
        /// The page number is not clamped here; staying within 1 and TotalPages depends on
        /// CanGoPrevious and CanGoNext.
        /// </summary>
        private void ExecutePreviousPageCommand(object obj)
        {
            CurrentPage--;
            UpdatePageItems();
        }

        private void ExecuteNextPageCommand(object obj)
        {
            CurrentPage++;
            UpdatePageItems();
        }

        /// <summary>
        /// Cancels and disposes any earlier fill before starting a new one. It then fills the page
        /// in the background and scrolls back to the top at once, without waiting for the fill.
        /// </summary>
        private void UpdatePageItems()
        {
            _updatePageItemsCancellationTokenSource?.Cancel();
            _updatePageItemsCancellationTokenSource?.Dispose();
            _updatePageItemsCancellationTokenSource = new CancellationTokenSource();
            var token = _updatePageItemsCancellationTokenSource.Token;

            _ = Task.Run(async () => await UpdatePageItemsAsync(token));

            VerticalOffset = 0;
        }

        private async Task UpdatePageItemsAsync(CancellationToken token)
        {
            try
            {
                // The page slice: page 3 with a size of 24 skips 48 items and takes up to 24,
                // which gives items 49 to 72.
                var items = await Application.Current.Dispatcher.InvokeAsync(() => CurrentResultViewModels
                    .Skip((_currentPage - 1) * PageSize)
                    .Take(PageSize)
                    .ToList());

                // Each change to the UI collection is queued separately at Background priority, so
                // input and rendering can run between additions. The token is checked inside every
                // dispatch because a newer page may have started meanwhile.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    if (token.IsCancellationRequested) return;
                    CurrentPageResultViewModels.Clear();
                }, System.Windows.Threading.DispatcherPriority.Background);

                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (token.IsCancellationRequested) return;
                        CurrentPageResultViewModels.Add(items[index]);
                    }, System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Edits the target in place, so bindings keep the same collection and unchanged slots
        /// raise no events. Example: going from 5 items to 3 replaces slots 0 to 2 only where the
        /// reference differs, then removes index 4 and then 3, working from the end so the
        /// remaining indices stay valid.
        /// </summary>
        private void ReplaceCollection(ObservableCollection<SearchResultViewModel> target, List<SearchResultViewModel> newItems)
        {
            int minCount = Math.Min(target.Count, newItems.Count);
            for (int i = 0; i < minCount; i++)
            {
                if (!ReferenceEquals(target[i], newItems[i]))
                    target[i] = newItems[i];
            }
            if (target.Count > newItems.Count)
            {
                for (int i = target.Count - 1; i >= newItems.Count; i--)
                    target.RemoveAt(i);
            }
            else if (target.Count < newItems.Count)
            {
                for (int i = target.Count; i < newItems.Count; i++)
                    target.Add(newItems[i]);
            }
        }

        /// <summary>
        /// Synchronous counterpart used after adding, sorting or filtering results. It slices the
        /// same way as UpdatePageItemsAsync but diffs the slice into the page collection.
        /// </summary>
        private void UpdateCurrentPageItems()
        {
            if (CurrentResultViewModels == null)
                return;

            if (CurrentPageResultViewModels == null)
            {
                CurrentPageResultViewModels = new ObservableCollection<SearchResultViewModel>();
                OnPropertyChanged(nameof(CurrentPageResultViewModels));
            }

            int skip = (_currentPage - 1) * PageSize;
            List<SearchResultViewModel> newItems = CurrentResultViewModels.Skip(skip).Take(PageSize).ToList();

            ReplaceCollection(CurrentPageResultViewModels, newItems);
        }

        public LoadingIconViewModel LoadingIconViewModel { get; set; }
        private Visibility _loadingVisible = Visibility.Hidden;
        public Visibility LoadingVisible
        {
            get => _loadingVisible;
            set
            {
                _loadingVisible = value;
                OnPropertyChanged(nameof(LoadingVisible));
            }
        }

        /// <summary>
        /// Order matters here. The panel must exist before IsReSearch is ever set.
        /// SelectedResultOrder is assigned while CurrentResultViewModels is still null, so its sort
        /// and page refresh are skipped until the final step points the current list at the master
        /// list.
        /// </summary>
        public SearchResultWindowViewModel()
        {
            LoadingIconViewModel = new LoadingIconViewModel { IsRunning = true };

            SearchModePanelViewModel = new SearchModePanelViewModel();
            // Whenever the panel reports a ButtonSearchMode change, the results are re-filtered
            // through ButtonSearchModeChanged.
            SearchModePanelViewModel.PropertyChanged += ButtonSearchModeChanged;
            ExportStatusButtonViewModel = new ExportStatusButtonViewModel();
            GroupBoxClickCommand = new Commands.RelayCommand(ExecuteGroupBoxClickCommand);
            ExportResultCommand = new Commands.RelayCommand(ExecuteExportResultCommand);
            SelectedResultOrder = Constants.Constants.ResultOrder.FirstOrDefault();
            CurrentResultViewModels = ResultViewModels;
        }

        public override void Dispose()
        {
        }


        /// <summary>
        /// Clears the selection on every result, not only on the current page, so at most one
        /// result stays selected. Results without a model are ignored.
        /// </summary>
        private void ExecuteGroupBoxClickCommand(object obj)
        {
            if (obj is SearchResultViewModel searchResultViewModel)
            {
                if (searchResultViewModel.SearchResultModel == null)
                {
                    return;
                }

                ResultViewModels.ToList().ForEach(vm => vm.IsSelected = false);
                searchResultViewModel.IsSelected = true;

                GroupBoxClickEvent?.Invoke(this, searchResultViewModel.SearchResultModel);
            }
        }

        /// <summary>
        /// Exports the whole master list, whatever filter or page is showing.
        /// </summary>
        private void ExecuteExportResultCommand(object obj)
        {
            List<SearchResultModel> resultModels = new List<SearchResultModel>();
            foreach (SearchResultViewModel resultViewModel in ResultViewModels)
            {
                resultModels.Add(resultViewModel.SearchResultModel);
            }

            ExportButtonClickEvent?.Invoke(this, resultModels);
        }
        private void ResultViewModel_OnReidSearchButtonClick(object sender, EventArgs e)
        {
            if (sender is SearchResultViewModel senderResultViewModel)
            {
                ReSearchButtonClickEvent?.Invoke(this, senderResultViewModel);
            }
        }

        /// <summary>
        /// The cap is checked before the query id, so once the list is full every call only
        /// refreshes the message. An accepted result is subscribed for re-search, filed into its
        /// category list and matched against the cached thumbnails. The current list is then
        /// re-sorted and the page redrawn. Lists that are not showing get sorted when they are
        /// switched in.
        /// </summary>
        public void AddQueryResult(Guid queryGuid, SearchResultViewModel resultViewModel)
        {
            if (ResultViewModels.Count >= MaximumResult)
            {
                UpdateResultMessage();
                return;
            }

            if (queryGuid != SearchGuid)
            {
                return;
            }

            // Removed again in ClearPreviousResult, so cleared results stop forwarding re-search
            // clicks.
            resultViewModel.OnReidSearchButtonClick += ResultViewModel_OnReidSearchButtonClick;
            ResultViewModels.Add(resultViewModel);
            UpdateCategoryQueryResult(resultViewModel);
            UpdateOneResultCameraThumbnail(resultViewModel);

            SortResultViewModels();
            UpdateResultMessage();

            UpdatePage();

        }

        /// <summary>
        /// In re-identification mode a result joins each list whose score is non-empty and not "0",
        /// so it can appear in both lists or in neither. Otherwise a key-detail thumbnail wins, and
        /// a result goes to the full-content list only when it has no key-detail thumbnail.
        /// </summary>
        private void UpdateCategoryQueryResult(SearchResultViewModel resultViewModel)
        {
            if (IsReSearch)
            {
                if (!string.IsNullOrEmpty(resultViewModel.SearchResultModel.ReidFaceScore)
                    && resultViewModel.SearchResultModel.ReidFaceScore != "0")
                {
                    KeyDetailResultViewModels.Add(resultViewModel);
                }

                if (!string.IsNullOrEmpty(resultViewModel.SearchResultModel.ReidBodyScore)
                && resultViewModel.SearchResultModel.ReidBodyScore != "0")
                {
                    FullContentResultViewModels.Add(resultViewModel);
                }
            }
            else
            {
                if (resultViewModel.KeyDetailThumbnail != null)
                {
                    KeyDetailResultViewModels.Add(resultViewModel);
                    return;
                }

                if (resultViewModel.FullContentThumbnail != null)
                {
                    FullContentResultViewModels.Add(resultViewModel);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list in place with Clear and Add, so the same instance and its bindings
        /// remain. OrderBy is stable, so results with equal begin times keep their relative order.
        /// </summary>
        private void SortResultViewModels()
        {
            if (CurrentResultViewModels == null) return;

            List<SearchResultViewModel> sortedList;
            if (SelectedResultOrder.Value == false)
            {
                sortedList = CurrentResultViewModels.OrderByDescending(x => x.SearchResultModel.BeginTime).ToList();
            }
            else
            {
                sortedList = CurrentResultViewModels.OrderBy(x => x.SearchResultModel.BeginTime).ToList();
            }

            CurrentResultViewModels.Clear();
            foreach (var item in sortedList)
            {
                CurrentResultViewModels.Add(item);
            }
        }

        private void UpdatePage()
        {
            UpdatePageInfo();
            UpdateCurrentPageItems();
        }

        private void UpdatePageInfo()
        {
            if (CurrentResultViewModels == null) return;

            // Example: 50 results with a page size of 24 give a ceiling of 2.08, which is 3 pages.
            // On page 2, 48 is less than 50, so next is allowed; on page 3, 72 is not, so it is
            // blocked. Zero results give 0 pages and hide the page info.
            TotalPages = (int)Math.Ceiling(CurrentResultViewModels.Count / (double)PageSize);
            PageInfoVisible = TotalPages > 0;
            CanGoPrevious = _currentPage > 1;
            CanGoNext = _currentPage * PageSize < CurrentResultViewModels.Count;
            PageInfo = $"Page {CurrentPage} / {TotalPages}";
        }

        /// <summary>
        /// Results are cleared only when the type actually changes. Vehicles always use the full
        /// list, whatever the button mode; other types follow the panel's mode.
        /// </summary>
        public void UpdateObjectType(string objectType)
        {
            if (SearchModePanelViewModel.ObjectType != objectType)
            {
                SearchModePanelViewModel.ObjectType = objectType;
                ClearPreviousResult();
                if (SearchModePanelViewModel.ObjectType == SearchCriteriaData.ObjectType.Vehicle)
                {
                    UpdateCurrentResultViewModels("All");
                }
                else
                {
                    UpdateCurrentResultViewModels(SearchModePanelViewModel.ButtonSearchMode);
                }
            }
        }

        /// <summary>
        /// Saves the button mode when moving from a normal search to a re-search, and restores it
        /// when moving back. Both checks compare against the old IsReSearch, so they must run
        /// before that property is overwritten.
        /// </summary>
        public void StartNewQuery(bool isResearch)
        {
            LoadingVisible = Visibility.Visible;
            IsExportButtonEnabled = false;
            ExportStatusButtonViewModel.ResetExportStatus();
            SearchGuid = Guid.Empty;
            ClearPreviousResult();
            if (isResearch && !IsReSearch)
            {
                _backupButtonSearchMode = SearchModePanelViewModel.ButtonSearchMode;
            }
            else if (!isResearch && IsReSearch)
            {
                SearchModePanelViewModel.ButtonSearchMode = _backupButtonSearchMode;
            }

            IsReSearch = isResearch;

            if (IsReSearch)
            {
                // A re-search always starts from the unfiltered view.
                SearchModePanelViewModel.ButtonSearchMode = "All";
            }
        }

        public void UpdateOnQueryEnd()
        {
            LoadingVisible = Visibility.Hidden;
            IsExportButtonEnabled = ResultViewModels.Count > 0;
        }

        /// <summary>
        /// Handlers are detached before Clear, because after it the results can no longer be
        /// reached from here.
        /// </summary>
        private void ClearPreviousResult()
        {
            foreach (SearchResultViewModel resultViewModel in ResultViewModels)
            {
                resultViewModel.OnReidSearchButtonClick -= ResultViewModel_OnReidSearchButtonClick;
            }

            ResultViewModels?.Clear();
            KeyDetailResultViewModels?.Clear();
            FullContentResultViewModels?.Clear();
            CurrentPageResultViewModels?.Clear();
            CurrentPage = 1;
            UpdatePageInfo();
            UpdateResultMessage();
        }

        private void UpdateResultMessage()
        {
            // Counts the list currently shown; the plus tells that the master list is full. For
            // example, 200 gives "200+ results", 1 gives "1 result" and 0 gives "0 results".
            ResultMessage = $"{CurrentResultViewModels.Count}{(ResultViewModels.Count >= MaximumResult ? "+" : "")} result{(CurrentResultViewModels.Count == 1 ? "" : "s")}";
        }

        /// <summary>
        /// An empty path means the export failed. On success the button shows a checkmark for one
        /// second, then a folder. On failure it shows a cross for five seconds, then nothing.
        /// </summary>
        public async void UpdateExportPathAndStatus(string exportFilePath)
        {
            ExportStatusButtonViewModel.ExportPath = exportFilePath;

            if (exportFilePath != string.Empty)
            {
                ExportStatusButtonViewModel.ExportStatus = Constants.Constants.ExportStatus.Checkmark;
                await Task.Delay(1000);
                ExportStatusButtonViewModel.ExportStatus = Constants.Constants.ExportStatus.Folder;
            }
            else
            {
                ExportStatusButtonViewModel.ExportStatus = Constants.Constants.ExportStatus.Cross;
                await Task.Delay(5000);
                ExportStatusButtonViewModel.ExportStatus = Constants.Constants.ExportStatus.None;
            }
        }

        /// <summary>
        /// The list is switched first, so the message, sort and page counts all read the newly
        /// chosen list. The page is then reset to 1 before the page is redrawn.
        /// </summary>
        private void ButtonSearchModeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SearchModePanelViewModel.ButtonSearchMode))
            {
                UpdateCurrentResultViewModels(SearchModePanelViewModel.ButtonSearchMode);
                UpdateResultMessage();
                CurrentPage = 1;
                SortResultViewModels();
                UpdatePage();
            }
        }

        /// <summary>
        /// Any other mode string leaves the current list unchanged.
        /// </summary>
        private void UpdateCurrentResultViewModels(string filterMode)
        {
            if (filterMode == "All")
            {
                CurrentResultViewModels = ResultViewModels;
            }
            else if (filterMode == "KeyDetail")
            {
                CurrentResultViewModels = KeyDetailResultViewModels;
            }
            else if (filterMode == "FullContent")
            {
                CurrentResultViewModels = FullContentResultViewModels;
            }
        }

        /// <summary>
        /// Every event is cached, and then every result that still has no thumbnail tries to match
        /// again.
        /// </summary>
        public void UpdateCameraThumbnail(Constants.CameraThumbnailEventArgs cameraThumbnailEventArgs)
        {
            lock (_cameraThumbnailEventArgsCache)
            {
                _cameraThumbnailEventArgsCache.Add(cameraThumbnailEventArgs);
            }

            UpdateResultCameraThumbnail();
        }

        private void UpdateResultCameraThumbnail()
        {
            foreach (SearchResultViewModel resultViewModel in ResultViewModels)
            {
                UpdateOneResultCameraThumbnail(resultViewModel);
            }
        }

        private void UpdateOneResultCameraThumbnail(SearchResultViewModel resultViewModel)
        {
            if (resultViewModel == null || resultViewModel.SearchResultModel == null)
            {
                return;
            }

            // Once a result has a thumbnail, later events never replace it.
            if (resultViewModel.CameraThumbnail != null)
            {
                return;
            }

            DateTime searchResultBeginTime = resultViewModel.SearchResultModel.BeginTime;
            string targetCameraId = resultViewModel.SearchResultModel.CameraID;
            // The begin time is cut to the start of its hour, so 14:37:12 becomes 14:00:00 on the
            // same day. The camera is matched through Guid.ToString, which gives the lowercase
            // hyphenated form, so CameraID must be stored that way. The earliest cached match
            // wins. With no match the thumbnail stays null until a later event arrives.
            DateTime targetTimestamp = searchResultBeginTime.Date.AddHours(searchResultBeginTime.Hour);
            lock (_cameraThumbnailEventArgsCache)
            {
                resultViewModel.CameraThumbnail = _cameraThumbnailEventArgsCache
                       .Where(args => args.CameraGuid.ToString() == targetCameraId && args.Timestamp == targetTimestamp)
                       .Select(args => args.Thumbnail)
                       .FirstOrDefault();
            }
        }
    }
}
