/*
 * Tracks how the small numeric call ids seen in call events relate to each other and to global
 * call id strings, so that a call object can be found from any linked id. UpdateCallIdMappings
 * feeds it from each event: it records the event's global id and time, then links each device call
 * id to the event's call id in both directions. GetFirstMappedCall resolves an id by looking up
 * its own global id first, then following the forward links depth first. Entries whose last
 * recorded time is over ten minutes before the current event are dropped, both while resolving and
 * while updating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiVBCommon.DataObjects;
using MiVBCommon.DataObjects.MiTAI;

namespace MiVBCommon
{
    public class CallIdMapping
    {
        /// <summary>
        /// Global call id last seen for a call id, and only set from events whose current global id
        /// is non-empty.
        /// </summary>
        private readonly Dictionary<ushort, string> _callIdToGlobalCallIdMapping;
        /// <summary>
        /// Forward links from a device call id to every event call id it appeared under.
        /// </summary>
        private readonly Dictionary<ushort, HashSet<ushort>> _callIdMapping;
        /// <summary>
        /// Inverse of the forward links, kept so RemoveCallIdMappings can find every forward set
        /// that still points at a removed id.
        /// </summary>
        private readonly Dictionary<ushort, HashSet<ushort>> _reverseCallIdMapping;
        /// <summary>
        /// Time of the event that last stored a global id for the call id, and it is only written
        /// together with that global id.
        /// </summary>
        private readonly Dictionary<ushort, DateTime> _callIdTimings;

        public CallIdMapping()
        {
            _callIdToGlobalCallIdMapping = new Dictionary<ushort, string>();
            _callIdMapping = new Dictionary<ushort, HashSet<ushort>>();
            _reverseCallIdMapping = new Dictionary<ushort, HashSet<ushort>>();
            _callIdTimings = new Dictionary<ushort, DateTime>();
        }

        /// <summary>
        /// processedCallIds is shared across the whole recursion and is mutated, so the caller
        /// should pass a fresh set for each lookup. An expired id is removed and its links are not
        /// followed.
        /// </summary>
        public MiTaiCall GetFirstMappedCall(CallEvent callEvent, ushort callId, HashSet<ushort> processedCallIds, CallAssociation<MiTaiCall> calls)
        {
            if (!processedCallIds.Add(callId))
            {
                // We already processed this, avoid infinite recursion.
                return null;
            }

            if (IsCallIdTimeElapsed(callEvent, callId))
            {
                // We have elapsed, remove all mappings.
                this.RemoveCallIdMappings(callId);
                return null;
            }

            // If we already have one call, return it immediately.
            MiTaiCall call;
            if ((call = this.GetFirstAssociatedCall(callId, calls)) != null)
            {
                return call;
            }


            // Otherwise try for the mapped calls. A copy is walked, since an expired id found below
            // is removed from this set.
            HashSet<ushort> callIds;
            if (this._callIdMapping.TryGetValue(callId, out callIds))
            {
                foreach (ushort mappedId in callIds.ToList())
                {
                    if ((call = this.GetFirstMappedCall(callEvent, mappedId, processedCallIds, calls)) != null)
                    {
                        return call;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A call id with no stored global id yields null. Otherwise the global id is tried as a
        /// direct call first, then as an associated call.
        /// </summary>
        public MiTaiCall GetFirstAssociatedCall(ushort callId, CallAssociation<MiTaiCall> calls)
        {
            string globalCallId;
            if (this._callIdToGlobalCallIdMapping.TryGetValue(callId, out globalCallId))
            {
                MiTaiCall call;
                if (calls.TryGetCall(globalCallId, out call) || calls.TryGetAssociatedCall(globalCallId, out call))
                {
                    return call;
                }
            }

            return null;
        }

        /// <summary>
        /// Events with call id 0 are ignored, and device call ids of 0 are not linked.
        /// </summary>
        public void UpdateCallIdMappings(CallEvent ev)
        {
            if (ev.CallId > 0)
            {
                // Reset mapping if call ids have been reused before the time elapsed.
                if (this.ShouldRemoveCallIdMappings(ev, ev.CallId))
                {
                    this.RemoveCallIdMappings(ev.CallId);
                }

                if (!string.IsNullOrEmpty(ev.CurrentGlobalCallId))
                {
                    this._callIdToGlobalCallIdMapping[ev.CallId] = ev.CurrentGlobalCallId;
                    this._callIdTimings[ev.CallId] = ev.Time;
                }

                foreach (var id in ev.Devices.Select(d => d.CallId).Where(id => id > 0))
                {
                    this.AddCallIdMapping(id, ev.CallId);
                }
            }
        }

        public bool ShouldRemoveCallIdMappings(CallEvent callEvent, ushort callId)
        {
            // A reused id is detected either by a different global id or by age.
            return this.IsCallIdMappingReset(callEvent, callId) || this.IsCallIdTimeElapsed(callEvent, callId);
        }

        public bool IsCallIdMappingReset(CallEvent callEvent, ushort callId)
        {
            string globalCallId;
            // This is false when no global id is stored, and true only when the stored id matches
            // none of the event's current, primary or secondary global ids.
            return this._callIdToGlobalCallIdMapping.TryGetValue(callId, out globalCallId)
                && globalCallId != callEvent.CurrentGlobalCallId
                && globalCallId != callEvent.PrimaryGlobalCallId
                && globalCallId != callEvent.SecondaryGlobalCallId;
        }

        public bool IsCallIdTimeElapsed(CallEvent callEvent, ushort callId)
        {
            DateTime lastTime;
            if (this._callIdTimings.TryGetValue(callId, out lastTime))
            {
                var diff = callEvent.Time.Subtract(lastTime);
                // The comparison is strict. An event exactly 10 minutes after the stored time is
                // not elapsed, while one 10 minutes and 1 second after is. Ids with no stored time
                // never count as elapsed.
                return diff > TimeSpan.FromMinutes(10);
            }

            return false;
        }

        public void AddCallIdMapping(ushort callId, ushort targetCallId)
        {
            if (!this._callIdMapping.ContainsKey(callId))
            {
                this._callIdMapping[callId] = new HashSet<ushort>();
            }

            this._callIdMapping[callId].Add(targetCallId);

            if (!this._reverseCallIdMapping.ContainsKey(targetCallId))
            {
                this._reverseCallIdMapping[targetCallId] = new HashSet<ushort>();
            }

            // Store the reverse mapping target id => call id
            this._reverseCallIdMapping[targetCallId].Add(callId);
        }

        /// <summary>
        /// The forward set of each id recorded in the reverse entry drops this id, and then all
        /// four entries keyed by the id are deleted.
        /// </summary>
        public void RemoveCallIdMappings(ushort callId)
        {
            HashSet<ushort> callIds;
            if (this._reverseCallIdMapping.TryGetValue(callId, out callIds))
            {
                foreach (ushort mappedId in callIds)
                {
                    HashSet<ushort> mappedIds;
                    if (this._callIdMapping.TryGetValue(mappedId, out mappedIds))
                    {
                        mappedIds.Remove(callId);
                    }
                }
            }

            this._callIdToGlobalCallIdMapping.Remove(callId);
            this._callIdMapping.Remove(callId);
            this._reverseCallIdMapping.Remove(callId);
            this._callIdTimings.Remove(callId);
        }
    }
}
