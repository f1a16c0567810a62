using AgentPluginCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.DataObjects;
using MiVBCommon.DataObjects.MiTAI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiVBCommon
{
    internal static class MiTaiProcessor
    {
        public static void ProcessCallEvent(IConfigProvider config, Call call, CallEvent callEvent)
        {
            // Each participant is paired with its device; the device can be null, which is why it
            // is read with ?.
            var participants = MiTaiCallHelper.GetAllParticipants(config, callEvent.MonitoredDevice, callEvent);
            var processedIds = new HashSet<string>();
            string digitsDialed = null;
            string callerId = null;
            // The call stays Internal unless at least one participant is External; once it becomes
            // External it never goes back.
            CallType callType = CallType.Internal;
            // Process the event for all participants in the event
            foreach (var (participantInfo, device) in participants)
            {
                if (participantInfo.Type == ParticipantType.External)
                    callType = CallType.External;

                // Look for the digits dialed
                if (string.IsNullOrEmpty(digitsDialed))
                    if (!string.IsNullOrEmpty(device?.DialedDigits))
                        digitsDialed = device.DialedDigits;

                // Look for the caller ID
                if (string.IsNullOrEmpty(callerId))
                    if (callType == CallType.External)
                        // External caller ID is the first external participant
                        callerId = participantInfo.Id;
                    else if (MiTaiCallHelper.GetDirection(device) == Direction.Outbound
                         && !CallHelper.IsTrunkParticipant(participantInfo.Type))
                        // Internal caller ID is the extension
                        callerId = participantInfo.Id;

                // Process the participant
                if (ProcessParticipant(call, callEvent, participantInfo, device))
                    processedIds.Add(participantInfo.Id);
            }
            /* Updating sessions in other segments
            // This call event did not reference any of the participants in these sessions
            // they are either held, bridged, or ringing participants at the time triggering this step
            // Held: Changes segment type to SegmentType.Hold
            // Bridged: takes no action - there is no segment for "bridged"
            // Ringing: By segment process - updates end date (may extend previous segment)
            // Normal: Still normal, but might have determined caller
            // Provides session-level update
            */
            UpdateSessions(call, callEvent, digitsDialed, callerId, callType, processedIds);
        }

        public static bool ProcessParticipant(Call call, CallEvent callEvent, ParticipantInfo participantInfo, Device device)
        {
            // First prepare the tracked objects
            var participant = CallHelper.CreateOrUpdateParticipant(call, participantInfo);

            if (MiTaiCallHelper.ShouldProcessEvent(participant, callEvent))
            {
                var sessionDirection = GetSessionDirection(participant, device);
                // Find the session or create it
                var session = MiTaiCallHelper.GetSession(participant, callEvent, sessionDirection, true);
                if (session == null)
                {
                    // Create a call session
                    session = MiTaiCallHelper.CreateCallSession(participant, callEvent, callEvent.TimeUTC, device);
                    participant.Sessions.Add(session);
                }

                // Let us store this information!
                ProcessSession(call, callEvent, session, device, true);
                return true;
            }

            return false;
        }

        public static void UpdateSessions(Call call, CallEvent callEvent, string digitsDialed, string callerId, CallType callType, HashSet<string> processedIds)
        {
            foreach (var session in call.Participants.SelectMany(p => p.Sessions))
            {
                // Sessions already processed for this event pick up the call-level details
                if (processedIds.Contains(session.Participant.Id))
                    MiTaiCallHelper.UpdateSession(session, digitsDialed, callerId, callType);

                // The other call participant sessions need update based on the event
                if (!session.Closed && MiTaiCallHelper.ShouldProcessOpenSession(session, callEvent, processedIds))
                {
                    // An open, unprocessed session can also match the processed-id check above, in
                    // which case it receives the call-level details twice.
                    MiTaiCallHelper.UpdateSession(session, digitsDialed, callerId, callType);
                    ProcessSession(call, callEvent, session, null, false);
                }
            }
        }

        public static void ProcessSession(Call call, CallEvent callEvent, Session session, Device device, bool isEventParticipant)
        {
            // First prepare the tracked objects
            MiTaiCallHelper.UpdateSessionDirection(session, device);
            session.EndReason = MiTaiCallHelper.GetSessionEndReason(session.Participant.Type, callEvent.Cause, session.EndReason);

            // Find the last segment
            var segment = session.Segments.LastOrDefault();

            // Determining the segment type can increment the end time
            var segmentType = MiTaiCallHelper.GetSegmentType(session, callEvent, segment?.SegmentType);
            // This steps checks to make sure that the segment type is correct for the channel.
            // It modifies segmentType to get corrected, but we don't want to keep that change
            if (!MiTaiCallHelper.ShouldProcessSegment(session.Participant.Type, segmentType))
                segmentType = segment?.SegmentType ?? segmentType;

            // The same universal time is used as both the start and the end, so the segment is a
            // single point that CreateOrUpdateSegment may merge into the previous one.
            var now = MiVBUtil.Universalize(callEvent, e => e.Time);
            ProcessSegment(session, (int)callEvent.EventId, now, now, segmentType);

            MiTaiCallHelper.ConnectSessions(call, session, segmentType);

            // Check to see if the call should be considered closed
            if (MiTaiCallHelper.IsSessionEndCause(session, callEvent, isEventParticipant))
                session.Closed = true;
        }

        public static Segment ProcessSegment(Session session, int segId, UtcDateTime startTime, UtcDateTime endTime, SegmentType segType)
        {
            var segment = CallHelper.CreateCallSegment(segId, startTime, endTime, segType);
            // Check to see if we should update an existing one or just take this one
            return CallHelper.CreateOrUpdateSegment(session, startTime, endTime, segType, segment);
        }

        public static Direction? GetSessionDirection(Participant participant, Device device)
        {
            // External participants get a null direction so that GetSession matches them
            // regardless of direction.
            var dir = (Direction?)MiTaiCallHelper.GetDirection(device);
            if (participant.Type == ParticipantType.External)
                dir = null;
            return dir;
        }
    }
}
