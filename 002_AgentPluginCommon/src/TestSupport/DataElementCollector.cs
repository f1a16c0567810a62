using System;
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using AgentPluginCommon.DataObjects;

namespace AgentPluginCommon.TestSupport
{
    /// <summary>
    /// Collects elements posted to TargetBlock into Data. With a predicate, elements failing it are
    /// dropped before collection.
    /// </summary>
    public class DataElementCollector
    {
        public ITargetBlock<DataElement> TargetBlock { get; }
        public List<DataElement> Data { get; } = new List<DataElement>();

        private readonly Predicate<DataElement> filter;

        public DataElementCollector(Predicate<DataElement> filter)
        {
            this.filter = filter;
            // The collecting block applies the filter itself, so once TargetBlock completes every
            // element that passed is in Data.
            TargetBlock = new ActionBlock<DataElement>(data => Data.AddRange(ApplyFilter(data)));
        }

        public DataElementCollector()
        {
            TargetBlock = new ActionBlock<DataElement>(Data.Add);
        }

        /// <summary>
        /// Yields the element or nothing, so a failing element adds nothing to Data.
        /// </summary>
        private IEnumerable<DataElement> ApplyFilter(DataElement data)
        {
            if (filter(data))
            {
                yield return data;
            }
        }

        public void PrintData()
        {
            foreach (var detail in Data)
            {
                Console.WriteLine(detail);
            }
        }
    }
}
