/*
 * Static helpers that turn telephony events into calls, participants, sessions and segments.
 * UpdateOrCreateCall handles each event: it finds the call through associated ids, the call id and
 * a caller-supplied fallback, or creates one. It then widens the call's span, records the event
 * and updates the CallAssociation so that calls found to be duplicates are folded in. A
 * participant's sessions chain through NextSession, and a session's segments form an ordered list
 * that InsertSegment splits or trims so segments do not overlap, while the session's own span
 * widens to cover them. Call ids can carry start and end times as suffixes, written by
 * GenerateCallId and read back by ParseCallId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AgentPluginCommon;
using AgentPluginCommon.Utilities;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;

namespace MiVBCommon
{
    public abstract class CallHelper
    {
        public const string callIdTimeFormat = "yyyyMMddHHmmss";
        public const char callIdSeparator = '-';

        protected CallHelper()
        {
        }

        /// <summary>
        /// Only the part before the first separator is kept, so regenerating from an id that
        /// already has time suffixes replaces them instead of stacking them; the result is base id,
        /// start and end, each time as 14 digits, joined by the separator.
        /// </summary>
        public static string GenerateCallId(string callId, UtcDateTime startTime, UtcDateTime endTime)
        {
            callId = callId.Split(callIdSeparator)[0];
            return $"{callId}{callIdSeparator}{startTime.ToString(callIdTimeFormat)}{callIdSeparator}{endTime.ToString(callIdTimeFormat)}";
        }

        public static readonly int ProcessingVersion = 2024022011;

        /// <summary>
        /// Reverses GenerateCallId: a missing or unparseable second or third piece leaves that time
        /// null instead of failing, and an id with no separator comes back whole with both times
        /// null. Parsed times have no kind and are passed through MiVBUtil.Universalize.
        /// </summary>
        public static Tuple<string, UtcDateTime?, UtcDateTime?> ParseCallId(string callId)
        {
            UtcDateTime? startTime = null;
            UtcDateTime? endTime = null;
            
            var callIdPieces = callId.Split(callIdSeparator);
            callId = callIdPieces[0];
            if (callIdPieces.Length > 1 && DateTime.TryParseExact(callIdPieces[1], callIdTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var newStart))
            {
                startTime = MiVBUtil.Universalize(newStart);
            }

            if (callIdPieces.Length > 2 && DateTime.TryParseExact(callIdPieces[2], callIdTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var newEnd))
            {
                endTime = MiVBUtil.Universalize(newEnd);
            }
            return new Tuple<string, UtcDateTime?, UtcDateTime?>(callId, startTime, endTime);
        }

        /// <summary>
        /// Example: an event with callId B and associated id A, where A is already stored as a
        /// call, resolves to A's call and points B at it. MoveAssociatedCalls then walks the ids
        /// pointing at A's call, so a separate call stored under B is merged into it and removed.
        /// Associations must be recorded first for that walk to see B.
        /// </summary>
        public static TCall UpdateOrCreateCall<TCall>(IConfigProvider configProvider, CallAssociation<TCall> calls, object @event,
            DateTime eventStart, DateTime eventEnd, string callId,
            Func<CallAssociation<TCall>, TCall> getCallFn,
            params string[] assocCallIds)
            where TCall : Call, new()
        {
            // An empty id falls back to the first non-empty associated id, so afterwards callId is
            // either null or non-empty.
            if (string.IsNullOrEmpty(callId))
            {
                callId = assocCallIds.FirstOrDefault(c => !string.IsNullOrEmpty(c));
            }

            if (callId == null)
            {
                return default(TCall);
            }
            
            var call = GetPrimaryCall(calls, eventStart, eventEnd, callId, getCallFn, assocCallIds);

            if (call == null)
            {
                call = calls.CreateCall(callId, eventStart, eventEnd);
            }

            // The call's span only grows, to the union of its own times and the event's.
            call.StartTime = Util.MinDate(call.StartTime, eventStart);
            call.EndTime = Util.MaxDate(call.EndTime, eventEnd);
            call.AddEvent(@event);

            calls.UpdateAssociations(call, callId, assocCallIds);
            calls.MoveAssociatedCalls(configProvider, call, eventStart, eventEnd, callId);
            return call;
        }


        /// <summary>
        /// Three lookups, first hit wins: through the associated ids or callId's alias entry, then
        /// a call stored under callId itself, then getCallFn, which may be null and then gives
        /// null.
        /// </summary>
        public static TCall GetPrimaryCall<TCall>(CallAssociation<TCall> calls, DateTime eventStart, DateTime eventEnd, string callId, Func<CallAssociation<TCall>, TCall> getCallFn, params string[] assocCallIds)
            where TCall : Call, new()
        {
            var call = GetPrimaryCallFromId(calls, eventStart, eventEnd, callId, assocCallIds);
            
            //Look for call by ID
            if (call == null)
            {
                call = calls.GetCall(callId,eventStart, eventEnd);
            }
            //If no call found, look for call that requires some other checks
            if (call == null)
            {
                call = getCallFn?.Invoke(calls);
            }

            return call;
        }
        
        /// <summary>
        /// With any non-empty associated id, each is tried as a stored call and then as an alias,
        /// stopping at the first match, and callId's alias entry is not consulted; with none, only
        /// callId's alias entry is tried.
        /// </summary>
        public static TCall GetPrimaryCallFromId<TCall>(CallAssociation<TCall> calls, DateTime eventStart, DateTime eventEnd, string callId, params string[] assocCallIds)
            where TCall : Call, new()
        {
            TCall call = null;
            //Look for calls that are already identified as primary calls
            if (assocCallIds != null && assocCallIds.Any(c => !string.IsNullOrEmpty(c)))
            {
                foreach (string assocCallId in assocCallIds.Where(c => !string.IsNullOrEmpty(c)))
                {
                    call = calls.GetCall(assocCallId, eventStart, eventEnd);
                    if (call == null)
                    {
                        call = calls.GetAssociatedCall(assocCallId, eventStart, eventEnd);
                    }
                    if (call != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                call = calls.GetAssociatedCall(callId, eventStart, eventEnd);
            }
            return call;
        }
        
        
        
        /// <summary>
        /// A participant matches on Id and Type when an id is given, or, for an existing
        /// participant with no Id, on Name and Type. A match keeps its Id and takes the new Name
        /// and Type; otherwise a participant with the given id is created, linked to the call and
        /// appended.
        /// </summary>
        public static CallParticipant CreateOrUpdateParticipant(Call call, IParticipant participantInfo)
        {
            var participantId = participantInfo.Id;
            var participantName = participantInfo.Name;
            var participantType = participantInfo.Type;
            var participant = call.Participants.Find(p => (participantId != null && p.Id == participantId && p.Type == participantType) || (p.Id == null && p.Name == participantName && p.Type == participantType));

            if (participant == null)
            {
                participant = new CallParticipant(participantId) {Call = call};
                call.Participants.Add(participant);
            }

            participant.Name = participantName;
            participant.Type = participantType;
            return participant;
        }

        public static CallParticipant GetParticipant(Call call, string participantId)
        {
            // First participant with this Id; a null id finds a participant that has no Id.
            return call.Participants.Find(p => p.Id == participantId);
        }

        public static Session GetLastOpenSession(CallParticipant participant)
        {
            // An open session has no NextSession and is not Closed; the last such in list order is
            // returned.
            return participant.Sessions.LastOrDefault(s => s.NextSession == null && !s.Closed);
        }
        
        public static Session GetLastOpenSession(Call call)
        {
            // No filters: null id, direction and participant, and an empty type list, which
            // GetLastOpenSessions treats as any type.
            return GetLastOpenSession(call, null, null, null);
        }
        
        public static Session GetLastOpenSession(Call call, Guid? sessionId, Direction? direction, string participantId, params ParticipantType[] participantTypes)
        {
            return GetLastOpenSessions(call, sessionId, direction, participantId, participantTypes).LastOrDefault();
        }
        
        
        /// <summary>
        /// Participants are filtered by type and id, then their open sessions by direction, leaving
        /// out the session whose SessionId equals sessionId; a null sessionId leaves out none.
        /// Results follow participant order, then session order, so the last one is not necessarily
        /// the latest by time.
        /// </summary>
        public static IEnumerable<Session> GetLastOpenSessions(Call call, Guid? sessionId, Direction? direction, string participantId, params ParticipantType[] participantTypes)
        {
            return call.Participants.Where(p => (!participantTypes.Any() || participantTypes.Contains(p.Type)) && (string.IsNullOrEmpty(participantId) || p.Id == participantId))
                .SelectMany(p => p.Sessions)
                .Where(s => s.NextSession == null && s.SessionId != sessionId && !s.Closed && (!direction.HasValue || s.Direction == direction.Value));
        }
        
        /// <summary>
        /// A session matches if it holds the start, holds the end, starts inside the range, or
        /// ended before the start and has no NextSession. Example: for the range 10 to 20, sessions
        /// 5–12, 18–25, 12–15 and 2–8 with no next session all match. The direction filter applies
        /// to every case, and the last match in list order wins.
        /// </summary>
        public static Session GetSession(CallParticipant participant, UtcDateTime startTime, UtcDateTime endTime, Direction? direction)
        {
            var session = participant.Sessions.LastOrDefault(s => ((s.StartTime <= startTime && s.EndTime >= startTime)
                                                                   || (s.StartTime <= endTime && s.EndTime >= endTime)
                                                                   || (s.StartTime >= startTime && s.StartTime <= endTime)
                                                                   || (s.EndTime <= startTime && s.NextSession == null)
                                                                  )
                                                                  && (!direction.HasValue || s.Direction == direction.Value)
            );
            return session;
        }

        public static Session GetNextSession(Session session, SessionEndReason? endReason, params ParticipantType[] participantTypes)
        {
            return GetNextSession(session, endReason, new HashSet<Guid>(), participantTypes);
        }
        
        /// <summary>
        /// Walks the NextSession chain, returning the first later session whose participant type is
        /// listed and whose EndReason equals endReason when one is given. A session already seen
        /// stops the walk, so a looped chain gives null instead of recursing without end; a null or
        /// empty type list never matches and also ends in null.
        /// </summary>
        public static Session GetNextSession(Session session, SessionEndReason? endReason, HashSet<Guid> processedSessions, params ParticipantType[] participantTypes)
        {
            if (session.NextSession != null)
            {
                Session nextSession = session.NextSession;
                if (processedSessions.Contains(nextSession.SessionId))
                {
                    return null;
                }
                processedSessions.Add(nextSession.SessionId);
                if (participantTypes != null && participantTypes.Contains(nextSession.Participant.Type))
                {
                    if (!endReason.HasValue || nextSession.EndReason == endReason)
                    {
                        return nextSession;
                    }
                }
                return GetNextSession(nextSession, endReason, processedSessions, participantTypes);
            }
            return null;
        }
        
        /// <summary>
        /// Nothing changes unless the session ends after newEnd. Segments starting after the new
        /// end are removed and those running past it are clipped, so one starting exactly at the
        /// new end stays with zero length.
        /// </summary>
        public static void TrimSession(Session session, UtcDateTime newEnd)
        {
            if (session.EndTime > newEnd)
            {
                session.EndTime = Util.MinDate(session.EndTime, newEnd.Value);
            
                for (int s = 0; s < session.Segments.Count; s++)
                {
                    Segment segment = session.Segments[s];
                    if (segment.SegmentStartTime > session.EndTime)
                    {
                        session.Segments.RemoveAt(s);
                        // Step back so the element that RemoveAt moved into slot s is not skipped.
                        s--;
                    }
                    else if (segment.SegmentEndTime > session.EndTime)
                    {
                        segment.SegmentEndTime = session.EndTime;
                    }                    
                }
            }
        }
        
        /// <summary>
        /// The copy gets a new SessionId and copies of the segments, each pointed at the new
        /// session and re-chained by segment id in the same order; previous and next session ids
        /// are copied as they are.
        /// </summary>
        public static Session CopySession(Session other)
        {
            Session session = new Session();
            session.SessionId = Guid.NewGuid();
            session.CallId = other.CallId;
            session.StartTime = other.StartTime;
            session.EndTime = other.EndTime;
            session.PreviousSessionId = other.PreviousSessionId;
            session.NextSessionId = other.NextSessionId;
            session.EndReason = other.EndReason;
            session.CallType = other.CallType;
            session.CallerId = other.CallerId;
            session.DigitsDialed = other.DigitsDialed;
            session.Direction = other.Direction;
            session.DNIS = other.DNIS;
            Segment prevSegment = null;
            foreach (Segment otherSegment in other.Segments)
            {
                Segment newSegment = new Segment(otherSegment);
                newSegment.Session = session;
                newSegment.SessionId = session.SessionId;
                if (prevSegment != null)
                {
                    newSegment.PreviousSegmentId = prevSegment.SegmentId;
                    prevSegment.NextSegmentId = newSegment.SegmentId;
                }

                prevSegment = newSegment;
                session.Segments.Add(newSegment);
            }

            return session;
        }
		
        public static Segment CreateCallSegment(int segId, UtcDateTime startTime, UtcDateTime endTime, SegmentType segmentType)
        {
            // Segment(null) gives the segment its own id; the plain constructor would leave it empty.
            return new Segment(null)
            {
                SegmentIndex = segId,
                SegmentStartTime = startTime.Value,
                SegmentEndTime = Util.MaxDate(startTime, endTime).Value,
                SegmentType = segmentType,
            };
        }
        
        /// <summary>
        /// startTime only picks the position: the first segment ending after it, or the last one.
        /// With a non-default type, a current segment of the same type is widened; otherwise
        /// newSegment, keeping its own times, is linked after the current one and inserted, and any
        /// gap before it is closed by widening the current segment. With the default type only the
        /// current segment is widened, and null comes back when there is none.
        /// </summary>
        public static Segment CreateOrUpdateSegment(Session session, UtcDateTime startTime, UtcDateTime endTime, SegmentType segmentType, Segment newSegment)
        {
            int curSegIndex = GetSegmentIndex(session, startTime);
            var curSegment = session.Segments.ElementAtOrDefault(curSegIndex);
            Segment convSeg = null;
            if (segmentType != default(SegmentType))
            {
                if (curSegment != null && curSegment.SegmentType == segmentType)
                {
                    convSeg = ExpandSegment(session, curSegIndex, startTime, endTime, true);
                }
                else
                {
                    convSeg = newSegment;
                    convSeg.Session = session;
                    if (curSegment != null)
                    {
                        convSeg.PreviousSegment = curSegment;
                        if (curSegment.NextSegment != null)
                        {
                            convSeg.NextSegment = curSegment.NextSegment;
                            curSegment.NextSegment.PreviousSegment = convSeg;
                        }
                        curSegment.NextSegment = convSeg;
                    }
                    InsertSegment(session, convSeg);
                    if (curSegment != null && curSegment.SegmentEndTime < convSeg.SegmentStartTime)
                    {
                        ExpandSegment(session, curSegIndex, curSegment.SegmentStartTime, convSeg.SegmentStartTime, true);
                    }
                }
            }
            else if(curSegment != null)
            {
                convSeg = ExpandSegment(session, curSegIndex, startTime, endTime, true);
            }

            return convSeg;
        }
        
        public static void InsertSegment(Session session, Segment segment)
        {
            int index = GetSegmentIndex(session, segment.SegmentStartTime);
            // Splitting, or trimming, the segment found at the index keeps segments from
            // overlapping. The new segment goes directly after it, or before it when it starts first.
            if (session.Segments.Count > 0)
            {
                var curSegment = session.Segments.ElementAtOrDefault(index);

                //check if we are inserting a segment into the middle of an existing one
                if (curSegment.SegmentEndTime > segment.SegmentEndTime && curSegment.SegmentStartTime < segment.SegmentStartTime)
                {
                    // Example: inserting 4–6 into 0–10 adds a copy as 6–10 and cuts the original
                    // to 0–4; the new segment then goes between them, giving 0–4, 4–6, 6–10.
                    Segment newSegment = new Segment(curSegment);
                    newSegment.SegmentStartTime = segment.SegmentEndTime;
                    session.Segments.Insert(index + 1, newSegment);
                    curSegment.SegmentEndTime = segment.SegmentStartTime;
                }
                // check if we are trimming the end of a currently existing segment 
                else if (curSegment.SegmentEndTime >= segment.SegmentStartTime && curSegment.SegmentEndTime <= segment.SegmentEndTime && curSegment.SegmentStartTime <= segment.SegmentStartTime)
                {
                    // Example: with 0–5 present, inserting 3–8 cuts it to 0–3.
                    curSegment.SegmentEndTime = segment.SegmentStartTime;
                }
                // check if we are trimming the beginning of an existing segment
                else if (curSegment.SegmentStartTime >= segment.SegmentStartTime)
                {
                    // The existing segment now begins where the new one ends, at most at its own end.
                    curSegment.SegmentStartTime = Util.MinDate(Util.MaxDate(curSegment.SegmentStartTime, segment.SegmentEndTime), curSegment.SegmentEndTime);
                    // Example: with 5–10 present, inserting 2–7 moves its start to 7, and the
                    // decrement puts the new segment in front of it.
                    index--;
                }
                
                //insert the actual new segment
                session.Segments.Insert(index + 1, segment);
            }
            else
            {
                session.Segments.Add(segment);
            }

            // The session span only widens to cover the new segment.
            session.StartTime = Util.MinDate(session.StartTime, segment.SegmentStartTime);
            session.EndTime = Util.MaxDate(session.EndTime, segment.SegmentEndTime);
        }

        public static Segment ExpandSegment(Session session, int segIndex, UtcDateTime newStart, UtcDateTime newEnd, bool limitEnd)
        {
            // An index outside the list, such as the -1 GetSegmentIndex gives for an empty list,
            // yields null and nothing changes.
            Segment convSeg = session.Segments.ElementAtOrDefault(segIndex);
            return ExpandSegment(session, convSeg, newStart, newEnd, limitEnd);
        }
        
        public static Segment ExpandSegment(Session session, Segment convSeg, UtcDateTime newStart, UtcDateTime newEnd, bool limitEnd)
        {
            if (convSeg != null)
            {
                // With limitEnd the requested bounds are first clamped to the neighbouring
                // segments' edges. The segment then only grows, since MinDate and MaxDate never
                // move a bound inward. Example: 5–10 with the next segment starting at 12, asked
                // for 3–15, becomes 3–12.
                if (limitEnd)
                {
                    if (convSeg.PreviousSegment != null)
                    {
                        newStart = Util.MaxDate(newStart, convSeg.PreviousSegment.SegmentEndTime);
                    }
                    if (convSeg.NextSegment != null)
                    {
                        newEnd = Util.MinDate(newEnd, convSeg.NextSegment.SegmentStartTime);
                    }
                }
                convSeg.SegmentStartTime = Util.MinDate(newStart.Value, convSeg.SegmentStartTime);
                convSeg.SegmentEndTime = Util.MaxDate(newEnd.Value, convSeg.SegmentEndTime);
                
                session.StartTime = Util.MinDate(session.StartTime, convSeg.SegmentStartTime);
                session.EndTime = Util.MaxDate(session.EndTime, convSeg.SegmentEndTime);
            }

            return convSeg;
        }

        public static Segment GetSegment(Session session, UtcDateTime startTime)
        {
            // First segment holding the time, both ends inclusive; null when none does.
            return session.Segments.Find(s => s.SegmentStartTime <= startTime && s.SegmentEndTime >= startTime);
        }
        
        public static int GetSegmentIndex(Session session, UtcDateTime startTime)
        {
            // The first segment ending strictly after the time; when there is none, the last
            // index, which is -1 for an empty list.
            var index = session.Segments.FindIndex(s => s.SegmentEndTime > startTime);
    
            // Return the found index, or the last segment's index if none found
            if (index >= 0)
            {
                return index;
            }
            else
            {
                // No segment found after the specified time, return the last segment's index
                return session.Segments.Count - 1;
            }
        }
        
        /// <summary>
        /// Null, not zero, when no segment has a listed type. Math.Round rounds halves to even
        /// here, so a 2.5 second total gives 2 and 3.5 gives 4.
        /// </summary>
        public static double? GetSegmentDuration(Session session, params SegmentType[] validTypes)
        {
            double? duration = null;

            //For each block of time, add it to the total duration
            foreach (Segment segment in session.Segments.Where(e => validTypes.Contains(e.SegmentType)))
            {
                double segmentDuration = segment.SegmentEndTime.Subtract(segment.SegmentStartTime).TotalSeconds;
                duration = (duration ?? 0) + segmentDuration;
            }
            if (!duration.HasValue)
                return null;

            //For Statistical Extraction reporting, we need the total session time to not have decimal places.
            return Math.Round(duration.Value);
        }
        
        public static bool IsHandleSegment(SegmentType segmentType)
        {
            return segmentType == SegmentType.PrimHandling || segmentType == SegmentType.SecHandling || segmentType == SegmentType.Work;
        }

        /// <summary>
        /// Seven types count as group participants; any other, including the user and trunk types,
        /// gives false.
        /// </summary>
        public static bool IsGroupParticipant(ParticipantType participantType)
        {
            return participantType == ParticipantType.PostAgent || participantType == ParticipantType.Queue ||
                   participantType == ParticipantType.Ring || participantType == ParticipantType.Voicemail
                   || participantType == ParticipantType.Workflow || participantType == ParticipantType.Supervisor 
                   || participantType == ParticipantType.LineGroup;
        }

        public static bool IsTrunkParticipant(ParticipantType participantType)
        {
            return participantType == ParticipantType.ExternalCall || participantType == ParticipantType.SIPCall || 
                   participantType == ParticipantType.DDI || participantType == ParticipantType.DDIAlias;
        }

        public static bool IsUserParticipant(ParticipantType participantType)
        {
            return participantType == ParticipantType.User || participantType == ParticipantType.MonitoringUser;
        }

        /// <summary>
        /// Takes the DID configuration in force at the session's start whose DestinationNumber
        /// equals the session's DNIS and returns its Number; with no match the DNIS itself is
        /// returned.
        /// </summary>
        public static string GetSessionDID(Session session, IConfigProvider configProvider)
        {
            DIDConfig did = configProvider.GetConfigObjectsAtTime<DIDConfig>(session.StartTime).Find(d => d.DestinationNumber == session.DNIS);
            if (did == null)
            {
                return session.DNIS;
            }
            return did.Number;
        }
    }
}
