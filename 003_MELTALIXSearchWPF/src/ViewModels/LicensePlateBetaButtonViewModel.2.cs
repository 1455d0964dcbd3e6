namespace MELTALIX.Search.WPF.ViewModels
{
public partial class LicensePlateBetaButtonViewModel : ViewModelBase
{
}
}
