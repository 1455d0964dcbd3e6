/*
 * View-model for the licence plate settings button: its command opens the settings popup by
 * setting IsLPRSettingsPopupOpen, and it holds the chosen fuzzy level for the view to bind to.
 * Both values report changes through OnPropertyChanged.
 */
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
public class LicensePlateSettingsButtonViewModel : ViewModelBase
{
    private bool _isLPRSettingsPopupOpen;
    /// <summary>
    /// Starts at "Strict", the first of the three levels listed below.
    /// </summary>
    private string _selectedLPRFuzzyLevel = "Strict";

    public bool IsLPRSettingsPopupOpen
    {
        get => _isLPRSettingsPopupOpen;
        set
        {
            // Raises a notification on every set, even when the value is unchanged.
            _isLPRSettingsPopupOpen = value;
            OnPropertyChanged(nameof(IsLPRSettingsPopupOpen));
        }
    }

    /// <summary>
    /// 可以選 Strict 、 Moderate 、Relaxed 三種
    /// </summary>
    public string SelectedLPRFuzzyLevel
    {
        get => _selectedLPRFuzzyLevel;
        set
        {
            // A null is ignored and keeps the old level, and setting the same level again raises
            // no notification.
            if (value != null && _selectedLPRFuzzyLevel != value)
            {
                _selectedLPRFuzzyLevel = value;
                OnPropertyChanged(nameof(SelectedLPRFuzzyLevel));
            }
        }
    }

    /// <summary>
    /// License Plate Settings Button Command
    /// </summary>
    public RelayCommand OpenLPRSettingsCommand { get; set; }

    public LicensePlateSettingsButtonViewModel()
    {
        Init();
    }

    private void Init()
    {
        OpenLPRSettingsCommand = new RelayCommand(OpenLPRSettings);
    }

    /// <summary>
    /// 點擊 LicensePlateSettingsButton 時，打開 LicensePlateSettingsPopup
    /// </summary>
    /// <param name="obj"></param>
    private void OpenLPRSettings(object obj)
    {
        // The command only ever sets true; any other value comes through the public setter.
        IsLPRSettingsPopupOpen = true;
    }
}
}
