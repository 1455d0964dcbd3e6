/*
 * Keeps the licence plate search text in a normalised form and works out when the watermark and
 * the delete button should show. Every write to InputText is cleaned before it is stored. Focus is
 * tracked by the focus commands, and the two derived flags are refreshed whenever either the text
 * or the focus changes.
 */
using System.Text.RegularExpressions;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
public class LicensePlateTextBoxViewModel : ViewModelBase
{
    private const string DisallowedCharactersPattern = @"[^a-zA-Z0-9]";
    private string _inputText = "";
    private bool _isTextBoxFocused;

    public LicensePlateTextBoxViewModel()
    {
        Init();
    }

    public string InputText
    {
        get => _inputText;
        set
        {
            // Removes everything except ASCII letters and digits, and treats null as empty; for
            // example "ab-12 c" becomes "ab12c" and then "AB12C" on the next line.
            var processedValue = Regex.Replace(value ?? "", DisallowedCharactersPattern, "");
            processedValue = processedValue.ToUpper();

            // The comparison uses the cleaned value, so typing only a disallowed character changes
            // nothing and raises no notification.
            if (_inputText != processedValue)
            {
                _inputText = processedValue;
                OnPropertyChanged(nameof(InputText));
                // ShowWatermark and ShowDeleteButton are computed from InputText, so they must be
                // notified here as well.
                OnPropertyChanged(nameof(ShowWatermark));
                OnPropertyChanged(nameof(ShowDeleteButton));
            }
        }
    }

    /// <summary>
    /// 追蹤是否聚焦，避免 InputText 為空時，也會顯示刪除按鈕
    /// </summary>
    public bool IsTextBoxFocused
    {
        get => _isTextBoxFocused;
        set
        {
            _isTextBoxFocused = value;
            OnPropertyChanged(nameof(IsTextBoxFocused));
            // ShowDeleteButton also depends on focus, so it is refreshed on every focus change.
            OnPropertyChanged(nameof(ShowDeleteButton));
        }
    }

    /// <summary>
    /// 是否顯示 Watermark 提示文字輸入: AABB1122IL 、 II(i)LL
    /// </summary>
    public bool ShowWatermark => string.IsNullOrEmpty(InputText);

    /// <summary>
    /// 是否顯示刪除按鈕，countent 必須不為空且聚焦時才顯示
    /// </summary>
    public bool ShowDeleteButton => !string.IsNullOrEmpty(InputText) && IsTextBoxFocused;

    /// <summary>
    /// 清除輸入之車牌(TXT)
    /// </summary>
    public RelayCommand ClearLicensePlateSearchCommand { get; set; }

    /// <summary>
    /// Each read of this property builds a new command instance.
    /// </summary>
    public RelayCommand TextBoxGotFocusCommand => new RelayCommand(_ => { IsTextBoxFocused = true; });

    public RelayCommand TextBoxLostFocusCommand => new RelayCommand(_ => { IsTextBoxFocused = false; });

    private void Init()
    {
        ClearLicensePlateSearchCommand = new RelayCommand(ClearLicensePlateSearch);
    }

    /// <summary>
    /// 清除搜尋欄內容
    /// </summary>
    /// <param name="obj"></param>
    private void ClearLicensePlateSearch(object obj)
    {
        // Clearing goes through the setter, so the watermark comes back and the delete button
        // hides.
        InputText = string.Empty;
    }
}
}
