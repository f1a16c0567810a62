/*
 * Holds optional UTC interval bounds and named filter values for a query.
 */
using System.Collections.Specialized;

namespace AgentPluginCommon.DataObjects
{
    public class QueryFilters
    {
        public UtcDateTime? IntervalStart { get;set; }

        public UtcDateTime? IntervalEnd { get; set; }

        public NameValueCollection FilterValues { get; set; }
    }
}
