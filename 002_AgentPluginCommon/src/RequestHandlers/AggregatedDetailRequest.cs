/*
 * Request types for detail-style jobs, each built from JSON by RequestHandler. Every Run creates a
 * local CancellationTokenSource, registers it to cancel when the caller's token fires, and starts
 * a task that produces a JObject. It then passes that task, the registration and the source to
 * RunAndUpload, which uploads the JSON under requestId. RunAndUpload also disposes the
 * registration and the source when it finishes, so Run must not dispose or reuse them.
 */
using AgentCommon;
using AgentPluginCommon.DataObjects;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AgentPluginCommon.RequestHandlers
{
	/// <summary>
	/// Built for requestType "callflowdata". Its date, flag and starting-point selection go
	/// straight to the call flow process.
	/// </summary>
	internal class CallFlowDataRequest : DetailRequest
	{
		public DateTime dateTime { get; set; }
		public bool includeAllFlows { get; set; }
		public string selectedStartingPoints { get; set; }

		public override Task Run(CancellationToken cancellationToken)
		{
			// make our own cancellation token source bound to the original
			var cts = new CancellationTokenSource();
			// If this registration were left undisposed, the caller's token would keep a reference
			// to the local source. RunAndUpload's finally block disposes it.
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());

			var runTask =
				AgentPluginFactory.CreateCallFlowProcess(logger, connectionInfo)
						.RunCallFlowData(dateTime, includeAllFlows, selectedStartingPoints);

			// The upload task is returned without awaiting, so failures surface when the caller
			// awaits the returned task.
			return RunAndUpload(runTask, ctsRegistration, cts);
		}
	}

	/// <summary>
	/// Built for requestType "callflowstartingpoints". It needs no parameters beyond the inherited
	/// connection details.
	/// </summary>
	internal class CallFlowStartingPointsRequest : DetailRequest
	{
		public override Task Run(CancellationToken cancellationToken)
		{
			// make our own cancellation token source bound to the original
			var cts = new CancellationTokenSource();
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());

			var runTask =
			AgentPluginFactory.CreateCallFlowProcess(logger, connectionInfo).RunCallFlowStartingPoints();

			return RunAndUpload(runTask, ctsRegistration, cts);
		}
	}

	/// <summary>
	/// Built for requestType "aggregateddetail". It has the same fields as DetailReportRequest, but
	/// AggregatedDetailQuery runs it.
	/// </summary>
	internal class AggregatedDetailRequest : DetailRequest
	{
		public string transformerName { get; set; }
		public int queryTimeout { get; set; }

		/// <summary>
		/// The query receives the whole request object, so it reads these index/definition pairs,
		/// the filters and the time settings from the request directly.
		/// </summary>
		public Tuple<int, DataDimension>[] dimensionMap { get; set; }
		public Tuple<int, DataFact>[] factMap { get; set; }

		public Tuple<int, DataDimension>[] filterDimensions { get; set; }
		public Tuple<int, DataFact>[] filterFacts { get; set; }

		public IEnumerable<DataDimensionFilter> filters { get; set; }
		public IEnumerable<DetailFilter> detailFilters { get; set; }

		public string timeGranularity { get; set; }
		public string timeZone { get; set; }
		public bool pointInTime { get; set; }
		public bool distinctDimensionsOnly { get; set; }

		public override async Task Run(CancellationToken cancellationToken)
		{
			// make our own cancellation token source bound to the original
			var cts = new CancellationTokenSource();
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());

			// The local token is passed to the query, so cancelling the caller's token reaches the
			// running query through the registration.
			var runTask = AggregatedDetailQuery.Create(connectionInfo, logger).Run(this, cts.Token);

			// Unlike its siblings, this Run awaits, so any exception from RunAndUpload is rethrown
			// from this async method's own task.
			await RunAndUpload(runTask, ctsRegistration, cts);
		}
	}

	/// <summary>
	/// Built for requestType "detail" and run by DetailQuery. It is the only detail request type
	/// declared public.
	/// </summary>
	public class DetailReportRequest : DetailRequest
	{
		public string transformerName { get; set; }
		public int queryTimeout { get; set; }

		public Tuple<int, DataDimension>[] dimensionMap { get; set; }
		public Tuple<int, DataFact>[] factMap { get; set; }

		public Tuple<int, DataDimension>[] filterDimensions { get; set; }
		public Tuple<int, DataFact>[] filterFacts { get; set; }

		public IEnumerable<DataDimensionFilter> filters { get; set; }
		public IEnumerable<DetailFilter> detailFilters { get; set; }

		public string timeGranularity { get; set; }
		public string timeZone { get; set; }
		public bool pointInTime { get; set; }
		public bool distinctDimensionsOnly { get; set; }

		public override Task Run(CancellationToken cancellationToken)
		{
			// make our own cancellation token source bound to the original
			var cts = new CancellationTokenSource();
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());

			var runTask = DetailQuery.Create(connectionInfo, logger).Run(this, cts.Token);

			return RunAndUpload(runTask, ctsRegistration, cts);
		}
	}

	/// <summary>
	/// Built for requestType "timeline". DetailView.Get picks the view from the detailViewClass
	/// string, and the view then loads recordId in the given time zone.
	/// </summary>
	internal class TimelineDetailRequest : DetailRequest
	{
		public string detailViewClass { get; set; }
		public string recordId { get; set; }
		public string timeZone { get; set; }

		public override Task Run(CancellationToken cancellationToken)
		{
			// make our own cancellation token source bound to the original
			var cts = new CancellationTokenSource();
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());
			var runTask = DetailViews.DetailView.Get(detailViewClass, connectionInfo, logger)
					.Run(recordId, timeZone, cts.Token);

			return RunAndUpload(runTask, ctsRegistration, cts);
		}
	}

	/// <summary>
	/// Built for requestType "diagnostics". The options combine this request's fields with the
	/// inherited isLocalConnection and connectionInfo.
	/// </summary>
	internal class DiagnosticsRequest : DetailRequest
	{
		public long userId { get; set; }
		public string accessToken { get; set; }

		public string product { get; set; }

		public bool doAllExpertActions { get; set; }
		public string[] expertActions { get; set; }
		public bool doBillingCount { get; set; }
		public string currentConfig { get; set; }

		public override Task Run(CancellationToken cancellationToken)
		{
			// make our own cancellation token source bound to the original
			var cts = new CancellationTokenSource();
			var ctsRegistration = cancellationToken.Register(() => cts.Cancel());

			var runTask = AgentPluginFactory.CreateDiagnosticProcess(logger, dataSourceInstanceId,
				new Diagnostics.DiagnosticOptions { LocalConnection = isLocalConnection, ConnectionString = connectionInfo, Product = product,
					DoAllExpertActions = doAllExpertActions, ExpertActions = expertActions, DoBillingCount = doBillingCount,
					CurrentConfig = currentConfig }).RunDiagnostics();

			return RunAndUpload(runTask, ctsRegistration, cts);
		}
	}
}
