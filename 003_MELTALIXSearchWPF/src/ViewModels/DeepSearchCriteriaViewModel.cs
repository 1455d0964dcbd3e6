/*
 * Wraps a ReSearchViewModel and exposes pass-through setters that push the thumbnails, key-detail
 * text and object type into it, alongside an IsReidSearch flag. The child is built in the
 * constructor. Its clear-button event is wired to set IsReidSearch back to false, so the child
 * raising that event is what ends a re-id search here.
 */
using System.Windows.Media;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class DeepSearchCriteriaViewModel : SearchCriteriaViewModel
    {
        private ReSearchViewModel _reSearchViewModel;
        private bool _isReidSearch;

        public ReSearchViewModel ReSearchViewModel { 
            get => _reSearchViewModel; 
            set
            {
                _reSearchViewModel = value;
                OnPropertyChanged("ReSearchViewModel");
            }
        }

        public bool IsReidSearch { 
            get => _isReidSearch;
            set
            {
                _isReidSearch = value;
                OnPropertyChanged("IsReidSearch");
            }
        }

        public DeepSearchCriteriaViewModel()
        {
            Init();
        }

        private void Init()
        {
            this.ReSearchViewModel = new ReSearchViewModel();
            // The handler is attached only to the instance created here; a ReSearchViewModel
            // assigned later through the property is not subscribed, and its clear button would
            // leave IsReidSearch unchanged.
            this.ReSearchViewModel.ClearReSearchButtonClickEvent += (sender, e) => IsReidSearch = false;
        }

        public void SetFullContentThumbnail(ImageSource fullContentThumbnail)
        {
            this.ReSearchViewModel.FullContentThumbnail = fullContentThumbnail;
        }

        public void SetKeyDetailThumbnail(ImageSource keyDetailThumbnail)
        {
            this.ReSearchViewModel.KeyDetailThumbnail = keyDetailThumbnail;
        }

        public void SetKeyDetailText(string keyDetailText)
        {
            this.ReSearchViewModel.KeyDetailText = keyDetailText;
        }

        public void SetObjectType(string objectType)
        {
            this.ReSearchViewModel.ObjectType = objectType;
        }
    }
}
