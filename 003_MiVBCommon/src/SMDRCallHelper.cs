/*
 * Groups SMDR call-record events into calls, turns each call's events into sessions and segments,
 * and then refines those sessions with ACD agent events. BuildCallsList hands every event that has
 * a CallIdentifier to UpdateOrCreateCall. Events with no identifier are then attached to an
 * overlapping call that shares a non-group, non-path participant, or they become a call keyed by
 * their own Id. ProcessSMDRCall registers each processed call and fills a participant-to-call-id
 * index that the caller owns. The ACD overloads read that index, so every call must pass through
 * ProcessSMDRCall before its ACD events are applied. Participants are resolved through the config
 * provider as it stood at each event's start time.
 */
using AgentPluginCommon;
using AgentPluginCommon.Utilities;
using AgentCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace MiVBCommon
{
  public class SMDRCallHelper : CallHelper
  {
    #region Fields

    /// <summary>
    /// Matches a digit run bounded by word boundaries that is exactly 7 digits, exactly 10 digits,
    /// or 11 to 20 digits. For example, "5551234" matches, but "12345678" (8 digits) and
    /// "123456789" (9 digits) do not.
    /// </summary>
    private static readonly Regex ExternalNumber = new Regex(@"\b([0-9]{7})\b|\b([0-9]{10})\b|\b([0-9]{11,20})\b");
    /// <summary>
    /// These event types close an open work timer. HandleWorkTimerEvent checks against them both in
    /// memory and inside its database query.
    /// </summary>
    public static readonly ACDEventType[] WorkTimerEndEvents = new[]
    {
      ACDEventType.Logout,
      ACDEventType.Idle,
      ACDEventType.MadeBusy,
      ACDEventType.EnabledDND,
      ACDEventType.WorkTimerEnded
    };

    #endregion

    #region Calls

    /// <summary>
    /// Same as the three-argument overload, but nothing is logged.
    /// </summary>
    public static CallAssociation<SMDRCall> BuildCallsList(IEnumerable<SMDREvent> smdrEvents, IConfigProvider configProvider)
    {
      return BuildCallsList(smdrEvents, configProvider, null);
    }

    public static CallAssociation<SMDRCall> BuildCallsList(IEnumerable<SMDREvent> smdrEvents, IConfigProvider configProvider, ILog logger)
    {
      var smdrCalls = new CallAssociation<SMDRCall>();
      var smdrEventsWithoutIdentifier = new List<SMDREvent>();
      int numCalls = 0;
      foreach (SMDREvent smdrEvent in smdrEvents)
      {
        // The start is moved back by TimeToAnswer, so the call's span begins at ringing rather
        // than at answer.
        UtcDateTime start = GetSMDREventStart(smdrEvent);
        UtcDateTime end = GetSMDREventEnd(smdrEvent);
        // Identifier-less events are held back until every identified call exists, because they
        // can only be matched against those calls.
        if (String.IsNullOrEmpty(smdrEvent.CallIdentifier))
        {
          smdrEventsWithoutIdentifier.Add(smdrEvent);
          continue;
        }
        // numCalls counts identified events, not calls. The log line compares it with the number
        // of distinct calls built from them.
        numCalls += 1;
        UpdateOrCreateCall(configProvider, smdrCalls, smdrEvent, start.Value, end.Value, smdrEvent.CallIdentifier, null, smdrEvent.AssociatedCallIdentifier);
      }
      if (logger != null)
      {
        logger.Debug(String.Format("Grouped {0} SMDR events in to {1} calls, with {2} unattached events", numCalls, smdrCalls.Calls.Count, smdrEventsWithoutIdentifier.Count));
      }
      // This runs after the log line, so the logged call count leaves out calls created here for
      // events that matched nothing.
      AssociateUnidentifiedSmdrEvents(smdrEventsWithoutIdentifier, smdrCalls, configProvider);
      return smdrCalls;
    }

    /// <summary>
    /// Moves a query start earlier so that a call already in progress at start is fully covered. It
    /// looks back at most 7 days for the earliest event that began within [start-7d, start] and
    /// whose StartDateTimeUTC plus Duration reaches start. It returns that event's start floored to
    /// the hour when this is earlier than start. Example: start 10:15, event started 10:05 lasting
    /// 900 s ends 10:20, so the result is 10:00.
    /// </summary>
    public static UtcDateTime GetEarliestCallDate(SMDRDbContext context, UtcDateTime start)
    {
      UtcDateTime callEarliestStart = start;
      var callOverlappingStartDate = start.Value.AddDays(-7);
      // Ascending order plus FirstOrDefault picks the earliest qualifying event.
      // DbFunctions.AddSeconds lets the duration check run inside the database query.
      var lastSmdr = context.SMDREvents
        .OrderBy(e => e.StartDateTimeUTC)
        .FirstOrDefault(e =>
          e.StartDateTimeUTC >= callOverlappingStartDate
          && e.StartDateTimeUTC <= start.Value
          && DbFunctions.AddSeconds(e.StartDateTimeUTC, (int)e.Duration) >= start.Value
          );

      if (lastSmdr != null)
      {
        callEarliestStart = lastSmdr.StartDateTimeUTC.RoundToHourFloor().AsUtcKind();
      }
      // The result is only ever moved earlier, never later than the start passed in.
      if (callEarliestStart < start)
      {
        start = callEarliestStart;
      }
      return start;
    }

    /// <summary>
    /// Order matters here. The events are processed first so that Participants is populated before
    /// the index is built, and relations are updated last. The HashSet keeps a call id from being
    /// listed twice for the same participant.
    /// </summary>
    public static void ProcessSMDRCall(IConfigProvider configProvider, SMDRCall smdrCall, CallAssociation<SMDRCall> callAssociation, Dictionary<string, HashSet<string>> callIDsByParticipant)
    {
      // Process each of the updates in a call into Calls/Sessions/Segments
      SMDRProcessor.ProcessSMDREvents(configProvider, smdrCall, smdrCall.SMDREvents);

      callAssociation.AddCall(smdrCall);

      foreach (string participantId in smdrCall.Participants.Select(p => p.Id))
      {
        HashSet<string> callIDs;
        if (!callIDsByParticipant.TryGetValue(participantId, out callIDs))
        {
          callIDs = new HashSet<string>();
          callIDsByParticipant[participantId] = callIDs;
        }
        callIDs.Add(smdrCall.CallIdentifier);
      }

      smdrCall.UpdateEventRelations();
    }

    #endregion Calls

    #region ACD Events

    /// <summary>
    /// Loads events in the inclusive [start, end] window that have an agent id, without change
    /// tracking. Sorting happens before the in-memory GroupBy, which keeps source order, so each
    /// agent's list is in time order. GetACDEventsForSession depends on that order.
    /// </summary>
    public static Dictionary<string, List<ACDEvent>> ProcessACDEvents(SMDRDbContext dbContext, UtcDateTime start, UtcDateTime end)
    {
      // Pull the ACD events and group them by agent id
      return dbContext.ACDEvents.AsNoTracking()
        .Where(e => e.AgentId != null && e.EventTimeUTC >= start.Value && e.EventTimeUTC <= end.Value)
        .OrderBy(e => e.EventTimeUTC)
        .AsEnumerable()
        .GroupBy(e => e.AgentId)
        .ToDictionary(g => g.Key, g => g.ToList());
    }

    /// <summary>
    /// Applies one agent's events to every call the index lists for that participant. A null
    /// participant id or an unindexed one does nothing, and call ids not present in callAssociation
    /// are skipped.
    /// </summary>
    public static void ProcessACDEvents(IEnumerable<ACDEvent> events, string participantId, CallAssociation<SMDRCall> callAssociation, Dictionary<string, HashSet<string>> callIDsByParticipant, Action<Session, ACDEvent> workTimerFn)
    {
      HashSet<string> callIDs;
      if (participantId != null && callIDsByParticipant.TryGetValue(participantId, out callIDs))
      {
        foreach (var callId in callIDs)
        {
          SMDRCall call;
          if (callAssociation.TryGetCall(callId, out call))
          {
            ProcessCallACDEvents(events, call, participantId, workTimerFn);
          }
        }
      }
    }

    /// <summary>
    /// A null participantId applies the events to every participant of the call. Each session gets
    /// only the events that fall inside its own time window.
    /// </summary>
    public static void ProcessCallACDEvents(IEnumerable<ACDEvent> events, Call call, string participantId, Action<Session, ACDEvent> workTimerFn)
    {
      foreach (var participant in call.Participants.Where(part => participantId == null || participantId == part.Id))
      {
        foreach (var session in participant.Sessions)
        {
          var acdEventsForSession = GetACDEventsForSession(events, session);
          foreach (var acdEvent in acdEventsForSession)
          {
            UpdateSessionFromACDEvent(acdEvent, session);
            // The session is updated first, so the callback sees the segment already created for
            // the WorkTimerStarted event.
            if (acdEvent.EventType == ACDEventType.WorkTimerStarted && workTimerFn != null)
            {
              workTimerFn(session, acdEvent);
            }
          }
        }
      }
    }

    /// <summary>
    /// Maps the event type to a segment type. If the event time falls inside an existing segment, a
    /// new segment is split off starting at the event time and running to that segment's end.
    /// Otherwise a zero-length segment is placed at the event time. CreateOrUpdateSegment then
    /// applies the result to the session.
    /// </summary>
    public static void UpdateSessionFromACDEvent(ACDEvent acdEvent, Session session)
    {
      var segmentType = MiVBUtil.ACDEventTypeToSegmentType(acdEvent.EventType);
      Segment segment = null;
      if (session.Segments.Any())
      {
        var currentSegment = GetSegment(session, acdEvent.EventTimeUTC.AsUtcKind());
        if (currentSegment != null)
        {
          segment = CopySegmentFromACD(acdEvent, currentSegment, segmentType);
        }
      }
      if (segment == null)
      {
        // Start and end are the same instant, and the segment index is 0.
        segment = CreateCallSegment(0, acdEvent.EventTimeUTC.AsUtcKind(), acdEvent.EventTimeUTC.AsUtcKind(), segmentType);
      }
      CreateOrUpdateSegment(session, segment.SegmentStartTime, segment.SegmentEndTime, segmentType, segment);
    }

    /// <summary>
    /// The existing segment is only read here. The new segment takes the next index, starts at the
    /// ACD event time, keeps the old end time, and sits between the old segment and its
    /// NextSegment.
    /// </summary>
    public static Segment CopySegmentFromACD(ACDEvent acdEvent, Segment segment, SegmentType segmentType)
    {
      return new Segment(null)
      {
        Session = segment.Session,
        SegmentIndex = segment.SegmentIndex + 1,
        SegmentStartTime = acdEvent.EventTimeUTC.AsUtcKind(),
        SegmentEndTime = segment.SegmentEndTime,
        SegmentType = segmentType,
        NextSegment = segment.NextSegment,
        PreviousSegment = segment
      };
    }

    /// <summary>
    /// Expects events sorted ascending by time. SkipWhile drops events before the session start,
    /// and TakeWhile stops at the first event after the session end, so any out-of-order event
    /// would be lost. Both bounds are inclusive. Only call-related ACD types are kept, and
    /// evaluation is deferred until the result is enumerated.
    /// </summary>
    public static IEnumerable<ACDEvent> GetACDEventsForSession(IEnumerable<ACDEvent> events, Session session)
    {
      if (events != null && session != null)
      {
        return events.SkipWhile(e => e.EventTimeUTC < session.StartTime)
                .TakeWhile(e => e.EventTimeUTC <= session.EndTime)
                .Where(e => e.EventType.IsCallACDEvent());
      }
      else
      {
        return Enumerable.Empty<ACDEvent>();
      }
    }

    #endregion ACD Events

    #region Sessions

    /// <summary>
    /// Every new session starts with EndReason NoAnswer, which later end-reason logic may replace.
    /// CallType comes from the completion status via GetCallType.
    /// </summary>
    public static Session CreateCallSession(CallParticipant participant, SMDREvent smdrEvent, UtcDateTime startTime, UtcDateTime endTime, Direction direction)
    {
      return new Session()
      {
        Participant = participant,
        CallId = smdrEvent.CallIdentifier,
        CallType = GetCallType(smdrEvent),
        EndReason = SessionEndReason.NoAnswer,
        SessionId = SqlGuidUtil.NewSequentialId(),
        StartTime = startTime.Value,
        EndTime = endTime.Value,
        Direction = direction,
        CallerId = smdrEvent.ANI,
        DNIS = smdrEvent.DNIS,
        DigitsDialed = smdrEvent.DigitsDialed
      };
    }

    public static void UpdateSession(Session session, SMDREvent smdrEvent, Direction? direction)
    {
      UpdateSession(session, smdrEvent, direction, false);
    }

    /// <summary>
    /// A null session is ignored. CallerId, DigitsDialed and DNIS are filled only while empty, so
    /// the first non-empty value wins. Direction can only be promoted to Outbound; Inbound or null
    /// leave it as it is. CallType is recomputed only when overrideType is true.
    /// </summary>
    public static void UpdateSession(Session session, SMDREvent smdrEvent, Direction? direction, bool overrideType)
    {
      if (session != null)
      {
        if (overrideType)
        {
          session.CallType = GetCallType(smdrEvent);
        }
        if (String.IsNullOrEmpty(session.CallerId))
        {
          session.CallerId = smdrEvent.ANI;
        }
        if (String.IsNullOrEmpty(session.DigitsDialed))
        {
          session.DigitsDialed = smdrEvent.DigitsDialed;
        }
        if (String.IsNullOrEmpty(session.DNIS))
        {
          session.DNIS = smdrEvent.DNIS;
        }
        if (direction != null)
        {
          if (direction == Direction.Outbound)
          {
            session.Direction = Direction.Outbound;
          }
        }
      }
    }

    /// <summary>
    /// Finds the last open session other than this one for the given direction and links the two.
    /// PreviousSession is set only if unset, and NextSession only when closeLastSession is true and
    /// it is unset. A ring-group predecessor also has its end reason recomputed as if it were in a
    /// ringing segment.
    /// </summary>
    public static void UpdateLastSession(Call call, Session session, SMDREvent smdrEvent, Direction direction, bool closeLastSession)
    {
      Session lastSession = GetLastOpenSession(call, session.SessionId, direction, null);
      if (lastSession != null)
      {
        if (lastSession.Participant.Type == ParticipantType.RingGroup)
        {
          lastSession.EndReason = GetSessionEndReason(smdrEvent, lastSession.Participant.Type, SegmentType.Ringing, direction, lastSession.EndReason);
        }
        if (session.PreviousSession == null)
        {
          session.PreviousSession = lastSession;
        }
        if (closeLastSession && lastSession.NextSession == null)
        {
          lastSession.NextSession = session;
        }
      }
    }

    #endregion Sessions

    #region Participants

    /// <summary>
    /// Resolves every party of an event along with its role, so the same participant can appear
    /// more than once under different PartyType values. The first entry is the external party. For
    /// internal completion statuses it is the CallingParty. Otherwise it is the ANI, or failing
    /// that the dialed digits, and each must match ExternalNumber and resolve to type External.
    /// </summary>
    public static List<Tuple<ParticipantInfo, PartyType>> GetParticipants(IConfigProvider config, SMDREvent smdrEvent)
    {
      var participants = new List<Tuple<ParticipantInfo, PartyType>>();
      if (IsInternalSMDR(smdrEvent.CallCompletionStatus))
      {
        var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, smdrEvent.CallingParty, smdrEvent.CallingParty, ParticipantType.External);
        if (participant != null) participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.External));
      }
      else
      {
        var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, smdrEvent.ANI, smdrEvent.ANI, ParticipantType.External);
        // Lookups pass useFoundType true, so an ANI that config knows as an extension resolves to
        // a non-External type and is rejected here.
        if (participant != null && ExternalNumber.IsMatch(smdrEvent.ANI) && participant.Type == ParticipantType.External)
        {
          participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.External));
        }
        else
        {
          // When the normalized digits contain spaces, only the last token is kept. For example,
          // "8 5551234" becomes "5551234", and the regex then narrows it to a qualifying digit
          // run.
          var digitsDialed = MiVBUtil.GetDigitsDialed(smdrEvent.DigitsDialed);
          var digits = digitsDialed.Split(' ');
          if (digits.Length > 1)
          {
            digitsDialed = digits[digits.Length - 1];
          }
          var match = ExternalNumber.Match(digitsDialed);
          // When nothing matches, digitsDialed is left as it is and the IsMatch check below fails,
          // so no external party is added.
          if (match.Success)
          {
            digitsDialed = match.Value;
          }
          participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, digitsDialed, digitsDialed, ParticipantType.External);
          if (participant != null && ExternalNumber.IsMatch(digitsDialed) && participant.Type == ParticipantType.External)
          {
            participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.External));
          }
        }
      }

      if (!String.IsNullOrEmpty(smdrEvent.CallingParty))
      {
        var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, new Participant(smdrEvent.CallingParty));
        if (participant != null) participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.Calling));
      }
      if (!String.IsNullOrEmpty(smdrEvent.DigitsDialed))
      {
        // Each space-separated dialed number is resolved separately and gets its own DialedNumber
        // entry.
        var nums = MiVBUtil.GetDigitsDialed(smdrEvent.DigitsDialed).Split(' ');
        foreach (var num in nums)
        {
          var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, new Participant(num));
          if (participant != null) participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.DialedNumber));
        }
      }
      if (!String.IsNullOrEmpty(smdrEvent.CalledParty))
      {
        var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, new Participant(smdrEvent.CalledParty));
        if (participant != null) participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.Called));
      }
      if (!String.IsNullOrEmpty(smdrEvent.ThirdParty))
      {
        var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, new Participant(smdrEvent.ThirdParty));
        if (participant != null) participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.Third));
      }
      if (!String.IsNullOrEmpty(smdrEvent.DNIS))
      {
        var participant = GetParticipantInfo(config, smdrEvent.StartDateTimeUTC, new Participant(smdrEvent.DNIS));
        if (participant != null) participants.Add(new Tuple<ParticipantInfo, PartyType>(participant, PartyType.DNIS));
      }

      return participants;
    }

    public static ParticipantInfo GetParticipantInfo(IConfigProvider config, DateTime currentTime, Participant participant)
    {
      return GetParticipantInfo(config, currentTime, participant.Id, participant.Name, participant.Type);
    }

    public static ParticipantInfo GetParticipantInfo(IConfigProvider config, DateTime currentTime, Participant participant, bool useFoundType)
    {
      return GetParticipantInfo(config, currentTime, participant.Id, participant.Name, participant.Type, useFoundType);
    }

    public static ParticipantInfo GetParticipantInfo(IConfigProvider config, DateTime currentTime, string participantId, string participantName, ParticipantType participantType)
    {
      return GetParticipantInfo(config, currentTime, participantId, participantName, participantType, true);
    }

    /// <summary>
    /// Path types are looked up as PathConfig and trunk types as TrunkConfig, with a fallback to a
    /// general participant lookup, all as of currentTime. When something is found, the id and name
    /// come from config, and the type does too if useFoundType is true or the given type is
    /// Unknown. Example: useFoundType false, given TrunkCO, config says Extension, so the result
    /// stays TrunkCO. When nothing is found, the inputs are returned unchanged.
    /// </summary>
    public static ParticipantInfo GetParticipantInfo(IConfigProvider config, DateTime currentTime, string participantId, string participantName, ParticipantType participantType, bool useFoundType)
    {
      IParticipant participant = null;
      if (participantType == ParticipantType.Path)
      {
        participant = config.GetConfigObjectAtTime<PathConfig>(participantId, currentTime);
      }
      else if (IsTrunkParticipant(participantType))
      {
        participant = config.GetConfigObjectAtTime<TrunkConfig>(participantId, currentTime);
      }
      if (participant == null)
      {
        participant = config.GetParticipantAtTime(participantId, currentTime);
      }
      if (participant != null)
      {
        participantId = participant.Id;
        participantName = participant.Name;
        if (useFoundType || participantType == ParticipantType.Unknown) participantType = participant.Type;
      }
      return new ParticipantInfo(participantId, participantName, participantType);
    }

    #endregion Participants

    #region SMDR Event Helpers

    public static UtcDateTime GetSMDREventStart(SMDREvent smdrEvent)
    {
      // When TimeToAnswer is present, StartDateTimeUTC is treated as the answer time. Example:
      // 10:00:30 with TimeToAnswer 30 gives a start of 10:00:00.
      return smdrEvent.TimeToAnswer == null ? smdrEvent.StartDateTimeUTC.Universalize() : smdrEvent.StartDateTimeUTC.AddSeconds(-1 * (Int64)smdrEvent.TimeToAnswer).Universalize();
    }

    public static UtcDateTime GetSMDREventTalkStart(SMDREvent smdrEvent)
    {
      // Without TimeToAnswer, talk start equals the event end, so the event has no talk time.
      return smdrEvent.TimeToAnswer == null ? smdrEvent.StartDateTimeUTC.AddSeconds(smdrEvent.Duration).Universalize() : smdrEvent.StartDateTimeUTC.Universalize();
    }

    public static UtcDateTime GetSMDREventEnd(SMDREvent smdrEvent)
    {
      // End is StartDateTimeUTC plus Duration and ignores TimeToAnswer. Example: 10:00:30 plus 120
      // s gives 10:02:30.
      return smdrEvent.StartDateTimeUTC.AddSeconds(smdrEvent.Duration).Universalize();
    }

    public static CallType GetCallType(SMDREvent smdrEvent)
    {
      return IsInternalSMDR(smdrEvent.CallCompletionStatus) ? CallType.Internal : CallType.External;
    }

    /// <summary>
    /// Only the seven listed codes count as internal. Any other value, including null or empty, is
    /// treated as external.
    /// </summary>
    public static bool IsInternalSMDR(string completionStatus)
    {
      switch (completionStatus)
      {
        case "C":
        case "D":
        case "I":
        case "O":
        case "R":
        case "S":
        case "U":
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns raw ids without a config lookup and covers only the calling, called and third
    /// parties. DNIS and dialed digits are left out, unlike in GetParticipants.
    /// </summary>
    public static List<Participant> GetAllParticipants(SMDREvent smdrEvent)
    {
      var allParticipants = new List<Participant>();
      if (!String.IsNullOrEmpty(smdrEvent.CallingParty))
      {
        allParticipants.Add(new Participant(smdrEvent.CallingParty));
      }
      if (!String.IsNullOrEmpty(smdrEvent.CalledParty))
      {
        allParticipants.Add(new Participant(smdrEvent.CalledParty));
      }
      if (!String.IsNullOrEmpty(smdrEvent.ThirdParty))
      {
        allParticipants.Add(new Participant(smdrEvent.ThirdParty));
      }
      return allParticipants;
    }

    /// <summary>
    /// Precedence runs in this order: transfer type; a defaultReason of Unavailable, which always
    /// carries through; an outbound external toll reversal; the mappings specific to Path and
    /// TrunkCO; then the general mapping. Path and TrunkCO statuses not handled in their own switch
    /// fall through to the general switch. Example: a TrunkCO answered outbound gives Ended, while
    /// the same call inbound gives Answered.
    /// </summary>
    public static SessionEndReason? GetSessionEndReason(SMDREvent smdrEvent, ParticipantType participantType, SegmentType segmentType, Direction direction, SessionEndReason? defaultReason)
    {
      TransferType transferType = smdrEvent.Transfer.GetTransferType();
      if (transferType == TransferType.Interflow)
      {
        return SessionEndReason.Interflowed;
      }
      else if (transferType == TransferType.PathUnavailable)
      {
        return SessionEndReason.Unavailable;
      }
      else if (transferType == TransferType.Requeue)
      {
        return SessionEndReason.Declined;
      }

      if (defaultReason == SessionEndReason.Unavailable) return SessionEndReason.Unavailable;

      var completionStatus = smdrEvent.CallCompletionStatus.GetCallCompletionStatus();
      if (!IsInternalSMDR(smdrEvent.CallCompletionStatus) && direction == Direction.Outbound && completionStatus == CallCompletionStatusType.TollReversal)
      {
        return SessionEndReason.Declined;
      }
      else
      {
        if (participantType == ParticipantType.Path)
        {
          switch (completionStatus)
          {
            case CallCompletionStatusType.Answered:
            case CallCompletionStatusType.TollReversal:
            case CallCompletionStatusType.Completed:
              return SessionEndReason.Answered;
            case CallCompletionStatusType.Busy:
              return SessionEndReason.Declined;
            case CallCompletionStatusType.Incomplete:
              return SessionEndReason.Unavailable;
          }
        }
        else if(participantType == ParticipantType.TrunkCO)
        {
          switch (completionStatus)
          {
            case CallCompletionStatusType.Answered:
            case CallCompletionStatusType.TollReversal:
            case CallCompletionStatusType.Completed:
              if (direction == Direction.Outbound) return SessionEndReason.Ended;
              else return SessionEndReason.Answered;
            case CallCompletionStatusType.Busy:
              return SessionEndReason.Declined;
            case CallCompletionStatusType.Incomplete:
              return SessionEndReason.Unavailable;
          }
        }

        switch (completionStatus)
        {
          case CallCompletionStatusType.Answered:
          case CallCompletionStatusType.TollReversal:
          case CallCompletionStatusType.Completed:
            return SessionEndReason.Ended;
          case CallCompletionStatusType.Busy:
            return SessionEndReason.Declined;
          case CallCompletionStatusType.Incomplete:
            return SessionEndReason.Unavailable;
          // Reached only for statuses no case above handles. The supplied defaultReason, which may
          // be null, is returned only when TimeToAnswer exists, the segment is not a handle
          // segment, and Duration is zero.
          default:
            // No reason found above, check the time to answer, if it exists, there's a good chance it was answered
            if (smdrEvent.TimeToAnswer == null) return SessionEndReason.Abandoned;
            if (IsHandleSegment(segmentType) || smdrEvent.Duration > 0) return SessionEndReason.Answered;
            return defaultReason;
        }
      }
    }

    #endregion SMDR Event Helpers

    /// <summary>
    /// Ends a work timer that acdEvent started by applying the first qualifying end event to the
    /// session, which splits its segment at that time. An end event with the same timestamp as the
    /// start qualifies. The in-memory search takes the first hit in sequence order and does not
    /// filter by agent. If neither memory nor the database holds an end event, the session is left
    /// unchanged.
    /// </summary>
    public static void HandleWorkTimerEvent(SMDRDbContext dbContext, IEnumerable<ACDEvent> events, Session session, ACDEvent acdEvent)
    {
      // Try finding the end in memory first...
      var endEvent = events.FirstOrDefault(e => e.EventTimeUTC >= acdEvent.EventTimeUTC
        && WorkTimerEndEvents.Contains(e.EventType));
      // If we didn't have the end in memory, look for it in the DB
      if (endEvent == null)
      {
        // When several end events qualify, the earliest one ends the work timer.
        endEvent = dbContext.ACDEvents.Where(e => e.EventTimeUTC >= acdEvent.EventTimeUTC && e.AgentId == acdEvent.AgentId && WorkTimerEndEvents.Contains(e.EventType))
          .OrderBy(e => e.EventTimeUTC).FirstOrDefault();
      }
      if (endEvent != null)
      {
        UpdateSessionFromACDEvent(endEvent, session);
      }
    }

    /// <summary>
    /// Try to attach unassociated events to a call by matching up triggering subevents, originating from path(s) and time overlap.
    /// </summary>
    public static void AssociateUnidentifiedSmdrEvents(List<SMDREvent> smdrEventsWithoutIdentifier, CallAssociation<SMDRCall> smdrCalls, IConfigProvider configProvider)
    {
      // The overlap test is inclusive at both ends and uses the answer-adjusted start. Among calls
      // that overlap and share participants, the closest in time wins, and ties keep the one found
      // first.
      foreach (SMDREvent ev in smdrEventsWithoutIdentifier)
      {
        Tuple<SMDRCall, HashSet<ParticipantInfo>> bestMatch = null;
        var smdrStart = GetSMDREventStart(ev);
        var smdrEnd = GetSMDREventEnd(ev);
        foreach (SMDRCall sc in smdrCalls.Calls.Values)
        {
          // Check whether there is any overlap at all between the current call and the event being looked at
          if (sc.StartTime <= smdrEnd && sc.EndTime >= smdrStart)
          {
            HashSet<ParticipantInfo> commonParticipants;
            if (HasCommonParticipants(sc, ev, out commonParticipants, configProvider))
            {
              if (IsBetterMatch(bestMatch, sc, commonParticipants, ev))
              {
                bestMatch = Tuple.Create(sc, commonParticipants);
              }
            }
          }
        }
        if (bestMatch != null)
        {
          // The event joins the matched call but keeps its empty CallIdentifier.
          bestMatch.Item1.AddEvent(ev);
        }
        else
        {
          // An event that matches nothing becomes its own call, keyed by the string form of its
          // Id.
          ev.CallIdentifier = ev.Id.ToString();
          UpdateOrCreateCall(configProvider, smdrCalls, ev, smdrStart.Value, smdrEnd.Value, ev.CallIdentifier, null, ev.AssociatedCallIdentifier);
        }
      }
    }

    /// <summary>
    /// On first use, the union of all the call's resolved participants is cached in
    /// sc.ParticipantInfo, built from the events the call holds at that moment. The cache is saved
    /// as a list before IntersectWith runs, so trimming the working set does not shrink it.
    /// Membership follows ParticipantInfo equality.
    /// </summary>
    private static bool HasCommonParticipants(SMDRCall sc, SMDREvent ev, out HashSet<ParticipantInfo> commonParticipants, IConfigProvider configProvider)
    {
      var participants = GetParticipants(configProvider, ev).Select(p => p.Item1);
      if (sc.ParticipantInfo == null)
      {
        var allParticipants = new HashSet<ParticipantInfo>();
        foreach (SMDREvent smdrEv in sc.SMDREvents)
        {
          allParticipants.UnionWith(GetParticipants(configProvider, smdrEv).Select(p => p.Item1));
        }
        sc.ParticipantInfo = allParticipants.ToList();
        commonParticipants = allParticipants;
      }
      else
      {
        commonParticipants = new HashSet<ParticipantInfo>(sc.ParticipantInfo);
      }
      commonParticipants.IntersectWith(participants);
      return commonParticipants.Any();
    }

    private static bool IsBetterMatch(Tuple<SMDRCall, HashSet<ParticipantInfo>> bestMatch, SMDRCall sc, HashSet<ParticipantInfo> commonParticipants, SMDREvent ev)
    {
      // At least one shared participant must be neither a group nor a path. A time comparison only
      // decides between two calls that both pass this test.
      return commonParticipants.Any(cp => !cp.Type.IsGroupParticipant() && !cp.Type.IsPathParticipant()) // If there are participants that weren't assigned to groups (i.e. trunks + extensions only)
        && (bestMatch == null || IsBetterTimeMatch(bestMatch.Item1, sc, ev)); // If no match was found before, or the time overlap is better
    }

    /// <summary>
    /// A call's closeness is the smallest of the four edge gaps across all of its events, and only
    /// a strictly smaller gap replaces the current best. Example: the event starts 10:00:00, the
    /// best call's nearest edge is 10:00:05 (5 s), and the candidate's nearest edge is 09:59:58 (2
    /// s), so the candidate wins.
    /// </summary>
    private static bool IsBetterTimeMatch(SMDRCall call, SMDRCall sc, SMDREvent ev)
    {
      double min = call.SMDREvents.Min(e => GetTimeDifferences(ev, e).Min());
      return sc.SMDREvents.Min(e => GetTimeDifferences(ev, e).Min()) < min;
    }

    /// <summary>
    /// Yields the absolute gaps in seconds for start-start, start-end, end-end and end-start, using
    /// answer-adjusted starts. The values are produced lazily.
    /// </summary>
    private static IEnumerable<double> GetTimeDifferences(SMDREvent ev1, SMDREvent ev2)
    {
      var ev1Start = GetSMDREventStart(ev1);
      var ev2Start = GetSMDREventStart(ev2);
      var ev1End = GetSMDREventEnd(ev1);
      var ev2End = GetSMDREventEnd(ev2);
      yield return Math.Abs(ev1Start.Subtract(ev2Start).TotalSeconds);
      yield return Math.Abs(ev1Start.Subtract(ev2End).TotalSeconds);
      yield return Math.Abs(ev1End.Subtract(ev2End).TotalSeconds);
      yield return Math.Abs(ev1End.Subtract(ev2Start).TotalSeconds);
    }
  }
}
