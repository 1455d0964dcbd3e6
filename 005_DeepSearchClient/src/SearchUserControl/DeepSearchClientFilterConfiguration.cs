/*
 * An empty marker type whose runtime type routes this filter to its custom edit control.
 */
using VideoOS.Platform.Search.FilterConfigurations;

namespace DeepSearchClient.SearchUserControl
{
    public class DeepSearchClientFilterConfiguration : FilterConfigurationBase
    {
    }
}
