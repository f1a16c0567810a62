/*
 * Keeps a call's MiTAI events in a dictionary keyed by event id and mirrors each one as a relation
 * row in the inherited Events list. Merging folds another MiTaiCall's events into this one, then
 * clears this call and rebuilds it from the combined events through MiTaiCallHelper.
 */
using MiVBCommon.ConfigData;
using MiVBCommon.DataObjects.MiTAI;
using System.Collections.Generic;

namespace MiVBCommon.DataObjects
{
    public class MiTaiCall : Call
    {
        public Dictionary<long, CallEvent> CallEvents { get; } = new Dictionary<long, CallEvent>();

        public override void AddEvent(object @event)
        {
            if (@event is CallEvent callEvent)
            {
                // A repeated event id keeps the event already stored, but a relation row is still
                // added below.
                if (!CallEvents.ContainsKey(callEvent.EventId))
                {
                    CallEvents.Add(callEvent.EventId, callEvent);
                }

                Events.Add(new CallEventRelation { Call = this, CallId = CallId, EventId = callEvent.EventId });
            }
        }

        /// <summary>
        /// Call after CallId changes so every relation row carries the current id.
        /// </summary>
        public override void UpdateEventRelations()
        {
            foreach (CallEventRelation callEventRelation in Events)
            {
                callEventRelation.CallId = CallId;
            }
        }

        public override void MergeCall(IConfigProvider config, Call otherCall)
        {
            // not merging with other type of calls
            if (otherCall is MiTaiCall otherMiTaiCall)
            {
                foreach (CallEvent callEvent in otherMiTaiCall.CallEvents.Values)
                {
                    AddEvent(callEvent);
                }

                // Copy the combined events before clearing, because the helper refills events and
                // participants from this list.
                var callEvents = new List<CallEvent>(CallEvents.Values);
                Events.Clear();
                CallEvents.Clear();
                Participants.Clear();

                var excludedMiTaiExtDetails = new Dictionary<string, HashSet<string>>();
                MiTaiCallHelper.ProcessMiTaiCallEvents(config, callEvents, excludedMiTaiExtDetails, this);
            }                
        }
    }
}
