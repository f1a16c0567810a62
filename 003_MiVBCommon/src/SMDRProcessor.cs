/*
 * Turns the SMDR call-detail records for one call into participants, sessions and segments on a
 * shared Call object. ProcessSMDREvents orders the events and feeds each one to ProcessSMDREvent,
 * carrying the external-party id from event to event by reference. ProcessSMDREvent decides which
 * segments an event yields, then hands each party to ProcessParticipant directly or through
 * ProcessPath, ProcessSkillGroup or ProcessGroup. ProcessParticipant is where participants,
 * sessions and segments are created or merged. Because sessions are reused and widened, the order
 * in which events and parties are processed affects the result.
 */
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using AgentPluginCommon;
using AgentPluginCommon.Utilities;

namespace MiVBCommon
{
    /// <summary>
    /// Stateless helpers. All state lives in the Call passed in and in the external-party id
    /// threaded through ProcessSMDREvent.
    /// </summary>
    public static class SMDRProcessor
    {
        #region SMDREvent Processing

        /// <summary>
        /// Events are sorted by start time, then by the alphabet index of their call sequence
        /// identifier, so two records starting in the same second keep their sequence order. The
        /// sort works on a copy, so the caller's list is left as it was. The external-party id
        /// starts as null, which lets the first external party seen in any event claim it for the
        /// whole call.
        /// </summary>
        public static void ProcessSMDREvents(IConfigProvider config, Call call, List<SMDREvent> smdrEvents)
        {
            var sortedEvents = FixBadData(smdrEvents).OrderBy(e => e.StartDateTimeUTC).ThenBy(e => MiVBUtil.GetIndexInAlphabet(e.CallSequenceIdentifier));

            var curExtParticipantId = default(string);

            // The sorted query is materialized once before the loop, so the sort is not run again
            // while the Call is being changed.
            var events = sortedEvents.ToList();

            foreach (var smdrEvent in events)
            {
                ProcessSMDREvent(config, call, smdrEvent, ref curExtParticipantId);
            }
        }

        /// <summary>
        /// Works out one event's ring, talk and end times and which segment kinds it produces. It
        /// then places each party the helper returns by its role. curExtParticipantId is read and
        /// may be set here, which is why calls across events must share the same variable.
        /// </summary>
        public static void ProcessSMDREvent(IConfigProvider config, Call call, SMDREvent smdrEvent, ref string curExtParticipantId)
        {
            #region Extract Event Metadata

            // With TimeToAnswer null, only a ring segment is made. With 0, only a talk segment is
            // made (answered at once, nothing to ring). With a positive value such as 5, both are
            // made, split at the talk start.
            var createRingSegment = smdrEvent.TimeToAnswer == null || smdrEvent.TimeToAnswer > 0;

            var createTalkSegment = smdrEvent.TimeToAnswer != null;

            var transferType = MiVBUtil.GetTransferType(smdrEvent.Transfer);

            var eventRingStart = SMDRCallHelper.GetSMDREventStart(smdrEvent);

            var eventTalkStart = SMDRCallHelper.GetSMDREventTalkStart(smdrEvent);

            var eventEnd = SMDRCallHelper.GetSMDREventEnd(smdrEvent);

            #endregion

            #region Process Participants

            foreach (var tup in SMDRCallHelper.GetParticipants(config, smdrEvent))
            {
                var participantInfo = tup.Item1;
                var partyType = tup.Item2;

                // Whether the call is internal depends only on the completion status. It decides
                // which side of a supervised transfer gets the Transferred end reason below.
                var isInternal = SMDRCallHelper.IsInternalSMDR(smdrEvent.CallCompletionStatus);

                switch (partyType)
                {
                    case PartyType.External:

                        // the first external party identifier should be stored as the id of the customer (since all calls can have only one)
                        if (curExtParticipantId == null || curExtParticipantId == participantInfo.Id)
                        {
                            curExtParticipantId = participantInfo.Id;

                            if (createRingSegment)
                            {
                                ProcessParticipant(call, smdrEvent, eventRingStart, eventTalkStart, participantInfo,
                                    SegmentType.Ringing, Direction.Outbound, closeLastSession: false);
                            }

                            if (createTalkSegment)
                            {
                                ProcessParticipant(call, smdrEvent, eventTalkStart, eventEnd, participantInfo,
                                    SegmentType.Talk, Direction.Outbound, closeLastSession: false);
                            }
                        }
                        break;

                    case PartyType.Calling:

                        // A caller on a CO trunk is treated as outbound. Every other caller is
                        // inbound.
                        var callerDirection = participantInfo.Type == ParticipantType.TrunkCO
                            ? Direction.Outbound
                            : Direction.Inbound;

                        if (createRingSegment)
                        {
                            // This overload closes the last session by default, unlike the
                            // external case above.
                            ProcessParticipant(call, smdrEvent, eventRingStart, eventTalkStart,
                                participantInfo, SegmentType.Ringing, callerDirection);
                        }

                        if (createTalkSegment)
                        {
                            ProcessParticipant(call, smdrEvent, eventTalkStart, eventEnd,
                                participantInfo, SegmentType.Talk, callerDirection, closeLastSession: true,
                                endReason: (isInternal && transferType == TransferType.SupervisedTransfer)
                                           ? SessionEndReason.Transferred
                                           : (SessionEndReason?)null);
                        }
                        break;

                    case PartyType.Called:

                        // This is the mirror of the caller rule: a called CO trunk is inbound, and
                        // any other called party is outbound.
                        var calleeDirection = participantInfo.Type == ParticipantType.TrunkCO
                            ? Direction.Inbound
                            : Direction.Outbound;

                        if (createRingSegment)
                        {
                            ProcessParticipant(call, smdrEvent, eventRingStart, eventTalkStart,
                                participantInfo, SegmentType.Ringing, calleeDirection);
                        }

                        if (createTalkSegment)
                        {
                            ProcessParticipant(call, smdrEvent, eventTalkStart, eventEnd,
                                participantInfo, SegmentType.Talk, calleeDirection, closeLastSession: true, endReason:
                                (transferType == TransferType.UnsupervisedTransfer ||
                                (!isInternal && transferType == TransferType.SupervisedTransfer))
                                                    ? SessionEndReason.Transferred
                                                    : (SessionEndReason?)null);
                        }
                        break;

                    case PartyType.DialedNumber:

                        if (participantInfo.Type == ParticipantType.Path)
                        {
                            // The path id plus a trailing space is searched for in the dialed
                            // digits, and parsing starts from there. If it is not found, null is
                            // passed, so ProcessPath makes only the queued path segment and no
                            // skill-group segments.
                            var pathIdx = smdrEvent.DigitsDialed.IndexOf(participantInfo.Id + " ");

                            var digitsDialed = pathIdx >= 0
                                                    ? MiVBUtil.GetDigitsDialed(smdrEvent.DigitsDialed.Substring(pathIdx))
                                                    : null;

                            ProcessPath(config, call, participantInfo, smdrEvent, digitsDialed,
                                eventRingStart, eventTalkStart);

                            // Platform specific issue:
                            // Participant status (who answered the call) can only be tracked when the assignee is a path.
                            // If the assignee is a ring group, hunt group, or pickup group, then participant status goes back
                            // to whoever triggers the group's execution.
                            // As a work around, we will be assuming the non-path extension is the same in time.
                        }
                        else if (participantInfo.Type == ParticipantType.HuntGroup)
                        {
                            ProcessGroup<HuntGroupConfig>(config, call, smdrEvent, participantInfo.Id, ParticipantType.HuntGroup, eventRingStart, eventTalkStart);
                        }
                        else if (participantInfo.Type == ParticipantType.RingGroup)
                        {
                            ProcessGroup<RingGroupConfig>(config, call, smdrEvent, participantInfo.Id, ParticipantType.RingGroup, eventRingStart, eventTalkStart);
                        }
                        else if (participantInfo.Type == ParticipantType.PickupGroup)
                        {
                            ProcessGroup<PickupGroupConfig>(config, call, smdrEvent, participantInfo.Id, ParticipantType.PickupGroup, eventRingStart, eventTalkStart);
                        }
                        break;

                    case PartyType.Third:
                        // Platform specific issue:
                        // Was unable to find a way of retrieving information about 3rd party identification.
                        // Interflows will reference an SU as a 'Third'.

                        // Platform specific issue:
                        // Interflows are not tracked under Participant Status. 
                        // If a call is interflowed to a different system, that system will be considered
                        // unavailable.

                        // non-agent interflow
                        if (transferType == TransferType.Interflow)
                        {
                            ProcessParticipant(call, smdrEvent, eventTalkStart, eventEnd, participantInfo, SegmentType.Ringing,
                                Direction.Inbound, closeLastSession: true, endReason: SessionEndReason.NoAnswer);
                        }
                        else if (transferType == TransferType.Requeue)
                        {
                            ProcessParticipant(call, smdrEvent, eventRingStart, eventTalkStart, participantInfo, SegmentType.Ringing,
                                Direction.Inbound, closeLastSession: true, endReason: SessionEndReason.Declined);
                        }
                        break;

                    case PartyType.DNIS:
                        // For DNIS, a path only gets a queued segment. Unlike the dialed-number
                        // case, no skill-group breakdown happens here. Groups are handled the same
                        // way as for a dialed number.
                        if (participantInfo.Type == ParticipantType.Path)
                        {
                            ProcessParticipant(call, smdrEvent, eventRingStart, eventTalkStart, participantInfo,
                                 SegmentType.Queued, Direction.Inbound);
                        }
                        else if (participantInfo.Type == ParticipantType.HuntGroup)
                        {
                            ProcessGroup<HuntGroupConfig>(config, call, smdrEvent, participantInfo.Id, ParticipantType.HuntGroup, eventRingStart, eventTalkStart);
                        }
                        else if (participantInfo.Type == ParticipantType.RingGroup)
                        {
                            ProcessGroup<RingGroupConfig>(config, call, smdrEvent, participantInfo.Id, ParticipantType.RingGroup, eventRingStart, eventTalkStart);
                        }
                        else if (participantInfo.Type == ParticipantType.PickupGroup)
                        {
                            ProcessGroup<PickupGroupConfig>(config, call, smdrEvent, participantInfo.Id, ParticipantType.PickupGroup, eventRingStart, eventTalkStart);
                        }
                        break;
                }
            }

            #endregion
        }

        /// <summary>
        /// Creates the queued segment for a path, then one ringing segment for each skill group
        /// listed in the space-separated dialed digits. Tokens from index 1 onward are skill-group
        /// ids, and they map in turn to the path's primary timer and its first, second and third
        /// overflow timers. It returns the segments it produced, and the list can be empty.
        /// </summary>
        public static List<Segment> ProcessPath(IConfigProvider config, Call call, IParticipant participant, SMDREvent smdrEvent, string digitsDialed,
                                                                                    UtcDateTime startTime, UtcDateTime endTime)
        {
            var segments = new List<Segment>();

            var participantSegment = ProcessParticipant(call, smdrEvent, startTime, endTime, participant, SegmentType.Queued, Direction.Inbound);

            if (participantSegment != null)
            {
                segments.Add(participantSegment);
            }

            // The configuration is looked up as of the event start, so later config changes do not
            // move the overflow timers. If nothing is found, null timers are passed and no
            // overflow clamp is applied.
            var pathConfig = config.GetConfigObjectAtTime<PathConfig>(participant.Id, smdrEvent.StartDateTimeUTC);

            if (!string.IsNullOrEmpty(digitsDialed))
            {
                var splitDD = digitsDialed.Split(' ');

                // A single token names no skill group, so only the path segment is kept.
                if (splitDD.Length > 1)
                {
                    var pathAnswered = false;
                    var answeredSkillGroupId = default(string);

                    // The path counts as answered unless the call interflowed or the path session
                    // already ended as Abandoned or Unavailable. In that case the last token is
                    // taken as the answering skill group.
                    if (MiVBUtil.GetTransferType(smdrEvent.Transfer) != TransferType.Interflow
                        && (participantSegment == null || participantSegment.Session.EndReason != SessionEndReason.Abandoned)
                        && (participantSegment == null || participantSegment.Session.EndReason != SessionEndReason.Unavailable))
                    {
                        pathAnswered = true;
                        answeredSkillGroupId = splitDD.Last(); // the skill group that answered
                    }

                    if (pathAnswered && participantSegment != null)
                    {
                        participantSegment.Session.EndReason = SessionEndReason.Answered;
                    }

                    // first skill group
                    segments.Add(ProcessSkillGroup(config, call, smdrEvent, splitDD[1], answeredSkillGroupId, startTime, endTime, pathConfig?.PrimaryOverflowTimer));

                    // When the path was answered, the last token is only used for matching and
                    // does not take a slot of its own, so every threshold is one higher. For
                    // example, with tokens [P, 101, 102, 101] answered: index 2 is used (4 > 3),
                    // index 3 is not (4 > 4 is false), and 101 is marked Answered. The same tokens
                    // without an answer would use indexes 1 to 3.
                    if (splitDD.Length > (pathAnswered ? 3 : 2))
                    {
                        segments.Add(ProcessSkillGroup(config, call, smdrEvent, splitDD[2], answeredSkillGroupId, startTime, endTime, pathConfig?.Overflow1OverflowTimer));
                    }

                    if (splitDD.Length > (pathAnswered ? 4 : 3))
                    {
                        segments.Add(ProcessSkillGroup(config, call, smdrEvent, splitDD[3], answeredSkillGroupId, startTime, endTime, pathConfig?.Overflow2OverflowTimer));
                    }

                    if (splitDD.Length > (pathAnswered ? 5 : 4))
                    {
                        segments.Add(ProcessSkillGroup(config, call, smdrEvent, splitDD[4], answeredSkillGroupId, startTime, endTime, pathConfig?.Overflow3OverflowTimer));
                    }
                }
            }

            // Platform specific issue:
            // There is no way of tracking which skill group answered a call in the SMDR record.

            // Platform specific issue:
            // Overflow behavior is either disabled or set to overflow after arbitrary number of seconds
            //  - If disabled, no chance of calculating if time was spent in an overflow mode
            //  - If overflow mode was engaged, the calculated overflow time may be off

            return segments;
        }

        /// <summary>
        /// Builds the ringing segment for one skill group inside a path, ending it as Answered when
        /// its id matches the answering group. The group's session always closes the previous
        /// running session.
        /// </summary>
        public static Segment ProcessSkillGroup(IConfigProvider config, Call call, SMDREvent smdrEvent,
                                                string skillGroupId, string answeredSkillGroupId,
                                                UtcDateTime startTime, UtcDateTime endTime, long? overflowTime)
        {
            // The id "000" yields no segment at all.
            if (skillGroupId == "000")
            {
                return null;
            }

            var endReason = default(SessionEndReason?);

            if (skillGroupId == answeredSkillGroupId)
            {
                endReason = SessionEndReason.Answered;
            }

            // This uses the event start time as the point of the config lookup, the same as for
            // the path.
            var skillGroup = config.GetConfigObjectAtTime<SkillGroupConfig>(skillGroupId, smdrEvent.StartDateTimeUTC);

            // When the skill group has no configuration, a participant is made from its id and a
            // generated name. The overflow clamp is not applied in that case.
            if (skillGroup == null)
            {
                return ProcessParticipant(call, smdrEvent, startTime, endTime,
                                                SMDRCallHelper.GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, skillGroupId, MiVBUtil.GetParticipantName(ParticipantType.SkillGroup, skillGroupId),
                                                    ParticipantType.SkillGroup),
                                                         SegmentType.Ringing, Direction.Inbound, closeLastSession: true, endReason: endReason);
            }

            // A positive overflow timer cuts the ring period short. For example, a start of
            // 10:00:00, an end of 10:01:30 and a 30-second timer give an end of 10:00:30. A zero
            // or null timer keeps the full period.
            if (overflowTime != null && overflowTime.Value > 0)
            {
                // if overflow timer specified and has a value, end time = starttime + timeout and overflow call
                endTime = Util.MinDate(endTime, startTime.Value.AddSeconds(overflowTime.Value));
            }

            return ProcessParticipant(call, smdrEvent, startTime, endTime, skillGroup,
                                        SegmentType.Ringing, Direction.Inbound, closeLastSession: true, endReason: endReason);
        }

        /// <summary>
        /// Records a hunt, ring or pickup group as an inbound ringing participant over the given
        /// period. The configured group object is used when it exists at the event start, and
        /// otherwise a participant is built from the id and a generated name.
        /// </summary>
        public static Segment ProcessGroup<TGroup>(IConfigProvider config, Call call, SMDREvent smdrEvent,
                                                   string groupId, ParticipantType groupType, UtcDateTime startTime,
                                                   UtcDateTime endTime) where TGroup : IConfigDataObject<TGroup>, IParticipant, new()
        {
            var segment = default(Segment);

            var groupConfig = config.GetConfigObjectAtTime<TGroup>(groupId, smdrEvent.StartDateTimeUTC);

            if (groupConfig == null)
            {
                segment = ProcessParticipant(call, smdrEvent, startTime, endTime,
                                                SMDRCallHelper.GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, groupId, MiVBUtil.GetParticipantName(groupType, groupId), groupType),
                                                            SegmentType.Ringing, Direction.Inbound);
            }
            else
            {
                segment = ProcessParticipant(call, smdrEvent, startTime, endTime, groupConfig,
                                                        SegmentType.Ringing, Direction.Inbound);
            }

            // A group session that did not end as Abandoned or Unavailable is treated as Answered,
            // since the record cannot show which member took the call. If the participant was
            // skipped, no segment is returned and nothing is changed.
            if (segment != null
                && segment.Session.EndReason != SessionEndReason.Abandoned
                && segment.Session.EndReason != SessionEndReason.Unavailable)
            {
                segment.Session.EndReason = SessionEndReason.Answered;
            }

            // Platform specific issue:
            // There is no immediate way of tracking group participation in SMDR records. This issue is mitigated
            // by the fact that there should only be one call per participant per time slot on any platform.
            // Otherwise, it would not be possible to track which group participant answered a group call.
            // But if the assumption changes, then the following issue will arise:
            // 1) talk session for a group participant will be lost
            // 2) ring session for a group participant may be altered, even to the point of being lost completely

            return segment;
        }

        /// <summary>
        /// Returns a new list holding the same event objects in the same order. The events
        /// themselves are not altered, and a later sort does not touch the caller's list.
        /// </summary>
        public static List<SMDREvent> FixBadData(List<SMDREvent> events)
        {
            var fixedEvents = new List<SMDREvent>();

            fixedEvents.AddRange(events);

            return fixedEvents;
        }

        #region Private

        /// <summary>
        /// This shorthand closes the previous session and leaves the end reason to be computed.
        /// </summary>
        public static Segment ProcessParticipant(Call call, SMDREvent smdrEvent,
                                                 UtcDateTime startTime, UtcDateTime endTime,
                                                 IParticipant participantInfo,
                                                 SegmentType segType, Direction direction)
        {
            return ProcessParticipant(call, smdrEvent, startTime, endTime, participantInfo, segType, direction, true);
        }

        /// <summary>
        /// This shorthand leaves the end reason to be computed from the event.
        /// </summary>
        public static Segment ProcessParticipant(Call call, SMDREvent smdrEvent,
                                                 UtcDateTime startTime, UtcDateTime endTime,
                                                 IParticipant participantInfo,
                                                 SegmentType segType, Direction direction, bool closeLastSession)
        {
            return ProcessParticipant(call, smdrEvent, startTime, endTime, participantInfo, segType, direction, closeLastSession, null);
        }

        /// <summary>
        /// Creates or reuses the participant and then finds a session matching the period and
        /// direction. Only when none exists is a new session created and added, and the previous
        /// session is updated according to closeLastSession. It returns the merged segment, or null
        /// when the participant is missing or is a type that is skipped.
        /// </summary>
        public static Segment ProcessParticipant(Call call, SMDREvent smdrEvent,
                                                 UtcDateTime startTime, UtcDateTime endTime,
                                                 IParticipant participantInfo,
                                                 SegmentType segType, Direction direction,
                                                 bool closeLastSession, SessionEndReason? endReason)
        {
            // create participant
            var participant = CallHelper.CreateOrUpdateParticipant(call, participantInfo);

            if (participant != null && ShouldProcessEvent(participant.Type))
            {
                var session = CallHelper.GetSession(participant, startTime, endTime, direction);

                if (session == null)
                {
                    // create session
                    session = SMDRCallHelper.CreateCallSession(participant, smdrEvent, startTime, endTime, direction);

                    // add session to participant
                    participant.Sessions.Add(session);

                    // update previously running sessions
                    SMDRCallHelper.UpdateLastSession(call, session, smdrEvent, direction, closeLastSession);
                }

                // update session
                SMDRCallHelper.UpdateSession(session, smdrEvent, direction);

                // A reused session is only ever widened: its start takes the earlier of the two
                // times and its end the later. Repeated events therefore never shrink a session.
                session.StartTime = Util.MinDate(session.StartTime, startTime.Value);
                session.EndTime = Util.MaxDate(session.EndTime, endTime.Value);
                // An explicit end reason always wins. Otherwise it is derived from the event,
                // participant type, segment type and direction, with the session's current reason
                // passed in as a fallback.
                session.EndReason = endReason ?? SMDRCallHelper.GetSessionEndReason(smdrEvent, participant.Type, segType, direction, session.EndReason);

                // create session segment
                return ProcessSegment(session, MiVBUtil.GetIndexInAlphabet(smdrEvent.CallSequenceIdentifier), startTime, endTime, segType);
            }

            return null;
        }

        /// <summary>
        /// Builds a candidate segment whose id is the call sequence letter's alphabet index. It
        /// then lets CallHelper merge it into the session's existing segments or add it.
        /// </summary>
        public static Segment ProcessSegment(Session session, int segId, UtcDateTime startTime,
                                             UtcDateTime endTime, SegmentType segType)
        {
            var segment = CallHelper.CreateCallSegment(segId, startTime, endTime, segType);

            return CallHelper.CreateOrUpdateSegment(session, startTime, endTime, segType, segment);
        }

        /// <summary>
        /// IP trunks are the only participant type left out of the breakdown. CO trunks and
        /// external parties are still processed.
        /// </summary>
        public static bool ShouldProcessEvent(ParticipantType participantType)
        {
            // Platform specific issue:
            // The high-level rule is to track participants. But trunks and external lines should be avoided when breaking down time.

            switch (participantType)
            {
                case ParticipantType.IPTrunk:
                    return false;
            }

            return true;
        }

        #endregion

        #endregion
    }
}
