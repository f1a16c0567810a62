/*
 * Groups the SMDR and ACD events that belong to one call. AddEvent routes each event by its
 * runtime type into one of two lists, and MergeCall pulls another SMDRCall's events into this one.
 * IsCallEvent decides whether an event's time span lies on or near this call, and only SMDR events
 * become relation rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using AgentPluginCommon;
using MiVBCommon.ConfigData;

namespace MiVBCommon.DataObjects
{
    public class SMDRCall : Call
    {
        /// <summary>
        /// Tolerance in seconds on either side of the call when matching events.
        /// </summary>
        public const int callMinGapThreshold = 10; // seconds

        public List<SMDREvent> SMDREvents { get; } = new List<SMDREvent>();
        public List<ACDEvent> ACDEvents { get; } = new List<ACDEvent>();
        public List<ParticipantInfo> ParticipantInfo { get; set; }

        /// <summary>
        /// Null and objects of any other type are ignored without error.
        /// </summary>
        public override void AddEvent(object @event)
        {
            var sEvent = @event as SMDREvent;
            if (sEvent != null)
                SMDREvents.Add(sEvent);
            else
            {
                var aEvent = @event as ACDEvent;
                if (aEvent != null)
                    ACDEvents.Add(aEvent);
            }
        }

        public override void UpdateEventRelations()
        {
            // Rebuilds the whole relation set from SMDREvents, replacing what was there before.
            // ACD events get no relations, and the set is stale until this runs again after adding
            // or merging events.
            Events = new HashSet<CallEventRelation>(SMDREvents.Select(e => new CallEventRelation { Call = this, CallId = this.CallId, EventId = e.Id }));
        }

        public override void MergeCall(IConfigProvider config, Call otherCall)
        {
            var otherSMDRCall = otherCall as SMDRCall;

            // A Call of another type is ignored. Events are appended as they are, with no
            // duplicate check, so merging the same call twice doubles its events.
            if (otherSMDRCall != null)
            {
                if (otherSMDRCall.SMDREvents.Any())
                {
                    otherSMDRCall.SMDREvents
                        .ForEach(e => this.AddEvent(e));
                }
                if (otherSMDRCall.ACDEvents.Any())
                {
                    otherSMDRCall.ACDEvents
                        .ForEach(e => this.AddEvent(e));
                }
            }
        }

        public override bool IsCallEvent(UtcDateTime eventStart, UtcDateTime eventEnd)
        {
            // True when the two spans overlap, with touching edges included.
            bool inCallRange = eventEnd.Value >= this.StartTime
                && eventStart.Value <= this.EndTime;
            // For a call from 10:00:00 to 10:05:00, an event starting at 10:05:08 is 8 seconds
            // from the end and matches. One starting at 10:05:20 is 20 seconds away and does not.
            bool isMinGap = Math.Abs(this.StartTime.Subtract(eventEnd.Value).TotalSeconds) <= callMinGapThreshold
                || Math.Abs(this.EndTime.Subtract(eventStart.Value).TotalSeconds) <= callMinGapThreshold;

            if (inCallRange || isMinGap)
            {
                return true;
            }

            return false;
        }
    }
}
