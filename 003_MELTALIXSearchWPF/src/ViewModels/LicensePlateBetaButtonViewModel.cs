/*
 * Holds whether a popup is open and a command, built in the constructor, that opens it by setting
 * IsPopupOpen to true. Closing is left to any outside setter, and each set raises a change even
 * for the same value.
 */
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class LicensePlateBetaButtonViewModel : ViewModelBase
    {
        private bool _isPopupOpen;

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set
            {
                _isPopupOpen = value;
                OnPropertyChanged(nameof(IsPopupOpen));
            }
        }

        public RelayCommand OpenImageBetaInformationCommand { get; set; }

        public LicensePlateBetaButtonViewModel()
        {
            Init();
        }

        private void Init()
        {
            OpenImageBetaInformationCommand = new RelayCommand(OpenImageBetaInformation);
        }

        private void OpenImageBetaInformation(object obj)
        {
            IsPopupOpen = true;
        }
    }
}
