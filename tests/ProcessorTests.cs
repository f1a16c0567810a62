using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AgentCommon;
using MiVBCommon;
using MiVBCommon.DataObjects;
using SMDRProcessor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The collector as the program joins it, on a fresh SQLite file per test and with this test
    /// playing the phone system's SMDR and ACD ports on 127.0.0.1.
    /// </summary>
    public class ProcessorTests : IDisposable
    {
        const string SmdrLine = " 03/14 09:15:42  0000:02:17 2001         96135550123               A T0101   \r\n";
        /// <summary>
        /// Framed by STX and ETX like the other ACD messages, it carries the current time as
        /// HHmmssyyyyMMdd; the processor is expected to derive the server's offset from it.
        /// </summary>
        static readonly string KeepAlive = "\u0002" + "74R" + DateTime.Now.ToString("HHmmssyyyyMMdd") + "\u0003";
        /// <summary>
        /// The test expects these two messages to yield agent id 0001234 and group reporting number
        /// 001.
        /// </summary>
        const string AgentLogin = "\u0002" + "12A0930150002001000123401 0" + "\u0003";
        const string GroupReport = "\u0002" + "13K0931000010050030108" + "\u0003";

        readonly string file = "C:\\" + Guid.NewGuid().ToString("N") + ".db";
        readonly Processor processor;
        readonly DatabaseHelper<SMDRDbContext> db;

        public ProcessorTests()
        {
            // GetLocalDb hands back the database helper the tests read and write directly;
            // InitializeStorage gets the current folder.
            processor = new Processor(new TraceLogger(new System.Diagnostics.TraceSource("Tests")), "Data Source=" + file);
            db = processor.GetLocalDb();
            processor.InitializeStorage(".");
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        void AddServer(long? offsetMins)
        {
            MiVBUtil.UpdateMiVBServerRecords(new[] { "127.0.0.1" }.ToList(), db).Wait();
            var server = db.GetRecord<Server>("127.0.0.1");
            server.TimeOffsetMins = offsetMins;
            db.UpsertRecord(server);
        }

        int Count<T>() where T : class => db.GetRecords<T>().Count;

        static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms for up to 100 tries, about ten seconds, then asserts once more so
            // a timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        static void Send(Socket socket, string text) => socket.Send(Encoding.ASCII.GetBytes(text));

        static Socket Accept(TcpListener listener)
        {
            // Waiting for a pending connection first means a processor that never connects fails
            // the test instead of blocking AcceptSocket forever.
            WaitFor(listener.Pending);
            return listener.AcceptSocket();
        }

        static TcpListener Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        [Fact]
        public void SMDRRecordsAreStoredRawAndParsedAndBadOnesKept()
        {
            AddServer(0);
            var smdrPort = Listen(1752);
            var acdPort = Listen(15373);
            try
            {
                processor.Start();
                using (var smdr = Accept(smdrPort))
                {
                    // One record split over two writes, then one that doesn't parse.
                    Send(smdr, SmdrLine.Substring(0, 20));
                    // The pause lets the first part arrive on its own, so the processor has to
                    // join the two halves into one record.
                    Thread.Sleep(200);
                    // The second write finishes that record and adds a line whose date and time
                    // can't be valid, which must end up as a BadSMDREvent.
                    Send(smdr, SmdrLine.Substring(20) + " 13/45 xx:15:42  garbage\r\n");
                    WaitFor(() => Count<BadSMDREvent>() == 1);
                }
                processor.Stop();
            }
            finally
            {
                smdrPort.Stop();
                acdPort.Stop();
            }

            var raw = db.GetRecords<RawSMDREvent>().Single();
            // The raw row keeps the line up to its \r; the \n between records is dropped.
            Assert.Equal(SmdrLine.TrimEnd('\n'), raw.Record);
            var parsed = db.GetRecords<SMDREvent>().Single();
            Assert.Equal(raw.Id, parsed.Id);
            Assert.Equal("2001", parsed.CallingParty);
            // The duration field 0000:02:17 parses to 2 × 60 + 17 = 137 seconds.
            Assert.Equal(137, parsed.Duration);
            Assert.Contains("garbage", db.GetRecords<BadSMDREvent>().Single().Record);
            // Receiving SMDR data also stamps the server's heartbeat.
            Assert.NotNull(db.GetRecord<Server>("127.0.0.1").LastSMDRHeartbeat);
        }

        [Fact]
        public void ACDEventsWaitForTheFirstKeepAliveWhichAlsoLetsSMDRConnect()
        {
            AddServer(null);
            var smdrPort = Listen(1752);
            var acdPort = Listen(15373);
            try
            {
                processor.Start();
                using (var acd = Accept(acdPort))
                {
                    Send(acd, AgentLogin + GroupReport);
                    // After a second, no raw ACD event may be stored and SMDR must not have
                    // connected.
                    Thread.Sleep(1000);
                    Assert.Equal(0, Count<RawACDEvent>());
                    Assert.False(smdrPort.Pending());

                    // The keep-alive releases the held events and lets SMDR connect; the accepted
                    // socket is closed at once because no SMDR data is sent.
                    Send(acd, KeepAlive);
                    Accept(smdrPort).Dispose();
                    WaitFor(() => Count<RawACDEvent>() == 2);
                }
                processor.Stop();
            }
            finally
            {
                smdrPort.Stop();
                acdPort.Stop();
            }

            // The keep-alive's time has given the server an offset.
            Assert.NotNull(db.GetRecord<Server>("127.0.0.1").TimeOffsetMins);
            Assert.Equal("0001234", db.GetRecords<ACDEvent>().Single().AgentId);
            Assert.Equal("001", db.GetRecords<GroupReportEvent>().Single().GroupReportingNumber);
            // Only one of the two raw rows carries an EventType, and it is GroupReport.
            Assert.Equal(ACDEventType.GroupReport, db.GetRecords<RawACDEvent>().Single(r => r.EventType != null).EventType);
        }

        [Fact]
        public void ServerCheckAddsAndDropsClientsWithTheServersTable()
        {
            var acdPort = Listen(15373);
            try
            {
                MiVBUtil.UpdateMiVBServerRecords(new[] { "127.0.0.1" }.ToList(), db).Wait();
                // Adding the server and checking must make the processor connect to its ACD port.
                RunServerCheck();
                using (var acd = Accept(acdPort))
                {
                    MiVBUtil.UpdateMiVBServerRecords(new string[0].ToList(), db).Wait();
                    RunServerCheck();
                    acd.ReceiveTimeout = 5000;
                    // Removing the server must close that connection: Receive returns 0 when the
                    // peer shuts it down, and throws if five seconds pass first.
                    Assert.Equal(0, acd.Receive(new byte[16]));
                }
            }
            finally
            {
                acdPort.Stop();
            }
        }

        void RunServerCheck()
        {
            using (var stop = new CancellationTokenSource())
            {
                // CheckServers runs on its own thread until the token is cancelled; it gets 1.5
                // seconds and is joined before the method returns.
                var check = new Thread(() => processor.CheckServers(stop.Token));
                check.Start();
                Thread.Sleep(1500);
                stop.Cancel();
                check.Join();
            }
        }

        [Fact]
        public void RawRowsAreReparsedWhenTheStoredSchemaVersionIsBehind()
        {
            db.InsertRecord(new RawSMDREvent("127.0.0.1", SmdrLine.TrimEnd('\n')));
            var config = db.GetRecord<SystemConfig>(SystemConfig.ConfigId);
            // Only a raw row exists and the stored schema is one version behind, so MigrateData
            // must parse the row and record the current version.
            config.CurrentSMDREventSchema = SMDREvent.CurrentSchemaVersion - 1;
            db.UpsertRecord(config);

            processor.MigrateData(CancellationToken.None);

            Assert.Equal(SMDREvent.CurrentSchemaVersion, db.GetRecords<SMDREvent>().Single().SchemaVersion);
            Assert.Equal(SMDREvent.CurrentSchemaVersion, db.GetRecord<SystemConfig>(SystemConfig.ConfigId).CurrentSMDREventSchema);

            // A batch that fails to save keeps its rows, and the migration still ends.
            db.UpsertRecord(config);
            var parsed = db.GetRecords<SMDREvent>().Single();
            parsed.SchemaVersion--;
            db.UpsertRecord(parsed);
            // The trigger aborts every update of SMDREvents, so the migration's save fails.
            db.ProcessTransaction(context => context.Database.ExecuteSqlCommand("CREATE TRIGGER Refuse BEFORE UPDATE ON SMDREvents BEGIN SELECT RAISE(ABORT, 'refused'); END"));
            // The 30-second limit turns a migration that never ends into a failure instead of a
            // hang.
            Assert.True(System.Threading.Tasks.Task.Run(() => processor.MigrateData(CancellationToken.None)).Wait(30000));
            // The failed batch leaves the row at its old version.
            Assert.Equal(SMDREvent.CurrentSchemaVersion - 1, db.GetRecords<SMDREvent>().Single().SchemaVersion);
        }

        [Fact]
        public void StorageSetUpKeepsAnExistingFileAndTheHeartbeatIsRecorded()
        {
            AddServer(60);
            processor.StoreSMDREvent("127.0.0.1", SmdrLine.TrimEnd('\n'));

            // A second Processor on the same file; InitializeStorage must keep the existing rows
            // and add no second SystemConfig.
            var again = new Processor(new TraceLogger(new System.Diagnostics.TraceSource("Tests")), "Data Source=" + file);
            again.InitializeStorage(".");
            again.Heartbeat();

            Assert.Equal(1, Count<SystemConfig>());
            Assert.NotNull(db.GetRecord<SystemConfig>(SystemConfig.ConfigId).LastHeartbeat);
            Assert.Equal(60, db.GetRecord<Server>("127.0.0.1").TimeOffsetMins);
            Assert.Equal(1, Count<SMDREvent>());
        }

        [Fact]
        public void TheServerOffsetShiftsParsedTimes()
        {
            // −300 minutes is five hours behind UTC, so 09:15:42 in the record becomes 14:15:42
            // UTC.
            AddServer(-300);

            processor.StoreSMDREvent("127.0.0.1", SmdrLine.TrimEnd('\n'));

            var ev = db.GetRecords<SMDREvent>().Single();
            // The record holds no year, so the expected value takes it from the parsed local time.
            Assert.Equal(new DateTimeOffset(ev.StartDateTime.Year, 3, 14, 9, 15, 42, TimeSpan.FromHours(-5)).UtcDateTime, ev.StartDateTimeUTC);
        }

        [Fact]
        public void ADroppedConnectionIsReportedSoItCanBeReconnected()
        {
            var port = Listen(15373);
            try
            {
                var client = new SMDRClient(new TraceLogger(new System.Diagnostics.TraceSource("Tests")), "127.0.0.1", 15373);
                client.Connect();
                Assert.True(client.IsConnected);
                // Closing the accepted side must be noticed as IsConnected turning false, after
                // which Connect works again.
                Accept(port).Close();
                WaitFor(() => !client.IsConnected);
                client.Connect();
                Accept(port).Dispose();
                client.Disconnect();
            }
            finally
            {
                port.Stop();
            }
        }
    }
}
