/*
 * Holds what the re-search panel shows: the object type, two thumbnails and the key detail text.
 * The clear command empties the thumbnails and the text, then raises ClearReSearchButtonClickEvent
 * so a subscriber can react. Other code in the same assembly can call Clear directly to reset the
 * panel without raising the event.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using MELTALIX.Search.WPF.Commands;

namespace MELTALIX.Search.WPF.ViewModels
{
/// <summary>
/// 影像左上方藍色的 Re Search Panel
/// </summary>
public class ReSearchViewModel : ViewModelBase
{
    /// <summary>
    /// Starts empty rather than null, which matches the value Clear restores.
    /// </summary>
    private string _keyDetailText = string.Empty;
    /// <summary>
    /// Left as null until it is set, and Clear does not reset it.
    /// </summary>
    private string _objectType;
    private ImageSource _fullContentThumbnail;
    private ImageSource _keyDetailThumbnail;

    public ReSearchViewModel()
    {
        ClearReSearchCommand = new RelayCommand(ExecuteClearReSearchCommand);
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

    public ImageSource FullContentThumbnail
    {
        get => _fullContentThumbnail;
        set
        {
            _fullContentThumbnail = value;
            OnPropertyChanged(nameof(FullContentThumbnail));
        }
    }

    public ImageSource KeyDetailThumbnail
    {
        get => _keyDetailThumbnail;
        set
        {
            _keyDetailThumbnail = value;
            OnPropertyChanged(nameof(KeyDetailThumbnail));
        }
    }

    public string KeyDetailText
    {
        get => _keyDetailText;
        set
        {
            _keyDetailText = value;
            OnPropertyChanged(nameof(KeyDetailText));
        }
    }

    public ICommand ClearReSearchCommand { get; private set; }

    /// <summary>
    /// 清空 ReSearch 的 Input 時通知 MainWindow 來清空 GridResult
    /// </summary>
    public event EventHandler ClearReSearchButtonClickEvent;

    /// <summary>
    /// Resets both thumbnails and the text but keeps ObjectType, and each property set raises its
    /// own notification.
    /// </summary>
    internal void Clear()
    {
        KeyDetailThumbnail = null;
        FullContentThumbnail = null;
        KeyDetailText = string.Empty;
    }

    /// <summary>
    /// 清空 ReSearch 的 Input 和無結果時影像上的 NoResult
    /// </summary>
    /// <param name="obj"></param>
    private void ExecuteClearReSearchCommand(object obj)
    {
        Clear();
        // The panel is emptied before the event fires, so handlers already see the cleared state.
        // With no subscribers the call does nothing.
        ClearReSearchButtonClickEvent?.Invoke(this, EventArgs.Empty);
    }
}
}
