/*
 * A participant's call session and its segments. Sessions chain to their neighbours by id and are
 * resolved through the owning participant's call. The Segments list starts empty, so segment
 * lookups have a list to search as soon as segments are added.
 */
using MiVBCommon.ConfigData;
using System;
using System.Collections.Generic;

namespace MiVBCommon.DataObjects
{
    public class Session
    {
        public CallParticipant Participant { get; set; }
        public Guid CallParticipantId { get; set; }

        public Guid SessionId { get; set; }

        public Guid? PreviousSessionId { get; set; }
        public Session PreviousSession
        {
            // Resolves through Participant.Call.FindSession, so Participant and its Call must be
            // set before either getter is read. The setters only store ids and need neither.
            get { return this.Participant.Call.FindSession(this.PreviousSessionId); }
            set { this.PreviousSessionId = value?.SessionId; }
        }

        public Guid? NextSessionId { get; set; }
        public Session NextSession
        {
            get { return this.Participant.Call.FindSession(this.NextSessionId); }
            set { this.NextSessionId = value?.SessionId; }
        }

        /// <summary>
        /// Stored flag only; nothing in this class reads or sets it.
        /// </summary>
        public bool Closed { get; set; }

        public string CallId { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public CallType CallType { get; set; }

        public SessionEndReason? EndReason { get; set; }

        public Direction Direction { get; set; }

        public string DNIS { get; set; }
        public string CallerId { get; set; }
        public string DigitsDialed { get; set; }

        public List<Segment> Segments { get; set; }

        public Session()
        {
            this.Segments = new List<Segment>();
        }
    }
}
