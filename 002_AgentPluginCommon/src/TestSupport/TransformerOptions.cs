/*
 * Holds a mutable set of run settings with no logic: local start and end times, query filters, a
 * time zone, a detail flag, a cancellation token and a DataElement target block.
 */
using System;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using AgentPluginCommon.DataObjects;

namespace AgentPluginCommon.TestSupport
{
    public class TransformerOptions
    {
        public LocalDateTime StartTimeLocal { get; set; }
        public LocalDateTime EndTimeLocal { get; set; }
        public QueryFilters QueryFilters { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
        public bool IncludeDetail { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public ITargetBlock<DataElement> Collector { get; set; }
    }
}
