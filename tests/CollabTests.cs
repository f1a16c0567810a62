/*
 * Checks how collaboration servers are found and read. Discovery looks through the gateway's
 * network element rows, a snapshot merges those servers' records with the phone systems' records,
 * and a MiCollabConnector is also queried directly. Each test gets its own SQLite file holding a
 * SystemConfig row, plus a collab.py process on port 443. The constructor starts both and Dispose
 * removes them. The gateway is the one shared with ConfigTests, and Dispose writes its original
 * data file back so edits made here reach no later test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using AgentCommon;
using MiVBCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The collaboration server read through its stand-in (stubs/Collab on localhost, port 443, with
    /// the certificate stubs/WebAdmin/make-cert.sh trusts), found among the network elements that
    /// the gateway stand-in names.
    /// </summary>
    public class CollabTests : IDisposable
    {
        readonly ILog logger = new TraceLogger(new TraceSource("Tests"));
        /// <summary>
        /// A new GUID-based name per test instance, so every test starts on an empty database;
        /// Dispose deletes it.
        /// </summary>
        readonly string file = "C:\\" + Guid.NewGuid().ToString("N") + ".db";
        readonly DatabaseHelper<SMDRDbContext> smdrDb;
        readonly Process collab;
        Process webAdmin;

        public CollabTests()
        {
            // Reading Started.Value makes sure the shared gateway is running before any test talks
            // to it; the Lazy starts it only once per run.
            Assert.True(ConfigTests.Started.Value);
            smdrDb = new DatabaseHelper<SMDRDbContext>("Data Source=" + file);
            smdrDb.UpsertRecord(new SystemConfig("test"));
            collab = StandIns.Start(Path.Combine("Collab", "collab.py"), $"\"{Path.Combine(StandIns.Folder, "Collab", "collab.json")}\" 127.0.0.1 443", 443);
        }

        public void Dispose()
        {
            StandIns.Stop(collab);
            StandIns.Stop(webAdmin);
            // Undoes the network element edit made by the last test, since the gateway file is
            // shared by both test classes.
            File.WriteAllText(ConfigTests.DataFile, ConfigTests.Original);
            File.Delete(file);
        }

        /// <summary>
        /// Builds a new connector to the shared gateway on each call, with the credentials the
        /// gateway data accepts.
        /// </summary>
        IMiVBConfigConnector Gateway() => ConfigConnectorFactory.Create("127.0.0.1", "admin", "secret", ConfigTests.Gateway, logger);

        [Fact]
        public void ItsRecordsAreFoundAndKeptBesideThePhoneSystems()
        {
            // Exactly one collaboration server, named localhost, must be found among the network
            // elements.
            var servers = MiVBUtil.GetMiCollabServers(new HttpClient(), Gateway()).Result;
            Assert.Equal(new[] { "localhost" }, servers);
            // Phone systems come from the gateway's connection info and collaboration servers from
            // the discovery above, so GetConfigData returns sources of both kinds.
            var sources = MiVBUtil.GetConfigData(ConfigTests.Gateway, smdrDb, MiVBUtil.GetMiVBServers(new MiVBConnectionInfo { MiVBServer = "127.0.0.1", MiVBUsername = "admin", MiVBPassword = "secret" }, smdrDb),
                servers.Select(a => new ServerCredentials { Address = a, Username = "admin", Password = "secret" }).ToList(), logger);

            var provider = new SnapshotConfigProvider(sources, new DbStorageRepository(smdrDb), logger);
            provider.LoadConfig();

            // Collaboration records are keyed as server:id, so mailbox 2001 on the discovered
            // server is asked for as localhost:2001.
            Assert.Equal("Reception", provider.GetConfigObject<MailboxConfig>("localhost:2001").Name);
            Assert.Equal("Night lines", provider.GetConfigObject<LineGroupConfig>("localhost:12").Name);
            // Line group 12's members point at ICP extensions, and the next check looks one of
            // them up in ICP 1's extension list.
            Assert.Equal(new[] { "1:1:11", "1:1:12" }, provider.GetConfigMemberList<LineConfig>("localhost:12").Select(l => l.ICPExtensionId).ToArray());
            Assert.Equal("3012", provider.GetConfigMemberList<ICPExtensionConfig>("localhost:1").Single(e => e.Id == "1:1:12").Extension);
            // Hunt group 3000 comes from the phone system data, so both kinds of source answer
            // through one provider.
            Assert.Equal("Sales", provider.GetParticipant("3000").Name);
        }

        [Fact]
        public void ACallFlowAndMailboxDetailsAreRead()
        {
            var connector = new MiCollabConnector("localhost", "admin", "secret", logger);

            var flow = connector.GetCallFlow("6000", CallflowType.Mailbox).Result;
            // The mailbox task is not awaited here; it runs while the call flow is checked and is
            // given 30 seconds below.
            var mailboxes = connector.GetMailboxes(true);

            Assert.Equal("1", flow.FirstNode);
            Assert.Equal(NodeType.Menu, flow.Nodes["1"].Type);
            Assert.Equal("3", flow.Nodes["1"].ExitPoints["2"]);
            // Node 3 is reached through exit 2 of menu node 1 and carries extension 2002 in its
            // properties.
            Assert.Equal("2002", flow.Nodes["3"].Properties["extension"]);
            Assert.True(mailboxes.Wait(30000));
            Assert.Equal("2001", mailboxes.Result.Single(m => m.Id == "6000").AttendantExtension);
        }

        [Fact]
        public void ARefusedLoginReadsNothingAndOnlyCollaborationServersAreFound()
        {
            // A refused login yields an empty list rather than an exception.
            Assert.Empty(new MiCollabConnector("localhost", "admin", "wrong", logger).GetMailboxes(false).Result);
            // Nothing listens on port 8449, so reads from this connector must come back null or
            // empty instead of throwing.
            var unreachable = new MiCollabConnector("localhost:8449", "admin", "secret", logger);
            Assert.Null(unreachable.GetCallFlow("6000", CallflowType.Mailbox).Result);
            Assert.Empty(unreachable.GetICPList().Result);

            webAdmin = StandIns.Start(Path.Combine("WebAdmin", "webadmin.py"), $"\"{Path.Combine(StandIns.Folder, "ConfigGateway", "gateway.json")}\" 127.0.0.1 8447", 8447);
            // Points the last network element row at the web admin server. Afterwards discovery
            // finds nothing, so that row was the one found as localhost before.
            ConfigTests.EditViews(views => ((Newtonsoft.Json.Linq.JArray)views["SUPER_CUS_NETWORK_ELEMENT"]["rows"]).Last()["FQDN or IP Address"] = "localhost:8447");
            Assert.Empty(MiVBUtil.GetMiCollabServers(new HttpClient(), Gateway()).Result);
        }
    }
}
