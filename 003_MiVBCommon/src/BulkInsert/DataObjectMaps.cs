/*
 * Declares, for each entity type, the destination table and the ordered columns used for bulk
 * writing. The collection-initializer braces call ItemMapper.Add once per expression, and the last
 * member name in each expression becomes the column name. Foreign keys are read through navigation
 * properties, so those navigations must be set, as BulkCallReader sets them, or reading the value
 * throws a NullReferenceException.
 */
using System.Linq.Expressions;
using MiVBCommon.DataObjects;

namespace MiVBCommon.BulkInsert
{
    static class DataObjectMaps
    {
        public static readonly ItemMapper<Call> Calls = new ItemMapper<Call>("Calls")
        {
            c => c.CallId,
            c => c.StartTime,
            c => c.EndTime
        };

        /// <summary>
        /// Only the final member is named, so p.Call.CallId fills the column CallId.
        /// </summary>
        public static readonly ItemMapper<CallParticipant> CallParticipants = new ItemMapper<CallParticipant>("CallParticipants")
        {
            p => p.CallParticipantId,
            p => p.Call.CallId,
            p => p.Name,
            p => p.Id,
            p => p.Type
        };

        /// <summary>
        /// s.Participant.CallParticipantId becomes the column CallParticipantId; the other entries
        /// read scalars straight off the session.
        /// </summary>
        public static readonly ItemMapper<Session> Sessions = new ItemMapper<Session>("Sessions")
        {
            s => s.SessionId,
            s => s.Participant.CallParticipantId,
            s => s.PreviousSessionId,
            s => s.NextSessionId,
            s => s.CallId,
            s => s.StartTime,
            s => s.EndTime,
            s => s.CallType,
            s => s.EndReason,
            s => s.Direction,
            s => s.DNIS,
            s => s.CallerId,
            s => s.DigitsDialed
        };

        /// <summary>
        /// s.Session.SessionId supplies the SessionId column from the parent session, not from a
        /// scalar key on the segment.
        /// </summary>
        public static readonly ItemMapper<Segment> Segments = new ItemMapper<Segment>("Segments")
        {
            s => s.SegmentId,
            s => s.SegmentIndex,
            s => s.Session.SessionId,
            s => s.PreviousSegmentId,
            s => s.NextSegmentId,
            s => s.SegmentType,
            s => s.SegmentStartTime,
            s => s.SegmentEndTime
        };

        public static readonly ItemMapper<CallEventRelation> CallEventRelations = new ItemMapper<CallEventRelation>("CallEventRelations")
        {
            e => e.CallId,
            e => e.EventId
        };
    }
}
