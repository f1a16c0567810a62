/*
 * Tests configuration read from a gateway started in-process on port 18000, which serves the JSON
 * file DataFile. Tests change that file through EditViews, and the constructor and Dispose copy
 * the original text back so each test begins from the same data. Results are checked through
 * SnapshotConfigProvider, which keeps versioned snapshots in a database or file repository and
 * answers queries for a given time, and through DirectConfigProvider, which asks its sources live.
 * Server discovery and call classification are checked too. CollabTests reuses the gateway and its
 * data file through the internal static members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.Config;
using MiVBCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Configuration read through the gateway stand-in (stubs/ConfigGateway, serving a copy of its
    /// data file on the code's default address), kept as versioned snapshots and queried.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// Must match the port Started passes to Program.Start.
        /// </summary>
        internal const string Gateway = "http://127.0.0.1:18000";
        internal static readonly string DataFile = Path.GetFullPath("gateway-test.json");
        /// <summary>
        /// Read once from the copy beside the test assembly; every restore of DataFile writes this
        /// text back.
        /// </summary>
        internal static readonly string Original = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gateway.json"));
        /// <summary>
        /// The data file is written before the gateway starts so it serves the original data. Being
        /// Lazy, the gateway starts once however many test classes read Value.
        /// </summary>
        internal static readonly Lazy<bool> Started = new Lazy<bool>(() =>
        {
            File.WriteAllText(DataFile, Original);
            ConfigGateway.Program.Start(DataFile, 18000);
            return true;
        });

        readonly ILog logger = new TraceLogger(new TraceSource("Tests"));
        readonly string file = "C:\\" + Guid.NewGuid().ToString("N") + ".db";
        readonly DatabaseHelper<SMDRDbContext> smdrDb;

        public ConfigTests()
        {
            Assert.True(Started.Value);
            // Restores the data in case an earlier test left edits behind.
            File.WriteAllText(DataFile, Original);
            smdrDb = new DatabaseHelper<SMDRDbContext>("Data Source=" + file);
            smdrDb.UpsertRecord(new SystemConfig("test"));
        }

        public void Dispose()
        {
            File.WriteAllText(DataFile, Original);
            File.Delete(file);
        }

        /// <summary>Changes the gateway's data: the action edits the views.</summary>
        internal static void EditViews(Action<JObject> edit)
        {
            // Each edit reads the file as it is now, so successive edits build on each other until
            // a restore. Only the views object is handed to the action.
            var data = JObject.Parse(File.ReadAllText(DataFile));
            edit((JObject)data["views"]);
            File.WriteAllText(DataFile, data.ToString());
        }

        /// <summary>
        /// Returns the row at index in a view's rows array, the first row by default.
        /// </summary>
        static JObject Row(JObject views, string view, int index = 0) => (JObject)views[view]["rows"][index];

        /// <summary>
        /// One gateway source; the password can be changed to see which connector the factory then
        /// returns.
        /// </summary>
        IConfigData[] Sources(string password = "secret") => new IConfigData[] { ConfigConnectorFactory.Create("127.0.0.1", "admin", password, Gateway, logger) };

        SnapshotConfigProvider Snapshot(IStorageRepository repository, DateTime time)
        {
            var provider = new SnapshotConfigProvider(Sources(), repository, logger);
            // The time given here is the one this snapshot version stands for, so later queries
            // pick the version in force at their time.
            provider.LoadConfig(time);
            return provider;
        }

        [Fact]
        public void SnapshotsKeepEachVersionForItsTimeInTheDatabaseAndInFiles()
        {
            var first = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            var second = first.AddDays(1);
            // The folder where the test expects FileStorageRepository to keep its JSON files; it
            // is removed at the end.
            var folder = Path.GetFullPath("C:\\CydetroData");
            // Both repositories go through the same steps and must give the same answers.
            foreach (var repository in new IStorageRepository[] { new DbStorageRepository(smdrDb), new FileStorageRepository() })
            {
                Snapshot(repository, first);
                // Renames the first hunt group between the two loads; the checks below show that
                // row is hunt group 3000.
                EditViews(views => Row(views, "CUS_HUNT_GROUP_INFO")["Hunt Group Name"] = "Sales East");
                var provider = Snapshot(repository, second);

                // An hour after the first load still falls in the first version, so the old name
                // is returned.
                Assert.Equal("Sales", provider.GetParticipantAtTime("3000", first.AddHours(1)).Name);
                Assert.Equal("Sales East", provider.GetParticipantAtTime("3000", second.AddHours(1)).Name);
                // A query at exactly the second load time is answered from the new version's data.
                Assert.Equal(ParticipantType.HuntGroup, provider.GetParticipantAtTime("3000", second).Type);
                Assert.Equal(new[] { "2003", "2004" }, provider.GetConfigMemberListAtTime<HuntGroupMemberConfig>("*:3000", second).Select(m => m.Id).ToArray());
                Assert.Equal("Carol White", provider.GetParticipantAtTime("2004", second).Name);
                // GetLastUpdate follows the wall clock at loading, not the snapshot time passed
                // in.
                Assert.True(provider.GetLastUpdate() > DateTime.Now.AddMinutes(-5));
                // Restores the data so the next repository's first load sees the original name
                // again.
                File.WriteAllText(DataFile, Original);
                // A snapshot that can't be written is reported, and the stored one stays.
                var loop = new List<object>();
                // A list that contains itself has no finite serialised form, so SaveSnapshot is
                // expected to throw.
                loop.Add(loop);
                Assert.ThrowsAny<Exception>(() => repository.SaveSnapshot(loop, "MiVBHuntGroup"));
            }
            // Both stores still hold the Sales East version after the failed save.
            Assert.Contains("Sales East", File.ReadAllText(Path.Combine(folder, "MiVBHuntGroup.json")));
            Assert.Contains(smdrDb.GetRecords<ConfigSnapshotRecord>(), r => r.Name == "MiVBHuntGroup" && r.Value.Contains("Sales East"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LiveQueriesAnswerFromTheGateway()
        {
            // OneUser is added as a second source, so users must come from it and from the gateway
            // alike.
            var provider = new DirectConfigProvider(Sources().Concat(new IConfigData[] { new OneUser() }).ToArray(), new TraceSource("Tests"));

            // One member list per hunt group; Single shows the gateway data has exactly one hunt
            // group.
            var members = provider.GetConfigMembers<HuntGroupConfig, HuntGroupMemberConfig>().Single();
            Assert.Equal(new[] { "2003", "2004" }, members.Select(m => m.Id).ToArray());
            Assert.Equal(ParticipantType.HuntGroup, provider.GetParticipant("3000").Type);
            // Each source keeps its own list, also when served from the cache.
            provider.GetUsers();
            Assert.Contains(provider.GetUsers(), u => u.Id == "2999");
            Assert.Contains(provider.GetUsers(), u => u.Id == "2001");
        }

        /// <summary>A second source of users beside the gateway.</summary>
        class OneUser : IConfigData<UserConfig>
        {
            /// <summary>
            /// NodeId and the empty Prepare and Cleanup only satisfy the interface; Get alone
            /// supplies data.
            /// </summary>
            public string NodeId => "test";
            public void Prepare() { }
            public void Cleanup() { }
            public List<UserConfig> Get() => new List<UserConfig> { new UserConfig { Id = "2999" } };
        }

        [Fact]
        public void ServersAreDiscoveredFromTheNetworkElementsLessTheBlacklist()
        {
            var config = smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId);
            // Discovery must leave this address out even though the network elements name it.
            config.ServerBlacklist = "127.0.0.2";
            smdrDb.UpsertRecord(config);
            var credentials = MiVBUtil.GetMiVBServers(new MiVBConnectionInfo { MiVBServer = "127.0.0.1", MiVBUsername = "admin", MiVBPassword = "secret" }, smdrDb);
            var sources = MiVBUtil.GetConfigData(Gateway, smdrDb, credentials, new List<ServerCredentials>(), logger);

            MiVBUtil.UpdateMiVBServers(smdrDb, (IMiVBConfigConnector)sources.Single()).Wait();

            Assert.Equal(new[] { "127.0.0.1" }, smdrDb.GetRecords<Server>().Select(s => s.ServerAddress).ToArray());
        }

        [Fact]
        public void CallsAreClassifiedThroughTheConfiguration()
        {
            var day = new DateTime(2025, 6, 10, 0, 0, 0, DateTimeKind.Utc);
            var config = smdrDb.GetRecord<SystemConfig>(SystemConfig.ConfigId);
            // The cutoff lies one day after the test day, later than the event below, which is
            // stamped 23 hours into that day.
            config.SMDRCutoffDate = day.AddDays(1);
            smdrDb.UpsertRecord(config);
            // PadRight(153) makes the text before the appended trailing fields exactly 153
            // characters long, so those fields start at a fixed column.
            var raw = new RawSMDREvent("127.0.0.1", " 06/10 10:00:00  0000:00:45 2003      005 3000                      A 2004    ".PadRight(153) + "A0000002 A          \r", day.AddHours(23), TimeSpan.Zero);
            smdrDb.InsertRecord(raw);
            // The parsed row is built from the raw one, so the two share an Id as the collector's
            // own rows do.
            smdrDb.InsertRecord(new SMDREvent(raw));
            // Separate files for the transform and MiTai databases, removed in finally even if an
            // assertion fails.
            var transform = "C:\\" + Guid.NewGuid().ToString("N") + ".db";
            var mitai = "C:\\" + Guid.NewGuid().ToString("N") + ".db";
            try
            {
                // The snapshot loaded for the test day is what the processor uses to name and type
                // the call's participants.
                var processor = new DataProcessor(Snapshot(new DbStorageRepository(smdrDb), day), smdrDb, new DatabaseHelper<MiTaiDbContext>("Data Source=" + mitai), new DatabaseHelper<TransformDbContext>("Data Source=" + transform), logger);
                processor.UpdateTransform(new UtcDateTime(day), new UtcDateTime(day.AddDays(1)), true, false, CancellationToken.None);

                var calls = new List<Call>();
                // LoadTransform hands each call to the callback; exactly one call is expected,
                // with hunt group 3000 under its snapshot name.
                processor.LoadTransform(new UtcDateTime(day), new UtcDateTime(day.AddDays(1)), calls.Add);
                Assert.Contains(calls.Single().Participants, p => p.Id == "3000" && p.Type == ParticipantType.HuntGroup && p.Name == "Sales");
            }
            finally
            {
                File.Delete(transform);
                File.Delete(mitai);
            }
        }

        [Fact]
        public void AWrongPasswordOrAMissingViewIsRefused()
        {
            // With a wrong password the factory must return a MiVBConfigConnector.
            Assert.IsType<MiVBConfigConnector>(Sources("wrong").Single());

            EditViews(views => views.Remove("CUS_HUNT_GROUP_INFO"));
            var connector = new MiXmlConfigConnector("127.0.0.1", "admin", "secret", logger, Gateway);
            connector.Prepare();
            // Prepare still succeeds without the hunt group view, but reading the list must throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => connector.GetHuntGroupList());
        }

        [Fact]
        public void ARecordThatDisappearsIsRetractedAndEqualVersionsAreMergedOnCleaning()
        {
            var repository = new DbStorageRepository(smdrDb);
            var start = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            Snapshot(repository, start);
            var ringGroup = (JObject)null;
            EditViews(views =>
            {
                // The first ring group row is removed; the checks below show it is 3100.
                ringGroup = Row(views, "CUS_RING_GROUP_INFO");
                ((JArray)views["CUS_RING_GROUP_INFO"]["rows"]).Remove(ringGroup);
            });
            var gone = Snapshot(repository, start.AddDays(1));
            // The time before the removal still finds the ring group.
            Assert.Equal("3100", gone.GetParticipantAtTime("3100", start).Id);
            // The load after the removal retracts it, so a later time finds nothing.
            Assert.Null(gone.GetParticipantAtTime("3100", start.AddDays(2)));

            File.WriteAllText(DataFile, Original);
            Snapshot(repository, start.AddDays(3));
            // After three loads the stored record holds two versions; cleaning must merge them
            // into one.
            Assert.Equal(2, VersionsOf("MiVBRingGroup"));

            new SnapshotConfigProvider(Sources(), repository, logger).CleanConfigSnapshots();
            Assert.Equal(1, VersionsOf("MiVBRingGroup"));
        }

        /// <summary>
        /// Parses the stored record's JSON, which has a single property, and counts the entries of
        /// that property's array as versions.
        /// </summary>
        int VersionsOf(string name) => ((JArray)JObject.Parse(smdrDb.GetRecords<ConfigSnapshotRecord>().Single(r => r.Name == name).Value).Properties().Single().Value).Count;
    }
}
