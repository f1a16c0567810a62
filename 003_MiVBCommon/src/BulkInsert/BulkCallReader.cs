/*
 * Rebuilds the graph of calls, participants, sessions and segments for calls whose start time lies
 * in the half-open range from MinStart up to MaxStart. ReadFromContext runs three untracked
 * queries and groups their results into lookups: participants by call id, sessions by participant
 * id and segments by session id. It then returns a deferred sequence of calls. As each call is
 * enumerated, the Load methods pull its children from the lookups, attach them and set each
 * child's back-reference to its parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiVBCommon;
using MiVBCommon.DataObjects;
using DataObjects = MiVBCommon.DataObjects;

namespace MiVBCommon.BulkInsert
{
    class BulkCallReader
    {
        private readonly TransformDbContext ctx;
        /// <summary>
        /// Set only by ReadFromContext and read by the Load methods, so those methods must not run
        /// before it has filled these lookups.
        /// </summary>
        private ILookup<string, CallParticipant> participants;
        private ILookup<Guid, DataObjects.Session> sessions;
        private ILookup<Guid, DataObjects.Segment> segments;

        public BulkCallReader(TransformDbContext ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>
        /// The range is half-open, so a call starting exactly at MaxStart is excluded; the defaults
        /// span from 1900 up to 2100.
        /// </summary>
        public DateTime MinStart { get; set; } = new DateTime(1900, 1, 1);
        public DateTime MaxStart { get; set; } = new DateTime(2100, 1, 1);

        public IEnumerable<DataObjects.Call> ReadFromContext()
        {
            participants = ctx.Set<CallParticipant>()
                .AsNoTracking()
                .Where(p => p.Call.StartTime >= MinStart && p.Call.StartTime < MaxStart)
                .ToLookup(p => p.CallId);

            sessions =
                ctx.Set<DataObjects.Session>()
                .AsNoTracking()
                .Where(s => s.Participant.Call.StartTime >= MinStart && s.Participant.Call.StartTime < MaxStart)
                .ToLookup(s => s.CallParticipantId);

            segments =
                ctx.Set<DataObjects.Segment>()
                .AsNoTracking()
                .Where(s => s.Session.Participant.Call.StartTime >= MinStart && s.Session.Participant.Call.StartTime < MaxStart)
                .ToLookup(s => s.SessionId);

            // Only this query stays deferred, and AsEnumerable moves the Select into memory. The
            // three lookups above were already materialised by ToLookup.
            return ctx.Calls.AsNoTracking()
                .Where(c => c.StartTime >= MinStart && c.StartTime < MaxStart)
                .AsEnumerable()
                .Select(LoadCallParticipants);
        }

        private Call LoadCallParticipants(Call call)
        {
            // Indexing an ILookup with a missing key yields an empty sequence, so a call with no
            // participants gets an empty list, not null.
            call.Participants = participants[call.CallId]
                .Select(p => LoadParticipantSessions(call, p))
                .ToList();

            return call;
        }

        private CallParticipant LoadParticipantSessions(Call call, CallParticipant participant)
        {
            // The untracked rows come from separate queries, so nothing links them until these
            // assignments. DataObjectMaps reads keys through these links, as in p.Call.CallId.
            participant.Call = call;
            participant.Sessions = sessions[participant.CallParticipantId]
                .Select(s => LoadSessionSegments(participant, s))
                .ToList();
            return participant;
        }

        private DataObjects.Session LoadSessionSegments(CallParticipant participant, DataObjects.Session session)
        {
            session.Participant = participant;
            session.Segments = segments[session.SessionId]
                .Select(s => LoadSegment(session, s))
                .ToList();
            return session;
        }

        private DataObjects.Segment LoadSegment(DataObjects.Session session, DataObjects.Segment segment)
        {
            segment.Session = session;
            return segment;
        }
    }
}
