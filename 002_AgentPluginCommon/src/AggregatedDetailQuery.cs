/*
 * Runs a detail query that gathers raw data elements for a time window, keeps those that pass the
 * request's filters, and returns them as JSON rows with a column list. Run builds a
 * DataForQuerying and creates a transformer whose source block feeds an ActionBlock collector. It
 * then starts the retrievers that DataPipelineCreator connects to that transformer. Once every
 * retriever task finishes, the transformer is cleaned up, the collector is awaited and the
 * retrievers are disposed, in that order. The collector writes each passing element into the
 * dataBuilder array, which ComposeJsonResult pairs with column names in the same
 * dimension-then-fact order.
 */
using AgentCommon;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.DataTransformers;
using AgentPluginCommon.RequestHandlers;
using AgentPluginCommon.Utilities;

namespace AgentPluginCommon
{
    /// <summary>
    /// Rows written by the collector accumulate in dataBuilder, which is created once per instance
    /// and returned as the "data" property.
    /// </summary>
    internal class AggregatedDetailQuery
    {
        protected readonly IHelper helper;
        private readonly ILog logger;
        private readonly JArray dataBuilder;

        protected AggregatedDetailQuery(IHelper helper, ILog logger)
        {
            this.helper = helper;
            this.logger = logger;
            this.dataBuilder = new JArray();
        }

        /// <summary>
        /// AgentPluginFactory throws InvalidOperationException here if no factory was set through
        /// SetFactory before this call.
        /// </summary>
        public static AggregatedDetailQuery Create(string connectionInfo, ILog logger)
        {
            return new AggregatedDetailQuery(AgentPluginFactory.CreateHelper(connectionInfo, logger), logger);
        }

        /// <summary>
        /// This function grabs detail data for a given date-time range and filter
        /// options.
        /// </summary>
        /// <returns></returns>
        public async Task<JObject> Run(AggregatedDetailRequest req, CancellationToken cancellationToken)
        {
            // Distinct mode returns a single column of unique values, so the request must name
            // exactly one dimension and no facts. AddDistinctDimensionsToDataBuilder relies on
            // this and reads only the first dimension.
            if (req.distinctDimensionsOnly)
            {
                if (req.dimensionMap.Length != 1)
                {
                    throw new InvalidOperationException("If querying for distinct dimension values only, only one dimension can be specified");
                }

                if (req.factMap.Length != 0)
                {
                    throw new InvalidOperationException("If querying for distinct dimension values only, no values can be specified");
                }
            }

            // DataForQuerying resolves the time window and filters in its constructor, so its
            // helper lookups finish before any retriever starts.
            return await Run(req.transformerName, req.timeZone, req.queryTimeout, new DataForQuerying(req, cancellationToken, helper)).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the transformer by that name over the query's window and filters.
        /// </summary>
        protected async Task<JObject> Run(string transformerName, string timeZone, int queryTimeout, DataForQuerying dfq)
        {
            logger.Debug("Setting up data retrieval");

            var dataTransformer = CreateTransformer(transformerName, timeZone, queryTimeout);

            Func<Task> cleanupTransformer;
            // This must run before ConfigureAndRunRetrievers, so the transformer is initialized,
            // linked to the collector and filtered before any retriever is connected to it and
            // started.
            InitTransformer(dataTransformer, dfq, out cleanupTransformer);

            Action cleanupRetrievers;
            var retrieverTasks = ConfigureAndRunRetrievers(dataTransformer, dfq, out cleanupRetrievers);

            logger.Debug("Retrieving data");
            var retrieval = Task.WhenAll(retrieverTasks);
            // When a retriever fails or the request is cancelled, the transformer is still cleaned
            // up and the retrievers disposed, without waiting for the collector.
            retrieval.ContinueWith(t => { cleanupTransformer(); cleanupRetrievers(); }, TaskContinuationOptions.NotOnRanToCompletion);
            // Awaiting rethrows a retriever fault or a cancellation, after the continuation above
            // has been scheduled to clean up.
            await retrieval.ConfigureAwait(false);

            // This line is reached only when every retriever task ran to completion.
            await CleanupUtilites(cleanupTransformer, cleanupRetrievers).ConfigureAwait(false);

            logger.Debug("Data retrieved...writing result");

            return ComposeJsonResult(dfq);
        }

        private IDataTransformer CreateTransformer(string transformerName, string timeZone, int queryTimeout)
        {
            return DataPipelineCreator.GetDataTransformer(transformerName, DetailQuery.ParseTimeZoneString(timeZone), queryTimeout, true, this.helper);
        }

        private ActionBlock<DataElement> CreateCollector(DataForQuerying dfq)
        {
            // The ActionBlock uses default options, which process one element at a time, so the
            // delegate's writes to dataBuilder never overlap.
            return new ActionBlock<DataElement>(data =>
            {
                // The window is half-open. With StartTime 10:00 and EndTime 11:00, an element
                // starting at 11:00 is dropped. Point-in-time queries skip the window check but
                // still apply the post-filter predicates.
                if ((dfq.PointInTime || (data.StartTime >= dfq.StartTime && data.StartTime < dfq.EndTime)) && data.FiltersPass(dfq.DetailFilterChecks))
                {
                    if (dfq.DistinctDimensionsOnly)
                    {
                        AddDistinctDimensionsToDataBuilder(dfq, data);
                        return;
                    }

                    AddToDataBuilder(dfq, data);
                }
            });
        }

        private void AddDistinctDimensionsToDataBuilder(DataForQuerying dfq, DataElement data)
        {
            var dim = dfq.Dimensions[0].Item2;
            var dimValues = data.GetDimensionValues(dim.ColumnDefinition);
            if (dimValues != null)
            {
                foreach (var dimValue in dimValues)
                {
                    // Yes, compute on every call is bad performance, but it keeps code simple. The value is to send the complete
                    // distinct dimension values, but the list isn't going to be very long at all.
                    if (!dataBuilder.Any(dataRow => (string)dataRow[0] == dimValue))
                    {
                        dataBuilder.Add(new JArray { dimValue });
                    }
                }
            }
        }

        private void AddToDataBuilder(DataForQuerying dfq, DataElement data)
        {
            var jArray = new JArray();
            foreach (var dim in dfq.Dimensions.Select(d => d.Item2))
            {
                string dimValue;
                var dimValues = data.GetDimensionValues(dim.ColumnDefinition);
                // A missing or empty value list becomes an empty string, so every row keeps one
                // cell per dimension.
                if (dimValues == null || dimValues.Length == 0)
                {
                    dimValue = "";
                }
                else if (dim.MultiValue)
                {
                    // Multi-value dimensions are sorted and then joined, so values ["b","a"] give
                    // "a, b" whatever the source order.
                    dimValue = string.Join(", ", dimValues.OrderBy(x => x));
                }
                else
                {
                    // A single-value dimension uses only the first value, and a null there also
                    // becomes an empty string.
                    dimValue = dimValues[0] ?? "";
                }

                jArray.Add(dimValue);
            }

            foreach (var fact in dfq.Facts)
            {
                // Fact cells follow the dimension cells in the order ComposeJsonResult lists
                // column names, which keeps rows aligned with columns.
                jArray.Add(data.GetFact(fact.Item2.ColumnDefinition));
            }

            dataBuilder.Add(jArray);
        }

        private void InitTransformer(IDataTransformer transformer, DataForQuerying dfq, out Func<Task> cleanup)
        {
            var collector = CreateCollector(dfq);
            // The window is handed to the transformer converted with ToLocalTime.
            transformer.SetTimeRange(dfq.StartTime.ToLocalTime(), dfq.EndTime.ToLocalTime());
            transformer.Initialize();
            // PropagateCompletion lets the transformer's completion complete the collector, and
            // the cleanup delegate's wait on collector.Completion depends on this.
            transformer.SourceBlock.LinkTo(collector, new DataflowLinkOptions { PropagateCompletion = true });
            transformer.ApplyFilters(dfq.QueryFilters);

            // The cleanup is returned rather than run, so Run can invoke it after success or from
            // the failure continuation.
            cleanup = () =>
            {
                transformer.Cleanup();
                // Waits for the collector to take every element, so the result is built only once
                // it has finished. Collector errors are logged and rethrown to the caller.
                return collector.Completion.ContinueWith(LogErrors, TaskScheduler.Default);
            };
        }

        private List<Task> ConfigureAndRunRetrievers(IDataTransformer transformer, DataForQuerying dfq, out Action cleanup)
        {
            var retrievers = new List<DataRetrievers.DataRetriever>();
            DataPipelineCreator.ConnectDataRetrievers(transformer, retrievers, this.helper);

            var retrieverTasks = new List<Task>();
            foreach (var retriever in retrievers)
            {
                // Each retriever gets the query's timezone, timeout and filters before Start, and
                // all of them share the request's cancellation token.
                retriever.IsDetail = true;
                retriever.Timezone = dfq.TimeZone;
                retriever.QueryTimeout = dfq.QueryTimeout;
                retriever.ApplyFilters(dfq.QueryFilters);

                retrieverTasks.Add(retriever.Start(dfq.CancellationToken));
            }

            // Disposal is deferred to the returned delegate, which Run calls only once retrieval
            // has ended.
            cleanup = () =>
            {
                foreach (var retriever in retrievers)
                {
                    retriever.Dispose();
                }
            };

            return retrieverTasks;
        }

        private async Task CleanupUtilites(Func<Task> cleanupCollector, Action disposeRetrievers)
        {
            var collected = cleanupCollector();
            // Waits without throwing, so the retrievers are disposed before a collector error is
            // rethrown.
            await Task.WhenAny(collected).ConfigureAwait(false);
            disposeRetrievers();
            await collected.ConfigureAwait(false);
        }

        private void LogErrors(Task task)
        {
            if (task.IsFaulted)
            {
                this.logger.Error(task.Exception.ToString());
                // The caller gets the error instead of a partial result.
                task.GetAwaiter().GetResult();
            }
        }

        private JObject ComposeJsonResult(DataForQuerying dfq)
        {
            var columns = new JArray();
            // Column names come from each tuple's Item2 Name, dimensions first and then facts.
            foreach (var dim in dfq.Dimensions)
            {
                columns.Add(dim.Item2.Name);
            }

            foreach (var fact in dfq.Facts)
            {
                columns.Add(fact.Item2.Name);
            }

            return new JObject(
                new JProperty("data", this.dataBuilder),
                new JProperty("columns", columns)
            );
        }
    }
}
