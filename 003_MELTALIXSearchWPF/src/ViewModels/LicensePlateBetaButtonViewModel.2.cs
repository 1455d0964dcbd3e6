namespace MELTALIX.Search.WPF.ViewModels
{
public class LicensePlateBetaButtonViewModel : ViewModelBase
{
}
}
