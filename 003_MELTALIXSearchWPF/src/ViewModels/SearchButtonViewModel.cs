/*
 * Backs a search button that swaps with a cancel action. Clicking search hides the search button
 * and raises SearchStarted, and clicking cancel shows it again and raises QueryCanceled.
 * Visibility is changed before each event is raised, so handlers already see the new state.
 * ToggleButtonVisibility lets other code set the visibility without raising either event.
 */
using System;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class SearchButtonViewModel : ViewModelBase
    {
        private bool _isSearchEnabled;
        private bool _searchButtonVisible = true;

        public event EventHandler QueryCanceled;
        public event EventHandler SearchStarted;

        public RelayCommand SearchButton_ClickCommand { get; }
        public RelayCommand CancelButton_ClickCommand { get; }

        public bool IsSearchEnabled {
            get => _isSearchEnabled;
            set               
            {
                _isSearchEnabled = value;
                OnPropertyChanged("IsSearchEnabled");
            }
        }

        public bool SearchButtonVisible
        {
            get => _searchButtonVisible;
            set
            {
                _searchButtonVisible = value;
                OnPropertyChanged("SearchButtonVisible");
            }
        }

        public SearchButtonViewModel()
        {
            SearchButton_ClickCommand = new RelayCommand(SearchButtonClicked);
            CancelButton_ClickCommand = new RelayCommand(CancelQueryClicked);
        }

        private void SearchButtonClicked(object obj)
        {
            ToggleButtonVisibility(false);
            SearchStarted?.Invoke(this, EventArgs.Empty);
        }

        private void CancelQueryClicked(object obj)
        {
            ToggleButtonVisibility(true);
            QueryCanceled?.Invoke(this, EventArgs.Empty);
        }

        public void ToggleButtonVisibility(bool isVisible)
        {
            SearchButtonVisible = isVisible;
        }
    }
}
