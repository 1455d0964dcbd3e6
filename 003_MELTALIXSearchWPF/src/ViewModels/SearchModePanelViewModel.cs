/*
 * Tracks which result mode the All, Key Detail and Full Content buttons select. It stores the mode
 * as a string and also carries theme, re-identification and object type flags for binding. Each
 * command writes one fixed string to ButtonSearchMode, and the setter raises a notification only
 * when the mode really changes.
 */
using System.Windows.Input;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
public class SearchModePanelViewModel : ViewModelBase
{
    /// <summary>
    /// Starts in "All", the same value the All button writes.
    /// </summary>
    private string _buttonSearchMode = "All";
    /// <summary>
    /// This field is public, so writing it directly raises no change notification; only the
    /// IsLightTheme property does.
    /// </summary>
    public bool _isLightTheme;
    private bool _isReidSearch;
    private string _objectType;

    public SearchModePanelViewModel()
    {
        AllResultCommand = new RelayCommand(ExecuteAllResultCommand);
        KeyDetailResultCommand = new RelayCommand(ExecuteKeyDetailResultCommand);
        FullContentResultCommand = new RelayCommand(ExecuteFullContentResultCommand);
    }

    public string ButtonSearchMode
    {
        get => _buttonSearchMode;
        set
        {
            // Clicking the button for the mode that is already active raises no notification.
            if (_buttonSearchMode != value)
            {
                _buttonSearchMode = value;
                OnPropertyChanged(nameof(ButtonSearchMode));
            }
        }
    }

    public bool IsLightTheme
    {
        get => _isLightTheme;
        set
        {
            _isLightTheme = value;
            OnPropertyChanged(nameof(IsLightTheme));
        }
    }

    /// <summary>
    /// Unlike ButtonSearchMode, this setter notifies on every write.
    /// </summary>
    public bool IsReidSearch
    {
        get => _isReidSearch;
        set
        {
            _isReidSearch = value;
            OnPropertyChanged(nameof(IsReidSearch));
        }
    }

    public string ObjectType
    {
        get => _objectType;
        set
        {
            _objectType = value;
            OnPropertyChanged(nameof(ObjectType));
        }
    }

    /// <summary>
    /// All 按鈕 Command
    /// </summary>
    public ICommand AllResultCommand { get; private set; }

    /// <summary>
    /// Key Detail 按鈕 Command
    /// </summary>
    public ICommand KeyDetailResultCommand { get; private set; }

    /// <summary>
    /// Full Content 按鈕 Command
    /// </summary>
    public ICommand FullContentResultCommand { get; private set; }

    /// <summary>
    /// Created together with the panel; replacing it through the setter raises no notification.
    /// </summary>
    public LicensePlateBetaButtonViewModel LicensePlateBetaButtonViewModel { get; set; } = new LicensePlateBetaButtonViewModel();

    /// <summary>
    /// 點擊 All 時處理
    /// </summary>
    /// <param name="obj"></param>
    private void ExecuteAllResultCommand(object obj)
    {
        // "All", "KeyDetail" and "FullContent" are the only mode values this class assigns itself,
        // so any other value can only come in through the public setter.
        ButtonSearchMode = "All";
    }

    /// <summary>
    /// 點擊 Key Detail 時處理
    /// </summary>
    /// <param name="obj"></param>
    private void ExecuteKeyDetailResultCommand(object obj)
    {
        ButtonSearchMode = "KeyDetail";
    }

    /// <summary>
    /// 點擊 Full Content 時處理
    /// </summary>
    /// <param name="obj"></param>
    private void ExecuteFullContentResultCommand(object obj)
    {
        ButtonSearchMode = "FullContent";
    }
}
}
