// Example for the agent plug-in library: plays the agent host and a plug-in (Plugin.cs) and runs
// each kind of request from its XML against the agent service the environment names (RESTEndpoint,
// AzureRestBlobEndpoint, AgentGuid, Credentials; see the README for the stand-in).
//   AgentPlugin.exe <data connection, e.g. "Data Source=C:\agent.db">
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Threading;
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.RequestHandlers;

namespace AgentPlugin
{
    public static class Program
    {
        /// <summary>
        /// args[0] is required; without it the first use throws IndexOutOfRangeException. The table
        /// is filled and the factory registered before the first request runs.
        /// </summary>
        public static void Main(string[] args)
        {
            // At Warning level only warnings and errors reach the console.
            var trace = new TraceSource("AgentPlugin", SourceLevels.Warning);
            trace.Listeners.Add(new ConsoleTraceListener());
            ILog logger = new TraceLogger(trace);
            Fill(args[0]);
            AgentPluginFactory.SetFactory(new Factory());

            var today = DateTime.UtcNow.Date.ToString("yyyy-MM-dd");
            // Each Item1 is a position and Item2 its definition. The ColumnDefinition values name
            // the dimension and facts CallTransformer adds ("agent", "calls", "duration").
            var dimension = "{\"Item1\":0,\"Item2\":{\"Name\":\"Agent\",\"ColumnDefinition\":\"agent\"}}";
            var facts = "[{\"Item1\":0,\"Item2\":{\"Name\":\"Calls\",\"AggregateType\":\"SUM\",\"ColumnDefinition\":\"calls\"}},{\"Item1\":1,\"Item2\":{\"Name\":\"Duration\",\"AggregateType\":\"MAX\",\"ColumnDefinition\":\"duration\"}}]";
            var requests = new[]
            {
                ("query", "<parameters><command commandId=\"query\">SELECT Agent, COUNT(*) AS Calls, SUM(Duration) AS Seconds FROM Calls GROUP BY Agent</command></parameters>"),
                ("summary", "<parameters><transformerName>CallTransformer</transformerName><updateWindow>day</updateWindow><pointInTime>false</pointInTime>"
                    + "<initialUpdatePeriod>7</initialUpdatePeriod><queryTimeout>60</queryTimeout>"
                    + "<dimensions><dimension Name=\"Agent\" ColumnDefinition=\"agent\" /><dimension Name=\"Queue\" ColumnDefinition=\"queue\" /></dimensions>"
                    + "<facts><fact Name=\"Calls\" AggregateType=\"SUM\" ColumnDefinition=\"calls\" /><fact Name=\"Longest\" AggregateType=\"MAX\" ColumnDefinition=\"duration\" /></facts></parameters>"),
                ("detail", Json("{\"requestType\":\"detail\",\"transformerName\":\"CallTransformer\",\"queryTimeout\":60,\"dimensionMap\":[" + dimension + "],\"factMap\":" + facts
                    + ",\"filters\":[{\"DimensionIndex\":0,\"FType\":\"IN\",\"FilterConditionPlain\":\"2001\\n2002\"}],\"detailFilters\":[{\"factIndex\":1,\"filterType\":\"GT\",\"value\":60}]}")),
                ("aggregateddetail", Json("{\"requestType\":\"aggregateddetail\",\"transformerName\":\"CallTransformer\",\"queryTimeout\":60,\"dimensionMap\":[" + dimension + "],\"factMap\":[],\"filters\":[],\"distinctDimensionsOnly\":true}")),
                ("timeline", Json("{\"requestType\":\"timeline\",\"detailViewClass\":\"CallTimeline\",\"recordId\":\"1\"}")),
                ("diagnostics", Json("{\"requestType\":\"diagnostics\",\"product\":\"Example\"}")),
                ("callflowstartingpoints", Json("{\"requestType\":\"callflowstartingpoints\"}")),
                ("callflowdata", Json("{\"requestType\":\"callflowdata\",\"dateTime\":\"" + today + "\",\"includeAllFlows\":true}")),
            };

            foreach (var (id, xml) in requests)
            {
                // The host's part: parse the request, fill in what it knows, run it.
                var request = RequestHandler.GetRequestHandler(xml);
                request.logger = logger;
                // An id parsed from the request is kept, and only a missing one takes the tuple's
                // name. requestType is always overwritten with that name.
                request.requestId = request.requestId ?? id;
                request.requestType = id;
                request.dataSourceInstanceId = 42;
                request.connectionInfo = args[0];
                // An unset environment value leaves these null.
                request.restEndpoint = Environment.GetEnvironmentVariable("RESTEndpoint");
                request.credentials = Environment.GetEnvironmentVariable("Credentials");
                // Wait makes the requests run one after another. A faulted request throws
                // AggregateException here, which ends the loop and Main.
                request.Run(CancellationToken.None).Wait();
                Console.WriteLine("{0}: done", id);
            }
        }

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, quotes and apostrophes into entities, so
        /// the JSON can sit as text inside the command element.
        /// </summary>
        static string Json(string request) => "<parameters><command>" + System.Security.SecurityElement.Escape(request) + "</command></parameters>";

        /// <summary>A few calls over the last three days, once.</summary>
        public static void Fill(string connection)
        {
            // Creates the table when it is missing and seeds it only while it is empty, so later
            // runs add no duplicate rows.
            using (var db = new SQLiteConnection(connection).OpenAndReturn())
            using (var command = db.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS Calls (Id INTEGER PRIMARY KEY, StartTime TEXT, Agent TEXT, Queue TEXT, Duration INTEGER)";
                command.ExecuteNonQuery();
                command.CommandText = "SELECT COUNT(*) FROM Calls";
                // SQLite returns COUNT(*) as a 64-bit integer, hence the cast to long.
                if ((long)command.ExecuteScalar() > 0)
                    return;
                // Rows start at 09:00 UTC of their day and are spaced 7 minutes apart by index.
                // For example, row 4 (day 0) is today at 09:28 and row 1 is two days ago at 09:07.
                var now = DateTime.UtcNow.Date.AddHours(9);
                var calls = new[] { (-2, "2001", "Sales", 45), (-2, "2002", "Sales", 130), (-1, "2001", "Support", 300), (-1, "2001", "Sales", 75), (0, "2002", "Support", 20), (0, "2003", "Support", 95) };
                for (int i = 0; i < calls.Length; i++)
                {
                    var (day, agent, queue, duration) = calls[i];
                    command.CommandText = "INSERT INTO Calls (StartTime, Agent, Queue, Duration) VALUES (@start, @agent, @queue, @duration)";
                    // The same command is reused for every row, so the previous row's parameters
                    // are removed first.
                    command.Parameters.Clear();
                    // The start is written in the text format that Helper.Calls parses and the
                    // query windows compare against.
                    command.Parameters.AddWithValue("@start", now.AddDays(day).AddMinutes(i * 7).ToString("yyyy-MM-dd HH:mm:ss"));
                    command.Parameters.AddWithValue("@agent", agent);
                    command.Parameters.AddWithValue("@queue", queue);
                    command.Parameters.AddWithValue("@duration", duration);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
