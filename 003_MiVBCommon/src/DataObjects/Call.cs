/*
 * Holds one call's time span, participants and event links, and keeps CallId derived from
 * CallIdentifier, StartTime and EndTime. Each of those three setters stores its value and then
 * calls SetCallId, so CallId always reflects the latest values whatever order they are assigned
 * in. AddEvent, UpdateEventRelations and MergeCall do nothing here, and IsCallEvent accepts every
 * time span.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using AgentPluginCommon;
using MiVBCommon.ConfigData;
using Newtonsoft.Json;

namespace MiVBCommon.DataObjects
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class Call
	{
		// construct a unique identifier from this call; it is guaranteed to be unique even if other external id's are reused over time
		// should fit within 64 characters so we could potentially use this for a future field in an Event
		[NotMapped]
		private string _callIdentifier;
		private DateTime _startTime;
		private DateTime _endTime;

		[NotMapped]
		public string CallIdentifier
		{
			get { return _callIdentifier; }
			set
			{
				_callIdentifier = value;
				SetCallId();
			}
		}

		public string CallId
		{
			get; set;
		}

		public DateTime StartTime
		{
			get
			{
				return _startTime;
			}
			set
			{
				_startTime = value;
				SetCallId();
			}
		}

		public DateTime EndTime
		{
			get
			{
				return _endTime;
			}
			set
			{
				_endTime = value;
				SetCallId();
			}
		}

		public HashSet<CallEventRelation> Events { get; set; }

		public List<CallParticipant> Participants
		{
			get; set;
		}

		private void SetCallId()
		{
			// Until CallIdentifier is non-null, setting the times leaves CallId untouched, which
			// is null on a new instance.
			if (_callIdentifier != null)
			{
				// SpecifyKind only relabels the stored times as UTC without converting them, so a
				// local time is read as if it were already UTC.
				UtcDateTime start = new UtcDateTime(DateTime.SpecifyKind(_startTime, DateTimeKind.Utc));
				UtcDateTime end = new UtcDateTime(DateTime.SpecifyKind(_endTime, DateTimeKind.Utc));
				CallId = CallHelper.GenerateCallId(_callIdentifier, start, end);
			}
		}

		public Session FindSession(Guid? sessionId)
		{
			if (sessionId == null)
				return null;

			// Searches the sessions of every participant in turn and returns the first match, or
			// null when none matches.
			return Participants.SelectMany(p => p.Sessions).FirstOrDefault(s => s.SessionId == sessionId.Value);
		}

		public virtual void AddEvent(object @event) {}

		public virtual void UpdateEventRelations() { }

		public virtual void MergeCall(IConfigProvider config, Call otherCall) { }

		public virtual bool IsCallEvent(UtcDateTime eventStart, UtcDateTime eventEnd)
		{
			return true;
		}

		/// <summary>
		/// Both collections start empty so that FindSession and callers can enumerate them on a new
		/// call.
		/// </summary>
		public Call()
		{
			Events = new HashSet<CallEventRelation>();
			Participants = new List<CallParticipant>();
		}
	}
}
