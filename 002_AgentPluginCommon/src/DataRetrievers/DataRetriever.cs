using AgentPluginCommon.DataObjects;
using AgentPluginCommon.DataTransformers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace AgentPluginCommon.DataRetrievers
{
    /// <summary>
    /// Reads one kind of raw data for a transformer. DataPipelineCreator makes one for each type in
    /// the transformer's RetrieverTypes, with the plug-in's helper as the only constructor argument,
    /// and connects it to the transformer's ITransforms&lt;T&gt; target.
    /// </summary>
    public abstract class DataRetriever : IDisposable
    {
        public bool IsDetail { get; set; }

        public TimeZoneInfo Timezone { get; set; } = TimeZoneInfo.Utc;

        public int QueryTimeout { get; set; }

        /// <summary>
        /// The time window and filter values to read within, as applied before Start.
        /// </summary>
        protected QueryFilters Filters { get; private set; }

        public void ApplyFilters(QueryFilters filters)
        {
            Filters = filters;
        }

        /// <summary>
        /// Reads in the background; the task ends once every item is handed on and the target is
        /// completed, or faulted when reading fails.
        /// </summary>
        public abstract Task Start(CancellationToken token);

        internal abstract void Connect(IDataTransformer transformer);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A retriever of items of type T, which the transformer takes through ITransforms&lt;T&gt;.
    /// </summary>
    public abstract class DataRetriever<T> : DataRetriever
    {
        private ITargetBlock<T> target;

        internal override void Connect(IDataTransformer transformer)
        {
            var transforms = transformer as ITransforms<T>;
            if (transforms == null)
                throw new InvalidOperationException(transformer.GetType().Name + " takes no " + typeof(T).Name + " from " + GetType().Name);
            target = transforms.TargetBlock;
        }

        public override Task Start(CancellationToken token)
        {
            return Task.Run(async () =>
            {
                try
                {
                    foreach (var item in Retrieve(token))
                    {
                        token.ThrowIfCancellationRequested();
                        await target.SendAsync(item, token).ConfigureAwait(false);
                    }
                    target.Complete();
                }
                catch (Exception e)
                {
                    target.Fault(e);
                    throw;
                }
            }, token);
        }

        /// <summary>
        /// The items within Filters, in time order.
        /// </summary>
        protected abstract IEnumerable<T> Retrieve(CancellationToken token);
    }
}
