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
            var transformer = new TransformManyBlock<DataElement, DataElement>(ApplyFilter);
            var collector = new ActionBlock<DataElement>(Data.Add);
            // Completing TargetBlock passes completion on to the collecting block.
            transformer.LinkTo(collector, new DataflowLinkOptions {PropagateCompletion = true});
            TargetBlock = transformer;
        }

        public DataElementCollector()
        {
            TargetBlock = new ActionBlock<DataElement>(Data.Add);
        }

        /// <summary>
        /// Yields the element or nothing, which is what TransformManyBlock needs to drop an
        /// element.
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
