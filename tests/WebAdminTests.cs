using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AgentCommon;
using MiVBCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The web admin pages as the fallback when the gateway can't be reached: the stand-in
    /// (stubs/WebAdmin, HTTPS with the certificate its make-cert.sh trusts) serves a copy of the
    /// gateway's data on localhost.
    /// </summary>
    public class WebAdminTests : IDisposable
    {
        const string NoGateway = "http://127.0.0.1:18009";
        readonly ILog logger = new TraceLogger();
        readonly string data = Path.GetFullPath(Guid.NewGuid().ToString("N") + ".json");
        Process server;

        public WebAdminTests()
        {
            File.Copy(Path.Combine(StandIns.Folder, "ConfigGateway", "gateway.json"), data);
        }

        public void Dispose()
        {
            StandIns.Stop(server);
            File.Delete(data);
        }

        /// <summary>Starts the stand-in on a port of its own; returns the address to give the connector.</summary>
        string Serve(int port, int sessionSeconds = 0)
        {
            server = StandIns.Start(Path.Combine("WebAdmin", "webadmin.py"), $"\"{data}\" 127.0.0.1 {port} {sessionSeconds}", port);
            return "localhost:" + port;
        }

        [Fact]
        public void WithoutTheGatewayTheConfigurationIsReadFromTheWebPages()
        {
            var file = "C:\\" + Guid.NewGuid().ToString("N") + ".db";
            try
            {
                // Under Mono the SQLite provider must be looked up before the first web service
                // call, which leaves the app's provider registrations unread.
                var smdrDb = new DatabaseHelper<SMDRDbContext>("Data Source=" + file);
                smdrDb.UpsertRecord(new SystemConfig("test"));
                var connector = ConfigConnectorFactory.Create(Serve(8453), "admin", "secret", NoGateway, logger);
                Assert.IsType<MiVBConfigConnector>(connector);
                var provider = new SnapshotConfigProvider(new IConfigData[] { connector }, new DbStorageRepository(smdrDb), logger);
                provider.LoadConfig();

                Assert.Equal("Sales", provider.GetParticipant("3000").Name);
                Assert.Equal(new[] { "2003", "2004" }, provider.GetConfigMemberList<HuntGroupMemberConfig>("*:3000").Select(m => m.Id).ToArray());
                // The last column of a CR LF table.
                Assert.Equal("1", provider.GetConfigObjects<NetworkElementConfig>().First().PrimaryNodeID);
                Assert.Equal("9.1.0.10", provider.GetConfigObjects<AboutConfig>().Single().SoftwareVersion);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AWrongPasswordGivesNoSession()
        {
            var connector = new MiVBConfigConnector(Serve(8454), "admin", "wrong", logger);

            connector.Prepare();

            Assert.False(connector.Connected);
        }

        [Fact]
        public void AFormTheServerDoesNotExportFails()
        {
            var views = JObject.Parse(File.ReadAllText(data));
            ((JObject)views["views"]).Remove("CUS_HUNT_GROUP_INFO");
            File.WriteAllText(data, views.ToString());
            var connector = new MiVBConfigConnector(Serve(8455), "admin", "secret", logger);
            connector.Prepare();

            var e = Assert.Throws<TimeoutException>(() => connector.GetHuntGroupList());
            Assert.Contains("Export path", e.InnerException.Message);
            Assert.Equal("Support", connector.GetRingGroupList().Single().Name);
            // A table that fails to parse is not kept, empty, for the next caller.
            var cache = new ConcurrentDictionary<string, List<string[]>>();
            for (int i = 0; i < 2; i++)
                Assert.Throws<FormatException>(() => MiVBConfigConnector.ParseTable("Other\r\n\r\nA\r\n1\r\n", "Hunt Groups", new List<string> { "A" }, cache));
        }

        /// <summary>Waits out the connector's fixed five minutes before it logs in again.</summary>
        [Fact]
        public void AnExpiredSessionLogsInAgain()
        {
            var connector = new MiVBConfigConnector(Serve(8456, 2), "admin", "secret", logger);
            connector.Prepare();
            Thread.Sleep(3000);

            Assert.Equal("Sales", connector.GetHuntGroupList().Single().Name);
            Assert.True(connector.Connected);
        }
    }
}
