/*
 * Wires one summary run end to end. Create builds the plug-in helper from the connection info. Run
 * makes a transformer by name, links its output to a SummaryUpdater, attaches the retrievers the
 * transformer asks for and starts them all at once. Run finishes only after every retriever has
 * fed its items and the updater has completed, and the retrievers are disposed whether or not the
 * run succeeds.
 */
using AgentCommon;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.DataRetrievers;
using AgentPluginCommon.RequestHandlers;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace AgentPluginCommon
{
    /// <summary>
    /// Runs one window of a summary task: the request's transformer and its retrievers feed a
    /// SummaryUpdater, which posts the summary rows to the agent service (or only logs them when
    /// the request is a debug one).
    /// </summary>
    public class DataConnectionUpdater
    {
        private readonly ILog logger;
        private readonly IHelper helper;
        private readonly string restEndpoint;
        private readonly string credentials;
        private readonly long dsiId;

        private DataConnectionUpdater(ILog logger, IHelper helper, string restEndpoint, string credentials, long dsiId)
        {
            this.logger = logger;
            this.helper = helper;
            this.restEndpoint = restEndpoint;
            this.credentials = credentials;
            this.dsiId = dsiId;
        }

        public static DataConnectionUpdater Create(ILog logger, string connectionInfo, string restEndpoint, string credentials, long dsiId)
        {
            return new DataConnectionUpdater(logger, AgentPluginFactory.CreateHelper(connectionInfo, logger), restEndpoint, credentials, dsiId);
        }

        /// <summary>
        /// Summarizes the data from start to end (now when open) and completes once every segment
        /// is posted.
        /// </summary>
        public async Task Run(SummaryTaskRequest request, UtcDateTime start, UtcDateTime? end, bool initialUpdate, CancellationToken token)
        {
            var uploader = request.isDebug ? (ISummaryUploader)new DebugSummaryUploader(logger) : new RESTSummaryUploader(logger, restEndpoint, credentials, dsiId);
            var updater = new SummaryUpdater(uploader, request.dimensions, request.facts, request.pointInTime, start, end, initialUpdate);
            // The same filters object, with no filter values and with end possibly null for an
            // open window, goes to the transformer and to every retriever.
            var filters = new QueryFilters { IntervalStart = start, IntervalEnd = end, FilterValues = new NameValueCollection() };

            var transformer = DataPipelineCreator.GetDataTransformer(request.transformerName, DateTimeProvider.LocalTimeZone, request.queryTimeout, false, helper);
            // Subscribed before CalculateSummaryStart runs, so any change raised from that call on
            // reaches the updater.
            transformer.OnSummaryStartChange += updater.HandleSummaryStartChange;
            // An open window (end null) is bounded at the current time for the transformer's
            // range, while the filters keep end as null.
            transformer.SetTimeRange(start.ToLocal(), (end ?? UtcDateTime.Now).ToLocal());
            transformer.CalculateSummaryStart(start.ToLocal());
            transformer.Initialize();
            // With PropagateCompletion, the updater's target completes or faults when the
            // transformer's source does, which is what lets the later await on updater.Completion
            // end.
            transformer.SourceBlock.LinkTo(updater.TargetBlock, new DataflowLinkOptions { PropagateCompletion = true });
            transformer.ApplyFilters(filters);

            var retrievers = new List<DataRetriever>();
            DataPipelineCreator.ConnectDataRetrievers(transformer, retrievers, helper);
            try
            {
                foreach (var retriever in retrievers)
                {
                    retriever.IsDetail = false;
                    retriever.Timezone = transformer.Timezone;
                    retriever.QueryTimeout = request.queryTimeout;
                    retriever.ApplyFilters(filters);
                }
                // Retrievers run concurrently, each completing or faulting the transformer's
                // target for its item type; if any fails, this await throws, Cleanup and the wait
                // on the updater are skipped, and the timings are not logged.
                await Task.WhenAll(retrievers.Select(r => r.Start(token))).ConfigureAwait(false);
                transformer.Cleanup();
                await updater.Completion.ConfigureAwait(false);
            }
            finally
            {
                retrievers.ForEach(r => r.Dispose());
            }

            logger.Debug(transformer.GetTimingResults());
        }
    }
}
