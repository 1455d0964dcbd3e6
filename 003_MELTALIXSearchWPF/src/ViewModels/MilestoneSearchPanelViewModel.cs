/*
 * Holds the bindable state of a milestone search panel: a re-identification flag, face and body
 * thumbnails, two re-search mode strings, a theme flag and a criteria summary. The constructor
 * wires five commands to private handlers, and each handler turns a button press into a
 * notification to outside code. The three result-filter commands follow one path: they store a
 * mode option in ButtonReSearchMode, then pass that value to FilterResultButtonClickEvent. The
 * clear command resets the search state before raising its event.
 */
using System;
using System.Windows.Input;
using MELTALIX.Search.WPF.Commands;
using System.Windows.Media;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class MilestoneSearchPanelViewModel : ViewModelBase
    {
        private bool _isReidSearch;
        /// <summary>
        /// Like the other notifying properties here, the setter raises PropertyChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public bool IsReidSearch
        {
            get
            {
                return _isReidSearch;
            }
            set
            {
                _isReidSearch = value;
                OnPropertyChanged(nameof(IsReidSearch));
            }
        }
        /// <summary>
        /// Created along with the panel; its setter raises no change notification, so a replacement
        /// instance is not announced to bindings.
        /// </summary>
        public SearchCriteriaSummaryViewModel SummaryViewModel { get; set; } = new SearchCriteriaSummaryViewModel();

        private ImageSource _bodyThumbnail;
        public ImageSource BodyThumbnail
        {
            get { return _bodyThumbnail; }
            set
            {
                _bodyThumbnail = value;
                OnPropertyChanged(nameof(BodyThumbnail));
            }
        }
        
        private ImageSource _faceThumbnail;
        public ImageSource FaceThumbnail
        {
            get { return _faceThumbnail; }
            set
            {
                _faceThumbnail = value;
                OnPropertyChanged(nameof(FaceThumbnail));
            }
        }

        private string _reSearchMode;
        /// <summary>
        /// Set from outside and reset to null by the clear command; the filter buttons never touch
        /// it.
        /// </summary>
        public string ReSearchMode
        {
            get { return _reSearchMode; }
            set
            {
                _reSearchMode = value;
                OnPropertyChanged(nameof(ReSearchMode));
            }
        }
        
        private string _buttonReSearchMode;
        /// <summary>
        /// Holds the last filter button chosen (All, Face or Body); the clear command leaves it as
        /// it is.
        /// </summary>
        public string ButtonReSearchMode
        {
            get { return _buttonReSearchMode; }
            set
            {
                _buttonReSearchMode = value;
                OnPropertyChanged(nameof(ButtonReSearchMode));
            }
        }
        
        /// <summary>
        /// The field is public, so writing it directly skips the notification that the IsLightTheme
        /// setter raises.
        /// </summary>
        public bool _isLightTheme;
        public bool IsLightTheme
        {
            get { return _isLightTheme;}
            set
            {
                _isLightTheme = value;
                OnPropertyChanged(nameof(IsLightTheme));
            }
        }
        
        #region - Command
        public ICommand EditFilterCommand { get; private set; }
        public ICommand ClearReSearchCommand { get; private set; }
        
        public ICommand AllResultCommand { get; private set; }
        public ICommand FaceResultCommand { get; private set; }
        public ICommand BodyResultCommand { get; private set; }
        #endregion


        #region - event
        /// <summary>
        /// A public delegate field rather than an event: assigning with = replaces every earlier
        /// handler, and outside code can invoke it directly.
        /// </summary>
        public Action<string> FilterResultButtonClickEvent;
        public event EventHandler EditFilterButtonClickEvent;
        public event EventHandler ClearReSearchButtonClickEvent;

        #endregion

        public MilestoneSearchPanelViewModel()
        {
            this.EditFilterCommand = new RelayCommand(this.ExecuteEditFilterCommand);
            this.ClearReSearchCommand = new RelayCommand(this.ExecuteClearReSearchCommand);
            
            this.AllResultCommand = new RelayCommand(this.ExecuteAllResultCommand);
            this.FaceResultCommand = new RelayCommand(this.ExecuteFaceResultCommand);
            this.BodyResultCommand = new RelayCommand(this.ExecuteBodyResultCommand);
        }


        private void ExecuteEditFilterCommand(object obj)
        {
            // With no subscribers, the press has no effect.
            this.EditFilterButtonClickEvent?.Invoke(this, EventArgs.Empty);
        }
        private void ExecuteClearReSearchCommand(object obj)
        {
            // State is reset before the event fires, so handlers already see IsReidSearch false
            // and ReSearchMode null.
            this.IsReidSearch = false;
            this.ReSearchMode = null;
            this.ClearReSearchButtonClickEvent?.Invoke(this, EventArgs.Empty);
        }
        private void ExecuteAllResultCommand(object obj)
        {
            this.ButtonReSearchMode = SearchCriteriaData.ReSearchModeOption.All;
            // The handler receives the value just stored, for example the All option here, so it
            // matches ButtonReSearchMode.
            this.FilterResultButtonClickEvent?.Invoke(this.ButtonReSearchMode);
        }
        private void ExecuteFaceResultCommand(object obj)
        {
            this.ButtonReSearchMode = SearchCriteriaData.ReSearchModeOption.Face;
            this.FilterResultButtonClickEvent?.Invoke(this.ButtonReSearchMode);
        }
        private void ExecuteBodyResultCommand(object obj)
        {
            this.ButtonReSearchMode = SearchCriteriaData.ReSearchModeOption.Body;
            this.FilterResultButtonClickEvent?.Invoke(this.ButtonReSearchMode);
        }
    }
}
