/*
 * Keeps the calls being built from events, keyed by their own id, beside an alias table that sends
 * other ids to the call they now belong to. A forward map gives an alias id's call, and a reverse
 * map gives, for a call's id, the alias ids that have pointed at it. Associating an id that
 * already leads to another call re-points that call's id as well. MoveAssociatedCalls then folds
 * each stored call reached this way into the primary call and drops it from the call list.
 */
using AgentPluginCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using MiVBCommon.ConfigData.DataObjects;
using AgentPluginCommon.Utilities;

namespace MiVBCommon
{
    public class CallAssociation<TCall> where TCall : Call, new()
    {
        /// <summary>
        /// Primary calls by their own CallIdentifier; AddCall keeps whichever call was stored first
        /// under an id.
        /// </summary>
        private readonly Dictionary<string, TCall> _calls;
        public Dictionary<string, TCall> Calls => _calls;
        /// <summary>
        /// Alias id to the call it resolves to; entries are overwritten, never removed, so an id is
        /// re-pointed as calls merge.
        /// </summary>
        private readonly Dictionary<string, TCall> _associatedCalls;
        /// <summary>
        /// Call id to the alias ids that have pointed at it; sets are only added to, so an entry
        /// can name an id whose forward entry has since moved to another call.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _reverseAssociatedCalls;

        public CallAssociation()
        {
            _calls = new Dictionary<string, TCall>();
            _associatedCalls = new Dictionary<string, TCall>();
            _reverseAssociatedCalls = new Dictionary<string, HashSet<string>>();
        }

        public TCall CreateCall(string callId, UtcDateTime start, UtcDateTime end)
        {
            TCall call = new TCall();
            call.CallIdentifier = callId;
            call.StartTime = start.Value;
            call.EndTime = end.Value;
            AddCall(call);
            return call;
        }

        public void AddCall(TCall call)
        {
            if (!_calls.ContainsKey(call.CallIdentifier))
            {
                _calls.Add(call.CallIdentifier, call);
            }
        }

        public TCall GetCall(string callId)
        {
            if (TryGetCall(callId, out var call))
            {
                return call;
            }
            return default(TCall);
        }
        
        /// <summary>
        /// Returns the stored call only when its IsCallEvent accepts the event's start and end;
        /// otherwise null.
        /// </summary>
        public TCall GetCall(string callId, DateTime startTime, DateTime endTime)
        {
            if (TryGetCall(callId, out var call) && call.IsCallEvent(startTime, endTime))
            {
                return call;
            }
            return default(TCall);
        }

        /// <summary>
        /// Same time test as GetCall, but the id is looked up in the alias table.
        /// </summary>
        public TCall GetAssociatedCall(string callId, DateTime startTime, DateTime endTime)
        {
            if (TryGetCall(_associatedCalls, callId, out var call) && call.IsCallEvent(startTime, endTime))
            {
                return call;
            }
            return default(TCall);
        }

        public bool TryGetAssociatedCall(string callId, out TCall call)
        {
            return TryGetCall(_associatedCalls, callId, out call);
        }
        
        public bool TryGetCall(string callId, out TCall call)
        {
            return TryGetCall(_calls, callId, out call);
        }

        /// <summary>
        /// A null or empty id fails before the dictionary is touched; Dictionary.TryGetValue would
        /// throw on a null key.
        /// </summary>
        private bool TryGetCall(IDictionary<string, TCall> calls, string callId, out TCall call)
        {
            call = default(TCall);
            if (!string.IsNullOrEmpty(callId) && calls.TryGetValue(callId, out call))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive and only StartTime is tested; the query is lazy and reflects
        /// the calls present when it is enumerated.
        /// </summary>
        public IEnumerable<TCall> GetCallsWithinRange(DateTimeRange range)
        {
            return _calls.Values.Where(v => v.StartTime >= range.Start && v.StartTime <= range.End);
        }

        /// <summary>
        /// A null primaryCall does nothing; each id other than the primary call's own is pointed at
        /// it.
        /// </summary>
        public void UpdateAssociations(TCall primaryCall, string callId, params string[] assocCallIds)
        {
            if (primaryCall != null)
            {
                if (primaryCall.CallIdentifier != callId)
                {
                    AssociateCall(primaryCall, callId);
                }

                if (assocCallIds != null)
                {
                    foreach (string assocCallId in assocCallIds.Where(c => !string.IsNullOrEmpty(c) && c != primaryCall.CallIdentifier))
                    {
                        AssociateCall(primaryCall, assocCallId);
                    }
                }
            }
        }

        public void AssociateCall(TCall primaryCall, string callIdentifier)
        {
            AssociateCall(primaryCall, callIdentifier, new HashSet<string>());
        }
        
        /// <summary>
        /// Example: A points at call X and X's id points nowhere; associating A with P marks A,
        /// finds X, recurses to map X's id to P, then maps A to P, so the whole chain leads to P.
        /// </summary>
        public void AssociateCall(TCall primaryCall, string callIdentifier, HashSet<string> processedIDs)
        {
            processedIDs.Add(callIdentifier);
            
            // An id is never associated with its own call.
            if (primaryCall.CallIdentifier == callIdentifier)
            {
                return;
            }

            if (_associatedCalls.TryGetValue(callIdentifier, out var associatedCall)
                && associatedCall.CallIdentifier != primaryCall.CallIdentifier
                && associatedCall.CallIdentifier != callIdentifier)
            {
                // When X's id already leads to a call whose id was seen in this walk, the chain
                // loops back, so X's id is pointed at the primary call directly instead of
                // recursing.
                if (_associatedCalls.TryGetValue(associatedCall.CallIdentifier, out var assocOfAssoc)
                    && processedIDs.Contains(assocOfAssoc.CallIdentifier))
                {
                    CreateOrUpdateCallAssociation(associatedCall.CallIdentifier, primaryCall);
                }
                else
                {
                    AssociateCall(primaryCall, associatedCall.CallIdentifier, processedIDs);
                }
            }
            CreateOrUpdateCallAssociation(callIdentifier, primaryCall);
            // Each level clears the shared set when it finishes, so it is empty once the outermost
            // call returns.
            processedIDs.Clear();
        }

        /// <summary>
        /// Both maps are written together; this is how MergeCalls and MoveAssociatedCalls find
        /// every id leading to a call.
        /// </summary>
        public void CreateOrUpdateCallAssociation(string callId, TCall call)
        {
            _associatedCalls[callId] = call;
            var callIdentifier = call.CallIdentifier;
            if (!_reverseAssociatedCalls.ContainsKey(callIdentifier))
            {
                _reverseAssociatedCalls[callIdentifier] = new HashSet<string>();
            }
            _reverseAssociatedCalls[callIdentifier].Add(callId);
        }
        
        /// <summary>
        /// Folds calls now known to be duplicates into primCall and drops them from the call list.
        /// Their own ids and the ids that pointed at them now point at primCall.
        /// </summary>
        public void MoveAssociatedCalls(IConfigProvider configProvider, TCall primCall, DateTime eventStart, DateTime eventEnd, string callId)
        {
            var primaryCallId = primCall.CallIdentifier;
            
            //Update calls when we have now identified this call as a duplicate of the primary call
            if (callId != primaryCallId && _associatedCalls.TryGetValue(callId, out var assocCall) && assocCall.CallIdentifier != primaryCallId)
            {
                MergeCalls(configProvider, assocCall, primCall);
                _calls.Remove(assocCall.CallIdentifier);
                CreateOrUpdateCallAssociation(callId, primCall);
            }
            //Update calls that are already associated with this call
            if (_reverseAssociatedCalls.TryGetValue(primaryCallId, out var assocIds))
            {
                // A copy is walked, since merging points more ids at this call.
                foreach (string id in assocIds.ToList())
                {
                    // Only ids that are also stored as calls, and whose call accepts the event's
                    // times, are merged; pure aliases give null and are left alone.
                    var assocCallToMove = GetCall(id, eventStart, eventEnd);
                    if (assocCallToMove != null)
                    {
                        MergeCalls(configProvider, assocCallToMove, primCall);
                        _calls.Remove(assocCallToMove.CallIdentifier);
                    }
                }
            }
        }
        
        /// <summary>
        /// The new call's span becomes the union of both spans before MergeCall takes in the old
        /// call's content.
        /// </summary>
        public void MergeCalls(IConfigProvider configProvider, TCall oldCall, TCall newCall) 
        {
            newCall.StartTime = Util.MinDate(newCall.StartTime, oldCall.StartTime);
            newCall.EndTime = Util.MaxDate(newCall.EndTime, oldCall.EndTime);
            newCall.MergeCall(configProvider, oldCall);
            // Later events with the old call's id, or with an id that pointed at it, go to newCall.
            CreateOrUpdateCallAssociation(oldCall.CallIdentifier, newCall);
            if (_reverseAssociatedCalls.TryGetValue(oldCall.CallIdentifier, out var movedIds))
            {
                // ToList evaluates the filter before any forward entry is rewritten; ids already
                // moved elsewhere, and the new call's own id, are skipped.
                foreach (string id in movedIds.Where(i => _associatedCalls[i] == oldCall && i != newCall.CallIdentifier).ToList())
                {
                    CreateOrUpdateCallAssociation(id, newCall);
                }
            }
        }
    }
}
