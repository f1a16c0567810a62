/*
 * Checks the call store built from three SQLite files: SMDR, transform and telephony events, each
 * in a fresh file. The constructor stores the SMDR cutoff as a SystemConfig in the SMDR database
 * and builds one DataProcessor over all three databases, reading its configuration through a
 * repository on the SMDR database. Tests insert SMDR lines with Smdr and telephony events with
 * Telephony, then build calls with Build or UpdateTransform and read them back with Load, sorted
 * by start time. Other tests call CallHelper, CallAssociation, CallIdMapping and DateTimeRange
 * directly, with no database. Dispose deletes every file that NewFile handed out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AgentCommon;
using AgentPluginCommon;
using MiVBCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.DataObjects;
using Xunit;
using Sdk = MiTaiSdk.DataObjects;
using MiTaiCallEvent = MiVBCommon.DataObjects.MiTAI.CallEvent;

namespace Tests
{
    /// <summary>
    /// The call store built and read by DataProcessor, as the example joins it, over fresh SQLite
    /// files: SMDR rows on 2025-06-10 before a noon cutoff, telephony-API events after it.
    /// </summary>
    public class CallStoreTests : IDisposable
    {
        /// <summary>
        /// Midnight UTC of the test day; the cutoff is noon of the same day.
        /// </summary>
        static readonly DateTime Day = new DateTime(2025, 6, 10, 0, 0, 0, DateTimeKind.Utc);
        static readonly DateTime Cutoff = Day.AddHours(12);

        readonly List<string> files = new List<string>();
        readonly DatabaseHelper<SMDRDbContext> smdrDb;
        readonly DatabaseHelper<TransformDbContext> transformDb;
        readonly DatabaseHelper<MiTaiDbContext> mitaiDb;
        readonly DataProcessor processor;

        public CallStoreTests()
        {
            smdrDb = new DatabaseHelper<SMDRDbContext>(NewFile());
            transformDb = new DatabaseHelper<TransformDbContext>(NewFile());
            mitaiDb = new DatabaseHelper<MiTaiDbContext>(NewFile());
            // Stored before the processor is built; GetSMDRCutoffDate later reads this value back.
            smdrDb.UpsertRecord(new SystemConfig("test") { SMDRCutoffDate = Cutoff });
            ILog logger = new TraceLogger(new TraceSource("Tests"));
            processor = new DataProcessor(new SnapshotConfigProvider(new IConfigData[0], new DbStorageRepository(smdrDb), logger), smdrDb, mitaiDb, transformDb, logger);
        }

        string NewFile()
        {
            // Each file is a randomly named database at the root of C:, recorded so that Dispose
            // can delete it.
            files.Add("C:\\" + Guid.NewGuid().ToString("N") + ".db");
            return "Data Source=" + files.Last();
        }

        public void Dispose() => files.ForEach(File.Delete);

        /// <summary>One SMDR record of that day, stored as the collector stores it.</summary>
        void Smdr(string time, string duration, string calling, string dialed, string called, string callId, char sequence, string transfer = " ", string third = "")
        {
            // Builds a fixed-width SMDR line. PadRight sets each field's column, the text is
            // padded to 153 characters, and then come the call id, the sequence letter, trailing
            // spaces and a carriage return. Legs of one call share the call id and take the
            // letters A, B and so on.
            var line = (" 06/10 " + time + "  " + duration + " " + calling.PadRight(7) + "  005 " + dialed.PadRight(26) + "A " + called.PadRight(7)
                + "        " + transfer + " " + third.PadRight(7)).PadRight(153) + callId + " " + sequence + "          \r";
            // The raw line counts as received at 23:00 that day with a zero offset; both the raw
            // form and its parsed form are stored.
            var raw = new RawSMDREvent("127.0.0.1", line, Day.AddHours(23), TimeSpan.Zero);
            smdrDb.InsertRecord(raw);
            smdrDb.InsertRecord(new SMDREvent(raw));
        }

        /// <summary>
        /// An outside caller rings extension 2001 at that time, which answers; the events as the
        /// telephony API reports them, stored from the SDK's objects.
        /// </summary>
        void Telephony(DateTime start, string globalCallId, string primaryCallId = null, string extension = "2001")
        {
            // Three events with the same CallId 7: alerting at 0 s, answered at 10 s and
            // disconnected at 60 s. This gives 10 seconds of ringing and 50 seconds of talk
            // between the trunk number and the extension.
            foreach (var (cause, seconds) in new[] { (Sdk.Cause.CAUSE_EXTERNAL_ALERTING, 0), (Sdk.Cause.CAUSE_ANSWERED, 10), (Sdk.Cause.CAUSE_DISCONNECTED, 60) })
            {
                var ev = new Sdk.CallEvent
                {
                    Time = start.AddSeconds(seconds),
                    CallId = 7,
                    Cause = cause,
                    CurrentGlobalCallId = globalCallId,
                    PrimaryGlobalCallId = primaryCallId,
                    Devices = new Sdk.Device[]
                    {
                        new Sdk.ExternalDevice { Number = new Sdk.Number { Value = "6135550123", NumberType = Sdk.NumberType.NT_PUBLIC_TRUNK } },
                        new Sdk.InternalDevice { Number = new Sdk.Number { Value = extension, NumberType = Sdk.NumberType.NT_LOCAL_USER } }
                    }
                };
                // Each event is stored under the extension it was seen on.
                mitaiDb.InsertRecord(new MiTaiCallEvent(extension, ev));
            }
        }

        void Build(DateTime start, DateTime end) => processor.UpdateTransform(new UtcDateTime(start), new UtcDateTime(end), true, false, CancellationToken.None);

        List<Call> Load()
        {
            var calls = new List<Call>();
            // LoadTransform hands each call to the callback; sorting by StartTime makes index
            // positions in the asserts stable.
            processor.LoadTransform(new UtcDateTime(Day), new UtcDateTime(Day.AddDays(1)), calls.Add);
            return calls.OrderBy(c => c.StartTime).ToList();
        }

        void SmdrTransferredCall()
        {
            // Leg A rings 2001 from trunk T0101 for 1:10 and is transferred (T) to 2002. Leg B
            // starts at 09:16:52, which is 09:15:42 plus 1:10, and lasts 2:00.
            Smdr("09:15:42", "0000:01:10", "T0101", "2001", "2001", "A0000001", 'A', "T", "2002");
            Smdr("09:16:52", "0000:02:00", "T0101", "2002", "2002", "A0000001", 'B');
        }

        [Fact]
        public void SMDRRecordsBecomeCallsOnlyOnceWhenRunAgain()
        {
            SmdrTransferredCall();
            Smdr("10:00:00", "0000:00:45", "2003", "2004", "2004", "A0000002", 'A');

            Build(Day, Day.AddDays(1));
            // Running the same range twice must add no second copy of any call.
            Build(Day, Day.AddDays(1));

            var calls = Load();
            // Call ids begin with the eight-character SMDR call id, so only that prefix is
            // compared.
            Assert.Equal(new[] { "A0000001", "A0000002" }, calls.Select(c => c.CallId.Substring(0, 8)));
            Assert.Subset(new HashSet<string>(calls[0].Participants.Select(p => p.Id)), new HashSet<string> { "2001", "2002" });
            // The session table holds exactly the sessions reached through the loaded calls, so
            // the second run added no stray sessions.
            Assert.Equal(transformDb.GetRecords<Session>().Count, calls.Sum(c => c.Participants.Sum(p => p.Sessions.Count)));
        }

        [Fact]
        public void TelephonyEventsAfterTheCutoffBecomeCalls()
        {
            Telephony(Cutoff.AddHours(1), "G1");

            Build(Day, Day.AddDays(1));

            // The one call has the outside trunk number as its External participant and 2001 as
            // the user.
            var participants = Load().Single().Participants;
            var user = participants.Single(p => p.Id == "2001");
            Assert.Equal(ParticipantType.External, participants.Single(p => p.Id == "6135550123").Type);
            Assert.Equal("6135550123", user.Sessions.Single().CallerId);
            // Alerting to answered becomes Ringing, and answered to disconnected becomes Talk.
            Assert.Equal(new[] { SegmentType.Ringing, SegmentType.Talk }, user.Sessions.Single().Segments.OrderBy(s => s.SegmentStartTime).Select(s => s.SegmentType).ToArray());
        }

        [Fact]
        public void TheStoreIsReadBack()
        {
            SmdrTransferredCall();
            Telephony(Cutoff.AddHours(1), "G1");
            Build(Day, Day.AddDays(1));

            var call = Load().First();
            var again = processor.GetCallFromTransform(call.CallId);
            Assert.Equal(call.Participants.Count, again.Participants.Count);
            Assert.Equal(call.Participants.SelectMany(p => p.Sessions).SelectMany(s => s.Segments).Count(), again.Participants.SelectMany(p => p.Sessions).SelectMany(s => s.Segments).Count());
            // Times read back from the store must come back as UTC.
            Assert.Equal(DateTimeKind.Utc, again.Participants[0].Sessions[0].StartTime.Kind);

            var later = new UtcDateTime(Day.AddDays(5));
            // SMDR and transform data give the day itself even though the first call began after
            // 9:00, while the telephony answer is the exact time of the first event.
            Assert.Equal(Day, processor.GetEarliestSmdrData(later).Value);
            Assert.Equal(Day, processor.GetEarliestTransformData(later).Value);
            Assert.Equal(Cutoff.AddHours(1), processor.GetEarliestMiTaiData(later).Value);
            Assert.Equal(Cutoff, processor.GetSMDRCutoffDate()?.Value);
        }

        [Fact]
        public void EachSourceIsReadOnlyOnItsSideOfTheCutoff()
        {
            // Of these four sources, only the 09:00 SMDR call and the telephony call 30 minutes
            // after the cutoff are on their own side. The 13:00 SMDR line and the telephony call
            // an hour before noon must be ignored.
            Smdr("09:00:00", "0000:01:00", "2003", "2004", "2004", "A0000003", 'A');
            Smdr("13:00:00", "0000:01:00", "2003", "2004", "2004", "A0000004", 'A');
            Telephony(Cutoff.AddHours(-1), "G-before");
            Telephony(Cutoff.AddMinutes(30), "G-after");

            // An open start reads SMDR up to the cutoff as well.
            processor.UpdateTransform(null, new UtcDateTime(Day.AddDays(1)), true, false, CancellationToken.None);

            // The SMDR call starts when it began to ring, five seconds before the answer.
            Assert.Equal(new[] { Day.AddHours(9).AddSeconds(-5), Cutoff.AddMinutes(30) }, Load().Select(c => c.StartTime).ToArray());
        }

        [Fact]
        public void ACallKeepsOneOutsidePartyAndItsSegmentsInTimeOrder()
        {
            // Two legs of one call from 2001 dial two different outside numbers through the same
            // trunk, yet the call keeps a single External participant.
            Smdr("09:00:00", "0000:01:00", "2001", "96135550123", "T0101", "A0000007", 'A');
            Smdr("09:01:00", "0000:01:00", "2001", "96135550199", "T0101", "A0000007", 'B');
            Build(Day, Day.AddDays(1));
            Assert.Single(Load().Single().Participants, p => p.Type == ParticipantType.External);

            var session = new Session();
            Segment(session, 5, 10, SegmentType.Ringing);
            var talk = Segment(session, 10, 20, SegmentType.Talk);
            // A Hold inserted at 6 to 8 minutes inside the 5 to 10 minute ringing segment is
            // linked so that the talk segment is its next segment.
            Assert.Same(talk, Segment(session, 6, 8, SegmentType.Hold).NextSegment);
            session = new Session();
            talk = Segment(session, 10, 20, SegmentType.Talk);
            var ringing = Segment(session, 5, 10, SegmentType.Ringing);
            // Segments added out of order are kept sorted by start time.
            Assert.Equal(new[] { ringing, talk }, session.Segments);
            Assert.Equal(new[] { Day.AddMinutes(5), Day.AddMinutes(10) }, session.Segments.Select(s => s.SegmentStartTime));

            MiTaiCallHelper.UpdateSession(session, "3000", null, CallType.Internal);
            // An empty digit string does not overwrite the digits already stored.
            MiTaiCallHelper.UpdateSession(session, "", null, CallType.Internal);
            Assert.Equal("3000", session.DigitsDialed);
        }

        static Segment Segment(Session session, int fromMinute, int toMinute, SegmentType type)
        {
            var start = new UtcDateTime(Day.AddMinutes(fromMinute));
            var end = new UtcDateTime(Day.AddMinutes(toMinute));
            // Minutes count from the start of Day. The created segment is offered to
            // CreateOrUpdateSegment, which returns the segment that ends up in the session.
            return CallHelper.CreateOrUpdateSegment(session, start, end, type, CallHelper.CreateCallSegment(0, start, end, type));
        }

        [Fact]
        public void IdsOfMergedCallsAndExpiredDeviceIdsLeadToLiveCalls()
        {
            var calls = new CallAssociation<Call>();
            // The last argument lists other ids this event's call is tied to.
            Call Event(string id, params string[] others) => CallHelper.UpdateOrCreateCall(null, calls, null, Day, Day.AddMinutes(1), id, null, others);
            Event("Y");
            Event("Z", "Y");
            var x = Event("X");
            Event("Y", "X");
            // Z joined Y, and Y later joined X, so Z now resolves to X's call and X is the only
            // key left.
            Assert.Same(x, Event("Z"));
            Assert.Equal(new[] { "X" }, calls.Calls.Keys);

            var mapping = new CallIdMapping();
            // The first event ties device call 8 to G1 at the start of the day.
            mapping.UpdateCallIdMappings(new MiTaiCallEvent("2001", new Sdk.CallEvent { Time = Day, CallId = 7, CurrentGlobalCallId = "G1", Devices = new Sdk.Device[] { new Sdk.InternalDevice { CallId = 8 } } }));
            var later = new MiTaiCallEvent("2001", new Sdk.CallEvent { Time = Day.AddMinutes(11), CallId = 8, Devices = new Sdk.Device[0] });
            // Eleven minutes later the mapping for call 8 has expired, so no call is found.
            Assert.Null(mapping.GetFirstMappedCall(later, 8, new HashSet<ushort>(), new CallAssociation<MiTaiCall>()));
        }

        [Fact]
        public void RangesMergeAroundNestedOnesAndParseBackAsTheyWere()
        {
            var range = new DateTimeRange(Day, Day.AddHours(10));
            var free = range.Merge(new[] { new DateTimeRange(Day.AddHours(2), Day.AddHours(8)), new DateTimeRange(Day.AddHours(3), Day.AddHours(5)) });
            // Cutting out 2 to 8 hours leaves 0 to 2 and 8 to 10 hours; the nested 3 to 5 hour
            // range adds no further split.
            Assert.Equal(new[] { new DateTimeRange(Day, Day.AddHours(2)), new DateTimeRange(Day.AddHours(8), Day.AddHours(10)) }, free);
            Assert.Equal(DateTimeKind.Utc, DateTimeRange.Parse(range.ToString()).Start.Kind);
        }

        [Fact]
        public void ProcessedRangesAreSkippedUnlessReprocessedAndJoinAtTheirEdges()
        {
            Smdr("10:00:00", "0000:01:00", "2003", "2004", "2004", "A0000005", 'A');
            processor.UpdateTransform(new UtcDateTime(Day), new UtcDateTime(Day.AddHours(10)), null, true, CancellationToken.None);
            // The two adjacent runs must be stored as a single processed range from midnight to
            // noon.
            processor.UpdateTransform(new UtcDateTime(Day.AddHours(10)), new UtcDateTime(Cutoff), null, true, CancellationToken.None);
            Assert.Single(Load());
            var range = transformDb.GetRecords<ProcessedDateRange>().Single();
            Assert.Equal(Day, range.Start);
            Assert.Equal(Cutoff, range.End);

            Smdr("11:30:00", "0000:01:00", "2003", "2004", "2004", "A0000006", 'A');
            // The 11:30 line lies inside the processed range, so an ordinary build skips it.
            Build(Day, Cutoff);
            Assert.Single(Load());

            // Passing 11:00 to noon as the range to reprocess picks up the 11:30 call.
            processor.UpdateTransform(new UtcDateTime(Day), new UtcDateTime(Cutoff), new DateTimeRange(Day.AddHours(11), Cutoff), false, CancellationToken.None);
            Assert.Equal(2, Load().Count);
        }

        [Fact]
        public void ATransferredTelephonyCallIsMergedIntoItsPrimaryCall()
        {
            Telephony(Cutoff.AddHours(1), "G1");
            // A second call 30 seconds later to 2002 names G1 as its primary id, so it becomes
            // part of G1's call.
            Telephony(Cutoff.AddHours(1).AddSeconds(30), "G2", "G1", "2002");

            Build(Day, Day.AddDays(1));

            var call = Load().Single();
            Assert.Contains(call.Participants, p => p.Id == "2002");
        }
    }
}
