/*
 * Turns a set of MiTAI call events into call, session and segment records.
 * ProcessMiTaiCallEventsForCall sorts the events by time and then EventId. It feeds each one to a
 * CallIdMapping, closes work timer segments on work-time events, and resolves every other event
 * with a global call id to a call through a caller-supplied function. It then passes that event to
 * MiTaiProcessor.ProcessCallEvent and updates the caller's participant-to-call-id index. The work
 * timer dictionary and the call id mapping exist only for one processing pass, while
 * callIDsByParticipant belongs to the caller and grows across passes. The remaining static methods
 * classify participants, sessions, end reasons, segment types and direction for that processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;

using AgentPluginCommon.Utilities;



using AgentPluginCommon;
using MiVBCommon.DataObjects;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiTaiSdk;
using MiTaiSdk.DataObjects;
using MiVBCommon.DataObjects.MiTAI;
using CallEvent = MiVBCommon.DataObjects.MiTAI.CallEvent;
using Device = MiVBCommon.DataObjects.MiTAI.Device;

namespace MiVBCommon
{
  /// <summary>
  /// Every member is static, so the class keeps no state of its own between calls.
  /// </summary>
  public class MiTaiCallHelper : CallHelper
  {
    /// <summary>
    /// Resolves each event to a call in the given CallAssociation by calling UpdateOrCreateCall.
    /// The event's TimeUTC is passed for both date arguments, along with the current, primary and
    /// secondary global call ids. The getCallFn passed along runs GetPrimaryCallByCallIdAssociation
    /// against whatever CallAssociation it is given.
    /// </summary>
    public static void ProcessMiTaiCallEvents(IConfigProvider configProvider, IEnumerable<CallEvent> callEvents, CallAssociation<MiTaiCall> calls, Dictionary<string, HashSet<string>> callIDsByParticipant)
    {
      ProcessMiTaiCallEventsForCall(configProvider, callEvents, callIDsByParticipant, (ev, getCallFn) => {
        UtcDateTime callDateTime = ev.TimeUTC;
        return UpdateOrCreateCall(configProvider, calls, ev, callDateTime.Value, callDateTime.Value, ev.CurrentGlobalCallId, getCallFn, ev.PrimaryGlobalCallId, ev.SecondaryGlobalCallId);
      });
    }

    /// <summary>
    /// Sends every qualifying event to one already-known call; the call-id lookup function is
    /// handed in but ignored.
    /// </summary>
    public static void ProcessMiTaiCallEvents(IConfigProvider configProvider, IEnumerable<CallEvent> callEvents, Dictionary<string, HashSet<string>> callIDsByParticipant, MiTaiCall call)
    {
      ProcessMiTaiCallEventsForCall(configProvider, callEvents, callIDsByParticipant, (ev, fn) => call);
    }

    /// <summary>
    /// The mapping is updated for every event before any branch, so work-time events and events
    /// without global ids still feed it. An event is dropped when it is not a work-time event and
    /// has none of the three global ids, or when getCall returns null.
    /// </summary>
    public static void ProcessMiTaiCallEventsForCall(IConfigProvider configProvider, IEnumerable<CallEvent> callEvents, Dictionary<string, HashSet<string>> callIDsByParticipant, Func<CallEvent, Func<CallAssociation<MiTaiCall>, MiTaiCall>, MiTaiCall> getCall)
    {
      // Maps a participant id or monitored device to its open work timer segment. The dictionary
      // is created per pass, so a timer still open when the events run out is left untouched.
      var workTimerAssociation = new Dictionary<string, Segment>();
      var callIdMapping = new CallIdMapping();

      // EventId breaks ties, so two events with the same Time are always handled in the same
      // order.
      foreach (var callEvent in callEvents.OrderBy(e => e.Time).ThenBy(e => e.EventId))
      {
        callIdMapping.UpdateCallIdMappings(callEvent);

        if (callEvent.Cause == Cause.CT_WORK_TIME)
        {
          AssociateWorkTimer(callEvent, workTimerAssociation);
        }
        // need CurrentGlobalCallId to get or create the proper call
        else if (!String.IsNullOrEmpty(callEvent.CurrentGlobalCallId) || !String.IsNullOrEmpty(callEvent.PrimaryGlobalCallId) || !String.IsNullOrEmpty(callEvent.SecondaryGlobalCallId))
        {
          var call = getCall(callEvent, calls =>
                   GetPrimaryCallByCallIdAssociation(callEvent, callIdMapping, calls));
          if (call != null)
            ProcessCallEvent(configProvider, call, callEvent, callIDsByParticipant, workTimerAssociation);
        }
      }
    }

    /// <summary>
    /// MiTaiProcessor updates the call first, so the participant loop below sees any participants
    /// and segments that event created. UpdateEventRelations runs last, after the work timer
    /// bookkeeping.
    /// </summary>
    public static void ProcessCallEvent(IConfigProvider configProvider, MiTaiCall call, CallEvent callEvent, IDictionary<string, HashSet<string>> callIDsByParticipant, IDictionary<string, Segment> workTimerAssociation)
    {
      MiTaiProcessor.ProcessCallEvent(configProvider, call, callEvent);
      foreach (var participant in call.Participants)
      {
        // maintain a map of device/participant to the call id
        HashSet<string> callIDs;
        if (!callIDsByParticipant.TryGetValue(participant.Id, out callIDs))
        {
          callIDs = new HashSet<string>();
          callIDsByParticipant[participant.Id] = callIDs;
        }
        // The set ignores repeats, so a participant seen on many events of one call lists that
        // call id once.
        callIDs.Add(call.CallIdentifier);

        // hold off on work timer being closed until we determine if it's a new session or a session still in progress
        if (callEvent.WorkTimerActive == 1)
        {
          // Takes the first open work timer segment, meaning one whose start equals its end,
          // across all of this participant's sessions.
          var workTimerSegment = participant.Sessions.SelectMany(s => s.Segments).FirstOrDefault(FindWorkTimerSegment(callEvent.TimeUTC.Value));
          if (workTimerSegment != null)
          {
            Segment activeWorkTimerSegment;
            if (workTimerAssociation.TryGetValue(participant.Id, out activeWorkTimerSegment))
            {
              // closes existing work timer before creating the new one
              if (activeWorkTimerSegment != null && activeWorkTimerSegment.SegmentId != workTimerSegment.SegmentId)
                MiTaiProcessor.ProcessSegment(activeWorkTimerSegment.Session, 0, activeWorkTimerSegment.SegmentStartTime, callEvent.TimeUTC, SegmentType.WorkTimer);
            }
            workTimerAssociation[participant.Id] = workTimerSegment;
          }
        }
      }

      call.UpdateEventRelations();
    }

    /// <summary>
    /// Matches a work timer segment that started at or before the event and has not been extended.
    /// Example: a start and end of 10:00 with an event at 10:05 matches; a start of 10:10 does not.
    /// </summary>
    static Func<Segment, bool> FindWorkTimerSegment(DateTime eventTime)
    {
      return s => s.SegmentType == SegmentType.WorkTimer && s.SegmentStartTime <= eventTime && s.SegmentStartTime == s.SegmentEndTime;
    }

    /// <summary>
    /// Looks up the tracked segment by MonitoredDevice, the same key space as the participant ids
    /// used in ProcessCallEvent. When no segment is tracked, this method changes nothing.
    /// </summary>
    public static void AssociateWorkTimer(CallEvent callEvent, Dictionary<string, Segment> workTimerAssociation)
    {
      // WORK_TIME stops work timer on the device, closing existing work timer or starting a new one
      Segment activeWorkTimerSegment;
      if (workTimerAssociation.TryGetValue(callEvent.MonitoredDevice, out activeWorkTimerSegment) && activeWorkTimerSegment != null)
      {
        MiTaiProcessor.ProcessSegment(activeWorkTimerSegment.Session, 0, activeWorkTimerSegment.SegmentStartTime, callEvent.TimeUTC, SegmentType.WorkTimer);
        workTimerAssociation.Remove(callEvent.MonitoredDevice); // done processing this work timer
      }
    }

    /// <summary>
    /// Tries the CallId of each device above zero in Devices order and returns the first call
    /// found; only if none matches does it fall back to the event's own CallId. One
    /// processedDevices set is shared by every lookup, so whatever GetFirstMappedCall records in it
    /// carries into later attempts.
    /// </summary>
    public static MiTaiCall GetPrimaryCallByCallIdAssociation(CallEvent ev, CallIdMapping callIdMapping, CallAssociation<MiTaiCall> calls)
    {
      var processedDevices = new HashSet<ushort>();

      foreach (var deviceCallId in ev.Devices.Where(d => d.CallId > 0).Select(d => d.CallId))
      {
        var call = callIdMapping.GetFirstMappedCall(ev, deviceCallId, processedDevices, calls);
        if (call != null)
        {
          return call;
        }
      }

      return callIdMapping.GetFirstMappedCall(ev, ev.CallId, processedDevices, calls);
    }

    /// <summary>
    /// A new session is zero-length, with StartTime equal to EndTime, and is marked NoAnswer until
    /// later events change that. Its call type is computed with no existing type, so it is External
    /// only if the event has a public trunk device.
    /// </summary>
    public static Session CreateCallSession(CallParticipant participant, CallEvent callEvent, UtcDateTime startTime, Device device)
    {
      var session = new Session
      {
        Participant = participant,
        CallId = callEvent.CurrentGlobalCallId,
      };

      session.CallType = GetCallType(callEvent, null);
      session.EndReason = SessionEndReason.NoAnswer;
      session.SessionId = SqlGuidUtil.NewSequentialId();
      session.StartTime = startTime.Value;
      session.EndTime = startTime.Value;
      session.DigitsDialed = device?.DialedDigits;
      UpdateSessionDirection(session, device);
      return session;
    }

    /// <summary>
    /// A null session is ignored. Once CallType is External it stays External, and DNIS is taken
    /// from digitsDialed only while it is empty. Example: an Internal session updated with External
    /// and "1234" becomes External with DNIS "1234", and later updates leave that DNIS alone.
    /// </summary>
    public static void UpdateSession(Session session, string digitsDialed, string callerId, CallType callType)
    {
      if (session != null)
      {
        if (session.CallType != CallType.External)
          session.CallType = callType;

        if (session.CallType == CallType.External && String.IsNullOrEmpty(session.DNIS))
          session.DNIS = digitsDialed;

        // DigitsDialed is overwritten only by an update that carries digits; CallerId is filled
        // while it is still empty.
        if (!String.IsNullOrEmpty(digitsDialed))
          session.DigitsDialed = digitsDialed;

        if (String.IsNullOrEmpty(session.CallerId))
          session.CallerId = callerId;
      }
    }

    /// <summary>
    /// Only ever sets Outbound; an Inbound result leaves the current Direction as it is.
    /// </summary>
    public static void UpdateSessionDirection(Session session, Device device)
    {
      if (device == null)
        return;

      if (GetDirection(device) == Direction.Outbound)
        session.Direction = Direction.Outbound;
    }

    /// <summary>
    /// A lazy iterator that walks devices by DeviceIndex and can yield a trunk entry and a number
    /// entry for each device. PublicTrunk entries whose id lacks the "T" prefix are relabelled
    /// External. The monitored device is appended with a null device only after all devices have
    /// been enumerated and none of them yielded its id.
    /// </summary>
    public static IEnumerable<(ParticipantInfo participantInfo, Device eventDevice)> GetAllParticipants(IConfigProvider config, string monitoredDevice, CallEvent callEvent)
    {
      bool skipAddMonitor = false;
      foreach (var device in callEvent.Devices.OrderBy(d => d.DeviceIndex))
      {
        IEnumerable<ParticipantInfo> participants = GetParticipantInfo(config, callEvent.Time, device);
        foreach (var participant in participants)
        {
          if (IsExternalParty(participant.Type, participant.Id))
          {
            participant.Type = ParticipantType.External;
          }
          yield return (participant, device);

          if (participant.Id == monitoredDevice)
          {
            skipAddMonitor = true;
          }
        }
      }

      if (!skipAddMonitor)
      {
        //this is a bug with trimm calls, now in trimm calls we don't have global call id for the last transfer party.
        // so use monitored device as another participant and parse this call event with this participant.

        var monitored = GetParticipantInfo(config, callEvent.TimeUTC.Value, monitoredDevice, monitoredDevice, ParticipantType.Unknown, true);
        yield return (monitored, null);
      }
    }

    /// <summary>
    /// Yields at most two entries: the trunk first, then the number or name. The trunk entry is
    /// built directly without a config lookup, while the number entry is resolved through config.
    /// </summary>
    public static IEnumerable<ParticipantInfo> GetParticipantInfo(IConfigProvider config, DateTime currentTime, Device device)
    {
      if (device == null)
        yield break;

      // The TrunkNumber_TrunkNumber value, as a string, wins over the TrunkNumber string whenever
      // it is present.
      var trunkNumber = device.TrunkNumber_TrunkNumber?.ToString() ?? device.TrunkNumber;
      if (!String.IsNullOrEmpty(trunkNumber))
      {
        var trunkName = String.IsNullOrEmpty(device.TrunkName) ? trunkNumber : device.TrunkName;
        var trunkType = NumberToParticipantType(device.TrunkNumber_NumberType ?? device.Number_NumberType); // if trunk number but no type, try number type
        yield return new ParticipantInfo(trunkNumber, trunkName, trunkType);
      }

      if (!String.IsNullOrEmpty(device.Number) || !String.IsNullOrEmpty(device.Name))
      {
        string number = device.Number;
        // The name falls back to the number only when Name is null; an empty Name is kept.
        string name = device.Name ?? device.Number;
        ParticipantType type = NumberToParticipantType(device.Number_NumberType);
        if (device.Number_NumberType == MiTaiSdk.DataObjects.NumberType.NT_LOCAL_PATH) // force unknown if local path, see if we can find it
          type = ParticipantType.Unknown;

        yield return GetParticipantInfo(config, currentTime, number, name, type, true);
      }
    }

    /// <summary>
    /// For Path participants, PathConfig is consulted first and the general participant lookup is
    /// used only if that fails. A found participant replaces the id and name. It replaces the type
    /// only when useFoundType is set or the given type is Unknown; otherwise the inputs come back
    /// unchanged.
    /// </summary>
    public static ParticipantInfo GetParticipantInfo(IConfigProvider config, DateTime currentTime, string participantId, string participantName, ParticipantType participantType, bool useFoundType)
    {
      IParticipant participant = null;
      if (participantType == ParticipantType.Path)
      {
        participant = config.GetConfigObjectAtTime<PathConfig>(participantId, currentTime);
      }
      if (participant == null)
      {
        participant = config.GetParticipantAtTime(participantId, currentTime);
      }

      if (participant != null)
      {
        participantId = participant.Id;
        participantName = participant.Name;
        if (useFoundType || participantType == ParticipantType.Unknown)
          participantType = participant.Type;
      }

      return new ParticipantInfo(participantId, participantName, participantType);
    }

    /// <summary>
    /// Only the three listed number types map to a specific participant type; null and every other
    /// value give Unknown.
    /// </summary>
    public static ParticipantType NumberToParticipantType(NumberType? numberType)
    {
      if (numberType == null)
        return ParticipantType.Unknown;

      switch (numberType)
      {
        case NumberType.NT_LOCAL_USER:
          return ParticipantType.User;

        case NumberType.NT_PUBLIC_TRUNK:
          return ParticipantType.PublicTrunk;

        case NumberType.NT_LOCAL_PATH:
          return ParticipantType.PrivateTrunk;
      }

      return ParticipantType.Unknown;
    }

    /// <summary>
    /// A session qualifies if the event time falls within its range. It also qualifies if it ended
    /// at or before the event and either this event ends it or it is not yet closed. With a
    /// direction given, the session must also match it. Of the qualifying sessions, the last one in
    /// list order is returned.
    /// </summary>
    public static Session GetSession(CallParticipant participant, CallEvent callEvent, Direction? direction, bool isEventParticipant)
    {
      return participant.Sessions.Where(s =>
        (Util.DateWithinRange(s.StartTime, s.EndTime, callEvent.Time) || 
        (s.EndTime <= callEvent.Time && (IsSessionEndCause(s, callEvent, isEventParticipant) || !s.Closed))) &&
        (direction.HasValue && s.Direction == direction.Value || !direction.HasValue))
        .LastOrDefault();
    }

    /// <summary>
    /// Links to the call's last open session other than this one, and never links where either side
    /// is external. PreviousSession is set only once and only if the other session started no later
    /// than this one. NextSession is set only for talk, external or business segments.
    /// </summary>
    public static void ConnectSessions(Call call, Session session, SegmentType segType)
    {
      if (session.Participant.Type == ParticipantType.External)
        return; // match of external participants creates too many bad connections

      Session prevSession = GetLastOpenSession(call, session.SessionId, null, null);
      if (prevSession != null &&
          prevSession.Participant.Type != ParticipantType.External)
      {
        if (session.PreviousSession == null && prevSession.StartTime <= session.StartTime)
          session.PreviousSession = prevSession;

        if (IsConnectedState(segType) && prevSession.NextSession == null)
          prevSession.NextSession = session;
      }
    }

    /// <summary>
    /// The check on the existing type comes first, so a session that is already External never goes
    /// back to Internal.
    /// </summary>
    public static CallType GetCallType(CallEvent callEvent, CallType? existingType)
    {
      // exising session won't be external if it was created with an inbound external device
      if (existingType == CallType.External)
        return CallType.External;

      // One public trunk device anywhere on the event is enough to make the call External.
      if (callEvent.Devices.FirstOrDefault(d => d.Number_NumberType == NumberType.NT_PUBLIC_TRUNK) != null)
        return CallType.External;

      return CallType.Internal;
    }

    public static bool IsConnectedState(SegmentType segmentType)
    {
      return segmentType == SegmentType.Talk || segmentType == SegmentType.External || segmentType == SegmentType.Business;
    }

    /// <summary>
    /// The external outbound check runs before the group and user checks. Participants that are
    /// neither group nor user end a session only on a park cause.
    /// </summary>
    public static bool IsSessionEndCause(Session session, CallEvent callEvent, bool isEventParticipant)
    {
      // dont care about external session cause if it's an outbound session
      if (session.Participant.Type == ParticipantType.External &&
          session.Direction == Direction.Outbound)
        return false;

      ParticipantType type = session.Participant.Type;
      if (IsGroupParticipant(type))
        return IsGroupSessionEndCause(session, callEvent, isEventParticipant);
      else if (IsUserParticipant(type))
        return IsUserSessionEndCause(callEvent, isEventParticipant);

      if (callEvent.Cause == Cause.CAUSE_CALL_PARK || callEvent.Cause == Cause.CAUSE_PARKED)
        return true;

      return false;
    }

    /// <summary>
    /// A group session whose end reason is already Abandoned, Answered, NoAnswer or Declined counts
    /// as ended for any event. Other reasons, or no reason, count only when a park cause arrives on
    /// the event's own participant.
    /// </summary>
    public static bool IsGroupSessionEndCause(Session session, CallEvent callEvent, bool isEventParticipant)
    {
      if (session.EndReason.HasValue)
      {
        switch (session.EndReason.Value)
        {
          case SessionEndReason.Abandoned:
          case SessionEndReason.Answered:
          case SessionEndReason.NoAnswer:
          case SessionEndReason.Declined:
            return true;
        }
      }

      if (isEventParticipant)
      {
        switch (callEvent.Cause)
        {
          case Cause.CAUSE_CALL_PARK:
          case Cause.CAUSE_PARKED:
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// A destination-staffed event ends a user session whether or not the user is the event
    /// participant; the listed causes end it only for the event participant.
    /// </summary>
    public static bool IsUserSessionEndCause(CallEvent callEvent, bool isEventParticipant)
    {
      if (callEvent.Type == MiTaiSdk.DataObjects.EventType.EV_DESTINATION_STAFFED)
        return true; // user was staffed on another call

      if (isEventParticipant)
      {
        switch (callEvent.Cause)
        {
          // user called another user what ended this session
          case Cause.CAUSE_CALL_PARK:
          case Cause.CAUSE_PARKED:
          case Cause.CAUSE_ON_ANOTHER_CALL:
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Group participants process only the listed queueing, ringing and disconnect causes; every
    /// other participant type processes all events.
    /// </summary>
    public static bool ShouldProcessEvent(CallParticipant participant, CallEvent callEvent)
    {
      if (IsGroupParticipant(participant.Type))
      {
        // on group participant, only process queueing, ringing and disconnect causes
        switch (callEvent.Cause)
        {
          case Cause.CAUSE_DISCONNECTED:
          case Cause.CAUSE_NO_ANSWER:
          case Cause.CAUSE_BUSY:
          case Cause.CAUSE_CALL_FAILED:
          case Cause.CAUSE_RELEASED:
          case Cause.CAUSE_STARTED_QUEUEING:
          case Cause.CAUSE_TERMINATED_BY_SERVER:
          case Cause.CAUSE_EXCESSIVE_SYSTEM_LOAD:
          case Cause.CAUSE_DO_NOT_DISTURB:
          case Cause.CAUSE_QUEUE_ARRIVED:
          case Cause.CAUSE_EXTERNAL_ALERTING:
          case Cause.CAUSE_TOO_MANY_QUEUED:
          case Cause.CAUSE_QUEUED_STARTED:
          case Cause.CAUSE_TRANSFER_RINGING:
          case Cause.CAUSE_QUEUED_EXIT_ANNOUNCEMENT:
          case Cause.CAUSE_ACD_DIVERTED:
            return true;

          default:
            return false;
        }
      }

      return true;
    }

    /// <summary>
    /// For group participants, only Queued and Ringing segments are kept; every other participant
    /// type keeps all segment types.
    /// </summary>
    public static bool ShouldProcessSegment(ParticipantType type, SegmentType segmentType)
    {
      if (IsGroupParticipant(type))
      {
        // only process queued and ringing segments for group participants
        switch (segmentType)
        {
          case SegmentType.Queued:
          case SegmentType.Ringing:
            return true;
        }

        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns false for any participant already in processedIds and for user participants. A group
    /// session closes unless its last segment is Queued and the computed end reason is Answered. A
    /// group session with no segments always closes, as does any external session.
    /// </summary>
    public static bool ShouldProcessOpenSession(Session session, CallEvent callEvent, HashSet<string> processedIds)
    {
      if (!processedIds.Contains(session.Participant.Id))
      {
        if (IsGroupParticipant(session.Participant.Type))
        {
          // close open fque sessions
          var last = session.Segments.LastOrDefault();
          if (last == null)
            return true;

          var reason = GetSessionEndReason(session.Participant.Type, callEvent.Cause, session.EndReason);
          if (last.SegmentType == SegmentType.Queued && reason == SessionEndReason.Answered)
            return false;
          else
            return true;
        }
        else if (session.Participant.Type == ParticipantType.External)
          return true; // always close external sessions with disconnect events
      }

      return false;
    }

    /// <summary>
    /// A public trunk id without the "T" prefix is treated as an outside party. Example: "T12"
    /// stays a PublicTrunk, while "5551234" becomes external.
    /// </summary>
    public static bool IsExternalParty(ParticipantType participantType, string participantId )
    {
      if (participantType == ParticipantType.External)
      {
        return true;
      }
      else if (participantType == ParticipantType.PublicTrunk && !participantId.StartsWith("T"))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// The group rules are checked first, so for a group participant CAUSE_TIMED_OUT gives
    /// NoAnswer, while for other participants it gives Declined. Causes not listed keep
    /// currentEndReason, which may be null.
    /// </summary>
    public static SessionEndReason? GetSessionEndReason(ParticipantType type, Cause cause, SessionEndReason? currentEndReason)
    {
      if (IsGroupParticipant(type))
      {
        switch (cause)
        {
          case Cause.CAUSE_DISCONNECTED:
          case Cause.CAUSE_NO_ANSWER:
          case Cause.CAUSE_BUSY:
          case Cause.CAUSE_DO_NOT_DISTURB:
          case Cause.CAUSE_TOO_MANY_QUEUED:
          case Cause.CAUSE_TERMINATED_BY_SERVER:
          case Cause.CAUSE_CALL_FAILED:
          case Cause.CAUSE_EXCESSIVE_SYSTEM_LOAD:
          case Cause.CAUSE_RELEASED:
          case Cause.CAUSE_TIMED_OUT:
            return SessionEndReason.NoAnswer;

          case Cause.CAUSE_IVS_TRANS:
            return SessionEndReason.Interflowed;
        }
      }

      switch (cause)
      {
        case Cause.CAUSE_ANSWERED:
        case Cause.CAUSE_PICKUP:
          return SessionEndReason.Answered;

        case Cause.CAUSE_ABANDONED:
          return SessionEndReason.Abandoned;

        case Cause.CAUSE_PICK_ONE_STEP:
          return SessionEndReason.Answered;

        case Cause.CAUSE_DESTINATION_NUMBER_NOT_ALLOWED:
          return SessionEndReason.Transferred;

        case Cause.CAUSE_TIMED_OUT:
          return SessionEndReason.Declined;
      }

      return currentEndReason;
    }

    /// <summary>
    /// An active work timer on the participant's own monitored device takes precedence over every
    /// cause. currentSegmentType is not consulted, so unlisted causes give Unknown.
    /// </summary>
    public static SegmentType GetSegmentType(Session session, CallEvent callEvent, SegmentType? currentSegmentType)
    {
      if (callEvent.MonitoredDevice == session.Participant.Id && callEvent.WorkTimerActive == 1)
        return SegmentType.WorkTimer;

      switch (callEvent.Cause)
      {
        // get these first, since they may override other causes
        case Cause.CAUSE_QUEUED:
          // CAUSE_QUEUED counts as queued only on an EV_QUEUED event; on any other event type it
          // is ringing.
          if (callEvent.Type == MiTaiSdk.DataObjects.EventType.EV_QUEUED)
            return SegmentType.Queued;
          return SegmentType.Ringing;

        case Cause.CAUSE_STARTED_QUEUEING:
        case Cause.CAUSE_QUEUE_ARRIVED:
        case Cause.CAUSE_TOO_MANY_QUEUED:
        case Cause.CAUSE_QUEUED_STARTED:
        case Cause.CAUSE_QUEUED_EXIT_ANNOUNCEMENT:
        case Cause.CAUSE_QUEUED_EXIT_REMINDER:
          return SegmentType.Queued;

        case Cause.CAUSE_INTERNAL_ALERTING:
        case Cause.CAUSE_EXTERNAL_ALERTING:
        case Cause.CAUSE_SET_UP:
        case Cause.CAUSE_TIMED_OUT:
        case Cause.CAUSE_TRANSFER_RINGING:
        case Cause.CAUSE_ACD_DIVERTED:
          return SegmentType.Ringing;

        case Cause.CAUSE_ANSWERED:
        case Cause.CAUSE_PICKUP:
        case Cause.CAUSE_PICK_ONE_STEP:
        case Cause.CAUSE_NEW_CALL:
        case Cause.CAUSE_REDIRECTED:
        case Cause.CAUSE_SILENT_MONITOR:
        case Cause.CAUSE_SILENT_MONITOR_ESTAB:
          return SegmentType.Talk;

        case Cause.CAUSE_PAUSED_CALL:
        case Cause.CAUSE_CALL_INTERCEPT:
        case Cause.CAUSE_PAUSED_FOR_NEW_CALL:
        case Cause.CAUSE_CAMPED_ON:
        case Cause.CAUSE_PAUSED_CAMP:
        case Cause.CAUSE_FEATURE_ACTIVATED:
          return SegmentType.Hold;
      }

      return SegmentType.Unknown;
    }

    /// <summary>
    /// A null device or empty digits gives Inbound.
    /// </summary>
    public static Direction GetDirection(Device device)
    {
      // inbound has no number dialed
      if (!String.IsNullOrEmpty(device?.DialedDigits))
        return Direction.Outbound;

      return Direction.Inbound;
    }

    /// <summary>
    /// Returns the moment one day before the given start.
    /// </summary>
    public static UtcDateTime GetEarliestCallDate(UtcDateTime start)
    {
      return start.Value.AddDays(-1);
    }
  }
}
