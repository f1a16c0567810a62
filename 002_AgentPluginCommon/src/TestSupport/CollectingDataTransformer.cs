/*
 * Gathers every T posted to its dataflow target into an in-memory list, so code that pushes values
 * through an ITargetBlock can be checked afterwards. The ActionBlock built in the constructor runs
 * Data.Add for each item in the order it processes them, and by default it handles one item at a
 * time, so the list is never added to from two threads at once. Data is complete only once the
 * block has been completed and its Completion has finished; reading it sooner can miss items still
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.DataTransformers;

namespace AgentPluginCommon.TestSupport
{
    public class CollectingDataTransformer<T> : IDataTransformer, ITransforms<T>
    {
        /// <summary>
        /// The live list the block appends to, not a copy, so it keeps growing while posts are
        /// pending.
        /// </summary>
        public List<T> Data { get; }

        public CollectingDataTransformer()
        {
            Data = new List<T>();
            targetBlock = new ActionBlock<T>(Data.Add);
        }

        private readonly ActionBlock<T> targetBlock;
        /// <summary>
        /// Typed as ITargetBlock so callers can post to it, link to it and complete it, without the
        /// concrete block being exposed.
        /// </summary>
        public ITargetBlock<T> TargetBlock { get { return targetBlock; } }

        public Type[] RetrieverTypes { get { throw new NotImplementedException(); } }
        public ISourceBlock<DataElement> SourceBlock { get { throw new NotImplementedException(); } }
        public DataDimension[] Dimensions { get { throw new NotImplementedException(); } }
        public DataDimension[] DetailDimensions { get { throw new NotImplementedException(); } }
        public DataDimension[] CalculatedDimensions { get { throw new NotImplementedException(); } }
        public DataFact[] Facts { get { throw new NotImplementedException(); } }
        public TimeZoneInfo Timezone { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public int QueryTimeout { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public void Initialize()
        {
            throw new NotImplementedException();
        }

        public event Action<LocalDateTime> OnSummaryStartChange;
        public void SetTimeRange(LocalDateTime startTime, LocalDateTime endTime)
        {
            throw new NotImplementedException();
        }

        public DataDimension GetDimension(int dimIndex)
        {
            throw new NotImplementedException();
        }

        public DataFact GetFact(int factIndex)
        {
            throw new NotImplementedException();
        }

        public FilterDefinition GetFilterDefinition(DataDimensionFilter filter)
        {
            throw new NotImplementedException();
        }

        public void CalculateSummaryStart(LocalDateTime updatedSince)
        {
            throw new NotImplementedException();
        }

        public void ApplyFilters(QueryFilters filters)
        {
            throw new NotImplementedException();
        }

        public string GetTimingResults()
        {
            throw new NotImplementedException();
        }

        public void Cleanup()
        {
            throw new NotImplementedException();
        }
    }
}
