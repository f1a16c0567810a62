// The plug-in's part of the example: what an agent plug-in hands the library. Its data is one
// SQLite table of calls (StartTime, Agent, Queue, Duration).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.DataRetrievers;
using AgentPluginCommon.DataTransformers;
using AgentPluginCommon.DetailViews;
using AgentPluginCommon.Diagnostics;
using Newtonsoft.Json.Linq;

namespace AgentPlugin
{
    public class Factory : IAgentPluginFactory
    {
        public IHelper CreateHelper(string connection, ILog logger) => new Helper(connection, logger);
        public IHelper CreateQueryHelper(string connection, ILog logger) => new Helper(connection, logger);
        public BaseDiagnosticProcess CreateDiagnosticsProcess(ILog logger, long dsiId, DiagnosticOptions options) => new Diagnostics(logger, dsiId, options);
        public BaseCallFlowProcess CreateCallFlowProcess(ILog logger, string connection) => new CallFlows(logger, connection);
    }

    public class Helper : BaseDatabaseHelper, IHelper
    {
        private readonly ILog logger;

        public Helper(string connection, ILog logger) : base(connection)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Hands out a connection that is already open. The non-SQLite path below throws, so only
        /// SQLite data works.
        /// </summary>
        protected override DbConnection CreateSQLiteConnection() => new SQLiteConnection(connectionInfo).OpenAndReturn();
        protected override DbConnection CreateConnection() => throw new NotSupportedException("The example keeps its data in SQLite");

        public List<Call> Calls(string where = "1 = 1", params object[] values)
        {
            // The connection and command are disposed when the read ends, so each call of Calls
            // works on its own connection.
            using (var connection = (SQLiteConnection)CreateDbConnection())
            using (var command = new SQLiteCommand("SELECT Id, StartTime, Agent, Queue, Duration FROM Calls WHERE " + where + " ORDER BY StartTime", connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                using (var reader = command.ExecuteReader())
                {
                    var calls = new List<Call>();
                    // Columns are read by their position in the SELECT. StartTime is stored as
                    // text (Fill writes yyyy-MM-dd HH:mm:ss). It is parsed and marked UTC without
                    // any shift, so the stored text is taken to be UTC already.
                    while (reader.Read())
                        calls.Add(new Call { Id = reader.GetInt64(0), StartTime = DateTime.SpecifyKind(DateTime.Parse(reader.GetString(1)), DateTimeKind.Utc), Agent = reader.GetString(2), Queue = reader.GetString(3), Duration = reader.GetInt64(4) });
                    return calls;
                }
            }
        }

        /// <summary>
        /// Configuration is fixed: loading does nothing and the last update is always
        /// DateTime.MinValue.
        /// </summary>
        public void LoadConfig() { }
        public DateTime GetLastConfigUpdate() => DateTime.MinValue;
        public ILog GetLogger() => logger;
        /// <summary>
        /// Reads the whole table and takes the earliest call date. With no calls, DefaultIfEmpty
        /// makes the result defaultDate.
        /// </summary>
        public DateTime GetEarliestData(DateTime defaultDate) => Calls().Select(c => c.StartTime.Date).DefaultIfEmpty(defaultDate).Min();
        /// <summary>
        /// Restarts at midnight of the day before the last update, whatever updateWindow says. For
        /// example, a last update at 10:30 gives 00:00 of the previous day.
        /// </summary>
        public UtcDateTime GetSummaryUpdateStart(UtcDateTime lastUpdate, string updateWindow) => new UtcDateTime(lastUpdate.Value.Date.AddDays(-1));
    }

    /// <summary>
    /// One row of the Calls table. CallTimeline adds Duration as seconds.
    /// </summary>
    public class Call
    {
        public long Id;
        public DateTime StartTime;
        public string Agent;
        public string Queue;
        public long Duration;
    }

    /// <summary>Reads the calls within the filters' window (and agents, when filtered).</summary>
    public class CallRetriever : DataRetriever<Call>
    {
        private readonly Helper helper;

        public CallRetriever(IHelper helper)
        {
            // The cast ties the retriever to this plug-in's Helper; any other IHelper throws
            // InvalidCastException here.
            this.helper = (Helper)helper;
        }

        protected override IEnumerable<Call> Retrieve(CancellationToken token)
        {
            // A missing filter or interval end widens to DateTime.MinValue or DateTime.MaxValue,
            // so no filters means every call.
            var start = Filters?.IntervalStart?.Value ?? DateTime.MinValue;
            var end = Filters?.IntervalEnd?.Value ?? DateTime.MaxValue;
            var agents = Filters?.FilterValues?.GetValues("agent");
            // Bounds are formatted like the stored text, so SQLite's text comparison follows time
            // order; the window is [start, end). The agent filter runs in memory after the read,
            // and when GetValues gives null, every agent passes.
            return helper.Calls("StartTime >= @p0 AND StartTime < @p1", start.ToString("yyyy-MM-dd HH:mm:ss"), end.ToString("yyyy-MM-dd HH:mm:ss"))
                .Where(c => agents == null || agents.Contains(c.Agent));
        }
    }

    /// <summary>Turns each call into an element: dimensions agent and queue, facts calls and duration.</summary>
    public class CallTransformer : IDataTransformer, ITransforms<Call>
    {
        /// <summary>
        /// The same block is both SourceBlock and TargetBlock: calls go in and elements come out.
        /// With default options its delegate handles one call at a time, so count++ is not run
        /// concurrently.
        /// </summary>
        private readonly TransformBlock<Call, DataElement> block;
        private int count;

        public CallTransformer(IHelper helper, bool isDetail)
        {
            block = new TransformBlock<Call, DataElement>(c =>
            {
                count++;
                // "calls" is 1 for each call, so summing it counts calls. "id" carries the row Id
                // as text, the same value CallTimeline parses as its record id.
                return new DataElement { StartTime = c.StartTime }.AddDimension("agent", c.Agent).AddDimension("queue", c.Queue)
                    .AddDimension("id", c.Id.ToString()).AddFact("calls", 1).AddFact("duration", c.Duration);
            });
        }

        public Type[] RetrieverTypes => new[] { typeof(CallRetriever) };
        public ISourceBlock<DataElement> SourceBlock => block;
        public ITargetBlock<Call> TargetBlock => block;
        public TimeZoneInfo Timezone { get; set; } = TimeZoneInfo.Utc;
        public int QueryTimeout { get; set; } = 600;
        public event Action<LocalDateTime> OnSummaryStartChange;
        /// <summary>
        /// Filters, time range and summary start are ignored here; CallRetriever does the filtering
        /// from its own Filters.
        /// </summary>
        public void ApplyFilters(QueryFilters filters) { }
        public void Initialize() { }
        public void CalculateSummaryStart(LocalDateTime updatedSince) { }
        public void SetTimeRange(LocalDateTime startTime, LocalDateTime endTime) { }
        public void Cleanup() { }
        /// <summary>
        /// count grows once per element the block produced, for example "6 calls transformed" after
        /// all rows Fill writes.
        /// </summary>
        public string GetTimingResults() => count + " calls transformed";
    }

    /// <summary>The timeline of one call: its start, answer and end.</summary>
    public class CallTimeline : DetailView
    {
        private readonly Helper helper;

        public CallTimeline(string connection, ILog logger)
        {
            // Builds its own Helper from the given connection string.
            helper = new Helper(connection, logger);
        }

        public override Task<JObject> Run(string recordId, string timeZone, CancellationToken token)
        {
            // recordId must parse as a long, or a FormatException is thrown. Single throws when no
            // row, or more than one, has that Id.
            var call = helper.Calls("Id = @p0", long.Parse(recordId)).Single();
            // Only the start is stored; the other events are derived from it. The answer is fixed
            // at 5 s after the start, and the end is 5 + Duration seconds after it. For example, a
            // start at 09:00:00 with Duration 45 gives 09:00:05 and 09:00:50.
            return Task.FromResult(new JObject
            {
                ["call"] = call.Id,
                ["events"] = new JArray(
                    new JObject { ["time"] = call.StartTime, ["event"] = "queued in " + call.Queue },
                    new JObject { ["time"] = call.StartTime.AddSeconds(5), ["event"] = "answered by " + call.Agent },
                    new JObject { ["time"] = call.StartTime.AddSeconds(5 + call.Duration), ["event"] = "ended" })
            });
        }
    }

    /// <summary>Checks that the calls table can be read and counts its rows.</summary>
    public class Diagnostics : BaseDiagnosticProcess
    {
        public Diagnostics(ILog logger, long dsiId, DiagnosticOptions options) : base(logger, dsiId, options) { }

        public override Task<DiagnosticResult> ProcessValidations()
        {
            var result = new DiagnosticResult();
            // Any failure to open or read is turned into result.Error (the message only) instead
            // of being thrown. With Fill's rows, SupportInfo reads "6 calls stored".
            try
            {
                result.SupportInfo = new Helper(connectionString, logger).Calls().Count + " calls stored";
            }
            catch (Exception e)
            {
                result.Error = e.Message;
            }
            return Task.FromResult(result);
        }
    }

    /// <summary>Call flows by queue: each queue is a starting point leading to its agents.</summary>
    public class CallFlows : BaseCallFlowProcess
    {
        public CallFlows(ILog logger, string connection) : base(logger, connection) { }

        public override Task<JObject> GetCallFlowStartingPoints()
        {
            // Distinct keeps first appearances, and Calls is sorted by StartTime. With Fill's rows
            // this gives "Sales", then "Support".
            var queues = new Helper(connectionString, logger).Calls().Select(c => c.Queue).Distinct();
            return Task.FromResult(new JObject { ["startingPoints"] = new JArray(queues) });
        }

        public override Task<JObject> GetCallFlowData(DateTime schedule, bool includeAllFlows, string selectedStartingPoints)
        {
            // The window is the calendar day of schedule. "yyyy-MM-dd" sorts before any
            // "yyyy-MM-dd HH:mm:ss" of that day, so calls from 00:00:00 on are included and the
            // next day's are not.
            var day = schedule.Date;
            // A null selection becomes one empty name, which matches no queue. Without
            // includeAllFlows that yields no flows.
            var selected = (selectedStartingPoints ?? "").Split(',');
            var flows = new Helper(connectionString, logger).Calls("StartTime >= @p0 AND StartTime < @p1", day.ToString("yyyy-MM-dd"), day.AddDays(1).ToString("yyyy-MM-dd"))
                .Where(c => includeAllFlows || selected.Contains(c.Queue))
                .GroupBy(c => new { c.Queue, c.Agent })
                .Select(g => new JObject { ["from"] = g.Key.Queue, ["to"] = g.Key.Agent, ["calls"] = g.Count() });
            return Task.FromResult(new JObject { ["flows"] = new JArray(flows) });
        }
    }
}
