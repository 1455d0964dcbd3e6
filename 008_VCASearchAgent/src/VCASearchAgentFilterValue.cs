/*
 * Extends a string filter value with a Criteria map keyed by FQID, which starts empty.
 */
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Search.FilterValues;

namespace VCASearchAgent
{
    public class VCASearchAgentFilterValue : StringFilterValue
    {
        public Dictionary<FQID, object> Criteria { get; set; } = new Dictionary<FQID, object>();
    }
}
