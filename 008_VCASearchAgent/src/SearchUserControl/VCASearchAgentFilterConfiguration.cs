/*
 * Declares a filter configuration type that adds nothing to FilterConfigurationBase.
 */
using VideoOS.Platform;
using VideoOS.Platform.Search.FilterConfigurations;

namespace VCASearchAgent.SearchUserControl
{
    public class VCASearchAgentFilterConfiguration : FilterConfigurationBase
    {
    }
}
