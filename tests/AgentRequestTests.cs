using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.RequestHandlers;
using AgentPluginCommon.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Agent requests as the host runs them (RequestHandler), with the example's plug-in
    /// (examples/AgentPlugin) over a SQLite table of six calls, against the agent service stand-in
    /// (stubs/AgentService) on port 10001.
    /// </summary>
    public class AgentRequestTests : IDisposable
    {
        /// <summary>
        /// The same port appears in the environment variables, in the Serve arguments and in each
        /// request's REST endpoint, so all of them must change together.
        /// </summary>
        const int Port = 10001;

        readonly ILog logger = new TraceLogger(new TraceSource("Tests"));
        /// <summary>
        /// A unique directory under the current directory, handed to the service as its first
        /// argument; every blob and summary the tests read comes from here.
        /// </summary>
        readonly string store = Path.GetFullPath(Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A connection string to a randomly named SQLite file at the root of C:, so each test
        /// instance gets its own database.
        /// </summary>
        readonly string data = "Data Source=C:\\" + Guid.NewGuid().ToString("N") + ".db";
        /// <summary>
        /// Set only by Serve, so it stays null in tests that never call it.
        /// </summary>
        Process service;

        public AgentRequestTests()
        {
            Environment.SetEnvironmentVariable("RESTEndpoint", "http://127.0.0.1:" + Port + "/REST");
            Environment.SetEnvironmentVariable("AzureRestBlobEndpoint", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("AgentGuid", "agent-1");
            Environment.SetEnvironmentVariable("Credentials", "agent:secret");
            // Cleared so that each test starts without a signature; only the blob upload test sets
            // one.
            Environment.SetEnvironmentVariable("AgentDataSignature", null);
            // Fills the new file with the table of six calls before any request reads it.
            AgentPlugin.Program.Fill(data);
            AgentPluginFactory.SetFactory(new AgentPlugin.Factory());
        }

        public void Dispose()
        {
            StandIns.Stop(service);
            if (Directory.Exists(store))
                Directory.Delete(store, true);
            // Removing the "Data Source=" prefix leaves the bare file path, for example
            // C:\<guid>.db.
            File.Delete(data.Substring("Data Source=".Length));
        }

        void Serve(int refusedPuts = 0)
        {
            // refusedPuts is passed to the script as its third argument, after the store and the
            // port; only the expired-signature test sets it, to 1.
            service = StandIns.Start(Path.Combine("AgentService", "agentservice.py"), $"\"{store}\" {Port} {refusedPuts}", Port);
        }

        AgentRequest Request(string xml, string id)
        {
            // A request id parsed from the XML, such as a commandId, wins over the given id
            // because of the ??, so query tests pass null and still get q1 or q2.
            var request = RequestHandler.GetRequestHandler(xml);
            request.logger = logger;
            request.requestId = request.requestId ?? id;
            request.dataSourceInstanceId = 42;
            request.connectionInfo = data;
            request.restEndpoint = "http://127.0.0.1:" + Port + "/REST";
            request.credentials = "agent:secret";
            return request;
        }

        /// <summary>
        /// Escaping the JSON keeps its quotes and angle brackets from breaking the surrounding XML,
        /// so the handler receives the JSON text unchanged.
        /// </summary>
        static string Json(JObject request) => "<parameters><command>" + System.Security.SecurityElement.Escape(request.ToString()) + "</command></parameters>";

        byte[] Blob(string id) => File.ReadAllBytes(Path.Combine(store, "blobs", "agentdata", id));

        /// <summary>
        /// Query results are read through this method, while Run reads its JSON requests' blobs as
        /// plain UTF-8 text without it.
        /// </summary>
        static string Gunzip(byte[] data)
        {
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Every JSON request uses the id "r", so each call overwrites the same blob. Wait blocks
        /// until the run ends and wraps any failure in an AggregateException.
        /// </summary>
        JObject Run(JObject request)
        {
            Request(Json(request), "r").Run(CancellationToken.None).Wait();
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(Blob("r")));
        }

        /// <summary>
        /// There is always one dimension, Agent, at index 0, mapped to the agent column. With
        /// distinct set the fact map is empty; otherwise it holds one SUM of duration named
        /// Duration. detailFilters stays null unless it is given.
        /// </summary>
        static JObject Detail(string type, JArray filters = null, JArray detailFilters = null, bool distinct = false) => new JObject
        {
            ["requestType"] = type,
            ["transformerName"] = "CallTransformer",
            ["queryTimeout"] = 60,
            ["dimensionMap"] = new JArray(new JObject { ["Item1"] = 0, ["Item2"] = new JObject { ["Name"] = "Agent", ["ColumnDefinition"] = "agent" } }),
            ["factMap"] = distinct ? new JArray() : new JArray(new JObject { ["Item1"] = 0, ["Item2"] = new JObject { ["Name"] = "Duration", ["AggregateType"] = "SUM", ["ColumnDefinition"] = "duration" } }),
            ["filters"] = filters ?? new JArray(),
            ["detailFilters"] = detailFilters,
            ["distinctDimensionsOnly"] = distinct
        };

        /// <summary>
        /// Filters always apply to dimension 0. Conditions that take several values, such as IN,
        /// NIN and BETWEEN, separate them with a newline in these tests.
        /// </summary>
        static JObject Filter(string type, string condition) => new JObject { ["DimensionIndex"] = 0, ["FType"] = type, ["FilterConditionPlain"] = condition };

        [Fact]
        public void AQueryRequestUploadsItsRowsAsGzipJson()
        {
            Serve();

            Request("<parameters><command commandId=\"q1\">SELECT Agent, COUNT(*) AS Calls FROM Calls GROUP BY Agent</command></parameters>", null).Run(CancellationToken.None).Wait();

            var result = JObject.Parse(Gunzip(Blob("q1")));
            Assert.Equal(new[] { "Agent", "Calls" }, result["columns"].Values<string>());
            // Counts per agent over the six calls: 3 + 2 + 1.
            Assert.Equal("[[\"2001\",3],[\"2002\",2],[\"2003\",1]]", result["data"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void ASummaryTaskPostsRowsMergedByDimensionWithEachAggregate()
        {
            Serve();
            var xml = "<parameters><transformerName>CallTransformer</transformerName><updateWindow>day</updateWindow><pointInTime>false</pointInTime>"
                + "<initialUpdatePeriod>7</initialUpdatePeriod><queryTimeout>60</queryTimeout><dimensions><dimension Name=\"Agent\" ColumnDefinition=\"agent\" /></dimensions>"
                + "<facts><fact Name=\"Calls\" AggregateType=\"SUM\" ColumnDefinition=\"calls\" /><fact Name=\"Longest\" AggregateType=\"MAX\" ColumnDefinition=\"duration\" />"
                + "<fact Name=\"Average\" AggregateType=\"AVG\" ColumnDefinition=\"duration\" /></facts></parameters>";

            // The id "s" is used only because the summary XML carries no id of its own.
            Request(xml, "s").Run(CancellationToken.None).Wait();

            var posts = Directory.GetFiles(Path.Combine(store, "summaries")).Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
            // Posts with a null body are skipped. ToDictionary throws on a repeated key, so each
            // agent must appear in only one post.
            var rows = posts.Where(p => p["body"].Type != JTokenType.Null).SelectMany(p => p["body"]["data"]).ToDictionary(r => (string)r["dimensions"][0], r => r["values"].Values<double>().ToArray());
            // Values follow the order of the facts: 2001 has Calls 3, Longest 300 and Average 140,
            // so its three durations sum to 420.
            Assert.Equal(new[] { 3.0, 300.0, 140.0 }, rows["2001"]);
            Assert.Equal(new[] { 2.0, 130.0, 75.0 }, rows["2002"]);
            Assert.Equal("agent:secret", (string)posts[0]["credentials"]);
            // At least one post must carry infoUpdateOnly, compared as the string "1".
            Assert.Contains(posts, p => (string)p["query"]["infoUpdateOnly"] == "1");
        }

        [Fact]
        public void ABlobGoesUpWithASignatureFromTheServiceEvenWhenTheGivenOneExpired()
        {
            Serve(1);
            // The se parameter of this SAS-style token is an expiry that has already passed; the
            // blob must still arrive byte for byte while the service refuses the first put.
            Environment.SetEnvironmentVariable("AgentDataSignature", "?se=2020-01-01T00%3A00%3A00Z&sig=old");

            Util.UploadBlob(logger, new MemoryStream(new byte[] { 1, 2, 3 }), "b1", "application/octet-stream");

            Assert.Equal(new byte[] { 1, 2, 3 }, Blob("b1"));
        }

        [Fact]
        public void AFailingQueryUploadsItsErrorAndFails()
        {
            Serve();

            // GetResult rethrows the handler's own exception instead of an AggregateException.
            // ThrowsAny accepts any exception type, because only the uploaded error text is
            // checked afterwards.
            Assert.ThrowsAny<Exception>(() => Request("<parameters><command commandId=\"q2\">SELECT nothing FROM nowhere</command></parameters>", null).Run(CancellationToken.None).GetAwaiter().GetResult());

            Assert.Contains("An error occurred querying your database", Gunzip(Blob("q2")));
        }

        [Fact]
        public void DetailRowsPassTheDimensionAndFactFilters()
        {
            Serve();

            // IN keeps agents 2001 and 2002, and the detail filter keeps rows whose fact 0
            // (Duration) is greater than 60.
            var result = Run(Detail("detail", new JArray(Filter("IN", "2001\n2002")), new JArray(new JObject { ["factIndex"] = 0, ["filterType"] = "GT", ["value"] = 60 })));

            Assert.Equal(new[] { "Agent", "Duration" }, result["columns"].Values<string>());
            // Ordering puts 130 first and the other values in descending order, so the check does
            // not depend on the order the rows came back in.
            Assert.Equal(new[] { 130.0, 300.0, 75.0 }, result["data"].Select(r => (double)r[1]).OrderByDescending(v => v == 130).ThenByDescending(v => v));
        }

        [Theory]
        [InlineData("EQ", "2001", "2001")]
        [InlineData("NEQ", "2001", "2002,2003")]
        [InlineData("NIN", "2001\n2002", "2003")]
        [InlineData("LIKE", "200%", "2001,2002,2003")]
        [InlineData("REGEXP", "[23]$", "2002,2003")]
        [InlineData("GTE", "2002", "2002,2003")]
        [InlineData("BETWEEN", "2002\n2003", "2002,2003")]
        [InlineData("NOTBETWEEN", "2002\n2003", "2001")]
        public void EachFilterConditionSelectsItsValues(string type, string condition, string agents)
        {
            Serve();

            // aggregateddetail with distinct returns one row per matching agent. For example,
            // REGEXP "[23]$" matches values ending in 2 or 3, giving 2002 and 2003, and BETWEEN
            // includes both of its ends.
            var result = Run(Detail("aggregateddetail", new JArray(Filter(type, condition)), distinct: true));

            Assert.Equal(agents, string.Join(",", result["data"].Select(r => (string)r[0]).OrderBy(a => a)));
        }

        [Fact]
        public void FilterTextAndTranslatedSqlKeepTheirNumbersAsWritten()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // German formatting writes decimals with a comma, so the expected periods show that
            // the filter text does not follow the thread culture. The finally block restores the
            // culture for other tests on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(" between 1.5 and 2.5", new DetailFilter(0, DataDimensionFilter.FilterType.BETWEEN, 1.5, 2.5).ToFilterString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var helper = new AgentPlugin.Helper(data, logger);
            using (var connection = helper.CreateDbConnection())
            using (var command = connection.CreateCommand())
            {
                // The translated DATEADD must run on SQLite and keep the negative delta, giving a
                // time two hours earlier.
                command.CommandText = helper.TranslateSql("SELECT DATEADD(hour, Delta, '2025-06-01 10:00:00') FROM (SELECT -2 AS Delta)");
                Assert.Equal("2025-06-01 08:00:00", command.ExecuteScalar());
            }
        }

        [Fact]
        public void DistinctValuesNeedOneDimensionAndNoFacts()
        {
            var request = Detail("aggregateddetail", distinct: true);
            // Copying the detail request's SUM fact into a distinct request breaks the no-facts
            // rule.
            request["factMap"] = Detail("detail")["factMap"];

            var e = Assert.Throws<AggregateException>(() => Request(Json(request), "d").Run(CancellationToken.None).Wait());

            // Wait wraps the error, so the check looks at the innermost exception.
            Assert.IsType<InvalidOperationException>(e.GetBaseException());
        }

        [Fact]
        public void TimelineDiagnosticsAndCallFlowsUploadWhatThePluginBuilds()
        {
            Serve();

            // Each Run overwrites blob "r" and is parsed before the next one starts, so the four
            // results do not mix.
            Assert.Equal("answered by 2001", (string)Run(new JObject { ["requestType"] = "timeline", ["detailViewClass"] = "CallTimeline", ["recordId"] = "1" })["events"][1]["event"]);
            Assert.Equal("6 calls stored", (string)Run(new JObject { ["requestType"] = "diagnostics" })["data"]["SupportInfo"]);
            Assert.Equal(new[] { "Sales", "Support" }, Run(new JObject { ["requestType"] = "callflowstartingpoints" })["startingPoints"].Values<string>());
            var flows = Run(new JObject { ["requestType"] = "callflowdata", ["dateTime"] = DateTime.UtcNow.Date, ["selectedStartingPoints"] = "Support" })["flows"];
            Assert.Equal(new[] { "2002", "2003" }, flows.Select(f => (string)f["to"]));
        }

        [Fact]
        public void UnknownRequestsAndQueriesWithoutAnIdAreRefused()
        {
            // An unknown requestType fails when the handler is built, and so does a command with
            // no commandId.
            Assert.Throws<NotImplementedException>(() => RequestHandler.GetRequestHandler(Json(new JObject { ["requestType"] = "report" })));
            Assert.Throws<NullReferenceException>(() => RequestHandler.GetRequestHandler("<parameters><command>SELECT 1</command></parameters>"));
        }
    }
}
