/*
 * A named item with a selection flag that raises a change notification on every assignment, even
 * of the same value; Name never notifies.
 */
namespace MELTALIX.Search.WPF.ViewModels
{
    public class SelectableItemViewModel : ViewModelBase
    {
        public string Name { get; set; }

        private bool _isSelected;
        public bool IsSelected {
            get {
                return _isSelected;
            }
            set {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
