/*
 * Turns raw call records from two sources, SMDR and MiTai, into transformed calls that are written
 * to the transform database. UpdateTransform splits the requested window at a cutoff date stored
 * in the SMDR database. It then picks a per-source fetch function and hands it to TransformHelper
 * as the supplier of calls. Each fetch widens its range by a day unless exact, groups raw events
 * into calls through a shared association and participant index, and returns the calls within the
 * range; SMDR fetches also apply ACD work-timer events. Other methods read calls back from the
 * transform database or report the earliest data date, and restamp DateTime kinds as UTC.
 */
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.Utilities;
using MiVBCommon.BulkInsert;
using MiVBCommon.ConfigData;
using MiVBCommon.DataObjects;
using MiVBCommon.DataObjects.MiTAI;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;

namespace MiVBCommon
{
    public class DataProcessor
    {
        private readonly ILog logger;
        private readonly IConfigProvider config;
        /// <summary>
        /// Three separate stores. The SMDR helper also serves the cutoff config and the ACD events,
        /// the MiTai helper serves only raw call events, and the transform helper is both the write
        /// target and the source for the read-back methods.
        /// </summary>
        private readonly DatabaseHelper<SMDRDbContext> smdrDbHelper;
        private readonly DatabaseHelper<MiTaiDbContext> mitaiDbHelper;
        private readonly DatabaseHelper<TransformDbContext> transformDbHelper;

        /// <summary>
        /// Raised at the start of each per-range fetch, before any database access, with the
        /// requested range rather than the widened load window.
        /// </summary>
        public event Action<DateTimeRange> ProcessingSmdrDataForRange;
        public event Action<DateTimeRange> ProcessingMiTaiDataForRange;

        /// <summary>
        /// Each timer is entered through Track() in a using block around one stage, so it measures
        /// only that stage; they are public so callers can read them.
        /// </summary>
        public readonly TimingTracker SMDRLoadTimer = new TimingTracker();
        public readonly TimingTracker SMDRProcessTimer = new TimingTracker();

        public readonly TimingTracker MiTaiLoadTimer = new TimingTracker();
        public readonly TimingTracker MiTaiProcessTimer = new TimingTracker();

        public readonly TimingTracker ACDLoadTimer = new TimingTracker();
        public readonly TimingTracker ACDProcessTimer = new TimingTracker();
        public readonly TimingTracker ACDWorkTimerLookup = new TimingTracker();

        public readonly TimingTracker TransformSaveTimer = new TimingTracker();
        public readonly TimingTracker TransformLoadTimer = new TimingTracker();

        public DataProcessor(IConfigProvider config, DatabaseHelper<SMDRDbContext> smdrDbHelper, DatabaseHelper<MiTaiDbContext> mitaiDbHelper, DatabaseHelper<TransformDbContext> transformDbHelper, ILog logger)
        {
            this.config = config;
            this.smdrDbHelper = smdrDbHelper;
            this.mitaiDbHelper = mitaiDbHelper;
            this.transformDbHelper = transformDbHelper;
            this.logger = logger;
        }

        /// <summary>
        /// Overload for routine runs. A non-detail run reprocesses from three hours before the
        /// current hour up to the end of that hour: at 14:25 UTC that is 11:00 to 15:00. Detail
        /// runs pass a null reprocess range.
        /// </summary>
        public void UpdateTransform(UtcDateTime? start, UtcDateTime? end, bool isDetail, bool isExact, CancellationToken token)
        {
            DateTimeRange? range = null;
            if (!isDetail)
            {
                range = new DateTimeRange(DateTimeProvider.UtcNow.RoundToHourFloor().AddHours(-3), DateTimeProvider.UtcNow.RoundToHourFloor().AddHours(1));
            }
            UpdateTransform(start, end, range, isExact, token);
        }

        /// <summary>
        /// Processes raw data and inserts/updates transform database with transformed data
        /// </summary>
        /// <param name="start">The earliest date to process</param>
        /// <param name="end">The latest date to process</param>
        /// <param name="isExact">Indicates whether to get data adjacent to range</param>
        public void UpdateTransform(UtcDateTime? start, UtcDateTime? end, DateTimeRange? reprocessRange, bool isExact, CancellationToken token)
        {
            var smdrCutoffDate = GetSMDRCutoffDate();

            // A null cutoff means every date goes to SMDR. An open start lies before any cutoff, so
            // the time up to the cutoff goes to SMDR and the rest to MiTai.
            if (smdrCutoffDate == null || start == null || start < smdrCutoffDate)
            {
                // A lifted comparison with a null operand is false, so this takes the cutoff
                // unless it lies after end, and a null cutoff falls back to end. Example: start
                // day 1, cutoff day 10, end day 20 gives SMDR for days 1–10, then MiTai for days
                // 10–20. With end day 5 the SMDR leg stops at day 5 and no MiTai leg runs.
                var cutoffDate = (smdrCutoffDate > end ? end : smdrCutoffDate) ?? end;

                UpdateTransform(start, cutoffDate, reprocessRange, isExact, token, DataOrigin.SMDR);

                // The MiTai leg starts exactly at the cutoff, so both legs share that boundary
                // instant. It is skipped when there is no cutoff or the cutoff falls at or after a
                // bounded end.
                if (smdrCutoffDate != null && (end == null || smdrCutoffDate < end))
                {
                    UpdateTransform(cutoffDate, end, reprocessRange, isExact, token, DataOrigin.MiTai);
                }
            }
            else
            {
                // A start on or after the cutoff means the whole window belongs to MiTai.
                UpdateTransform(start, end, reprocessRange, isExact, token, DataOrigin.MiTai);
            }
        }

        /// <summary>
        /// Processes raw data and inserts/updates transform database with transformed data
        /// </summary>
        /// <param name="start">The earliest date to process</param>
        /// <param name="end">The latest date to process</param>
        /// <param name="isExact">Indicates whether to get data adjacent to range</param>
        public void UpdateTransform(UtcDateTime? start, UtcDateTime? end, DateTimeRange? reprocessRange, bool isExact, CancellationToken token, DataOrigin dataOrigin)
        {
            // The origin is bound into the function here; the origin itself is not passed to
            // TransformHelper.
            var func = GetDataFunc(isExact, dataOrigin);

            logger.InfoFormat("Updating Transform for range {0} to {1} Local using {2} Data", start?.Value.ToString(), end?.Value.ToString(), dataOrigin.ToString());

            // The save timer wraps the entire TransformHelper call.
            using (TransformSaveTimer.Track())
            {
                TransformHelper.UpdateTransformIfNeeded(transformDbHelper, start, end, reprocessRange, func, logger, token);
            }
        }

        /// <summary>
        /// Any origin other than MiTai falls through to the SMDR fetch. isExact is captured in the
        /// closure, so every range passed to the function uses the same widening choice.
        /// </summary>
        public Func<DateTimeRange, IEnumerable<Call>> GetDataFunc(bool isExact, DataOrigin dataOrigin)
        {
            Func<DateTimeRange, IEnumerable<Call>> func = (range) => GetSmdrDataForRange(range, isExact);
            if (dataOrigin.Equals(DataOrigin.MiTai))
            {
                func = (range) => GetMiTaiDataForRange(range, isExact);
            }
            return func;
        }

        /// <summary>
        /// Reads the SystemConfig row keyed by ConfigId from the SMDR database. A null stored
        /// cutoff returns null, which UpdateTransform treats as all dates belonging to SMDR;
        /// otherwise the value goes through AsUtcKind before wrapping.
        /// </summary>
        public UtcDateTime? GetSMDRCutoffDate()
        {
            var config = smdrDbHelper.GetRecord<SystemConfig>(SystemConfig.ConfigId);
            UtcDateTime? smdrCutoffDate = null;
            if (config.SMDRCutoffDate != null)
            {
                smdrCutoffDate = new UtcDateTime(config.SMDRCutoffDate.Value.AsUtcKind());
            }
            return smdrCutoffDate;
        }

        /// <summary>
        /// Returns null when no call has the ID. Participants, sessions and segments come in one
        /// query through the Include path, while events are loaded in a second query only for a
        /// found call.
        /// </summary>
        public Call GetCallFromTransform(string callId)
        {
            return transformDbHelper.ProcessTransaction(context =>
            {
                var call = context.Calls.Include($"{nameof(Call.Participants)}.{nameof(CallParticipant.Sessions)}.{nameof(Session.Segments)}").FirstOrDefault(c => c.CallId == callId);
                if (call != null)
                {
                    context.Entry(call).Collection(c => c.Events).Load();
                    // Entity Framework materializes DateTime values with Unspecified kind, so
                    // times are restamped as UTC before the call is returned.
                    SpecifyDateTimeKinds(call);
                }

                return call;
            });
        }

        /// <summary>
        /// Each call is handed to post inside the open transaction, so post runs while the context
        /// is still live. A null start or end leaves that side of the reader unbounded.
        /// </summary>
        public void LoadTransform(UtcDateTime? start, UtcDateTime? end, Action<Call> post)
        {
            using (TransformLoadTimer.Track())
            {
                transformDbHelper.ProcessTransaction(context =>
                {
                    // SQL issued by the bulk reader is logged at debug level.
                    context.Database.Log = logger.Debug;

                    var bulkCallReader = new BulkCallReader(context);
                    if (start.HasValue)
                    {
                        bulkCallReader.MinStart = start.Value.Value;
                    }
                    if (end.HasValue)
                    {
                        bulkCallReader.MaxStart = end.Value.Value;
                    }

                    var calls = bulkCallReader.ReadFromContext();

                    foreach (var call in calls)
                    {
                        SpecifyDateTimeKinds(call);
                        post(call);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the start of the earliest latest-version processed range, truncated to its day,
        /// but only if it is earlier than defaultValue. Example: a range starting day 3 at 14:00
        /// with a default of day 10 gives day 3 at 00:00. With no range, or a later one,
        /// defaultValue is returned.
        /// </summary>
        public UtcDateTime GetEarliestTransformData(UtcDateTime defaultValue)
        {
            return transformDbHelper.ProcessTransaction(context =>
            {
                var processed = context.ProcessedDateRanges.Where(TransformHelper.IsLatestVersion).OrderBy(r => r.Start).FirstOrDefault();

                if (processed != null)
                {
                    var processedDateTime = processed.Universalize(r => r.Start.Date);

                    if (processedDateTime < defaultValue)
                    {
                        return processedDateTime;
                    }
                }

                return defaultValue;
            });
        }

        /// <summary>
        /// Same rule, applied to the earliest SMDR event and also truncated to its day.
        /// </summary>
        public UtcDateTime GetEarliestSmdrData(UtcDateTime defaultValue)
        {
            return smdrDbHelper.ProcessTransaction(context =>
            {
                var smdrEvent = context.SMDREvents.OrderBy(e => e.StartDateTimeUTC).FirstOrDefault();

                if (smdrEvent != null)
                {
                    var eventDateTime = smdrEvent.Universalize(x => x.StartDateTimeUTC.Date);

                    if (eventDateTime < defaultValue)
                    {
                        return eventDateTime;
                    }
                }

                return defaultValue;
            });
        }

        /// <summary>
        /// Unlike the other two, the earliest MiTai event is ordered by Time and compared by its
        /// exact TimeUTC, with no truncation to the day.
        /// </summary>
        public UtcDateTime GetEarliestMiTaiData(UtcDateTime defaultValue)
        {
            return mitaiDbHelper.ProcessTransaction(context =>
            {
                var mitaiEvent = context.CallEvents.OrderBy(e => e.Time).FirstOrDefault();

                if (mitaiEvent != null && mitaiEvent.TimeUTC < defaultValue)
                {
                    return mitaiEvent.TimeUTC;
                }

                return defaultValue;
            });
        }

        public IEnumerable<Call> GetMiTaiDataForRange(DateTimeRange range, bool isExact)
        {
            ProcessingMiTaiDataForRange?.Invoke(range);

            return GetDataForRange<MiTaiCall>(range, isExact, DataOrigin.MiTai, (startUTC, endUTC, callAssociation, callIDsByParticipant) =>
            {
                mitaiDbHelper.ProcessTransaction(context =>
                {
                    IEnumerable<CallEvent> events;

                    logger.InfoFormat("Loading MiTai call events from {0} to {1} UTC", startUTC.ToString(), endUTC.ToString());
                    context.Database.Log = logger.Info;

                    using (MiTaiLoadTimer.Track())
                    {
                        // The query is deferred. Assigning it reads no rows; the read happens
                        // wherever events is enumerated afterwards. AsNoTracking keeps the loaded
                        // entities out of the change tracker, and Include brings Devices back in
                        // the same query.
                        events = context.CallEvents
                                        .Include(e => e.Devices)
                                        .AsNoTracking()
                                        .Where(e => e.Time >= startUTC && e.Time <= endUTC);
                    }

                    logger.Info("Processing MiTai calls");
                    using (MiTaiProcessTimer.Track())
                    {
                        // Fills the association and participant index that GetDataForRange created
                        // and reads afterwards.
                        MiTaiCallHelper.ProcessMiTaiCallEvents(config, events, callAssociation, callIDsByParticipant);
                    }
                });
            });
        }

        public IEnumerable<Call> GetSmdrDataForRange(DateTimeRange range, bool isExact)
        {
            ProcessingSmdrDataForRange?.Invoke(range);

            return GetDataForRange<SMDRCall>(range, isExact, DataOrigin.SMDR, (startUTC, endUTC, callAssociation, callIDsByParticipant) =>
            {
                smdrDbHelper.ProcessTransaction(context =>
                {
                    CallAssociation<SMDRCall> associated;

                    using (SMDRLoadTimer.Track())
                    {
                        logger.InfoFormat("Loading SMDR events from {0} to {1} UTC", startUTC.ToString(), endUTC.ToString());
                        // Loads SMDR events across the widened window, inclusive at both ends, and
                        // groups them into calls.
                        associated = SMDRCallHelper.BuildCallsList(context.SMDREvents.AsNoTracking().Where(e => (e.StartDateTimeUTC >= startUTC && e.StartDateTimeUTC <= endUTC)), config, logger);
                    }

                    logger.InfoFormat("Processing SMDR calls for {0} to {1} Local", startUTC.ToString(), endUTC.ToString());
                    // Only calls starting inside the requested range, inclusive, are processed;
                    // calls assembled from the widened margins are left unprocessed.
                    foreach (var call in associated.Calls.Values.Where(c => c.StartTime >= range.Start && c.StartTime <= range.End))
                    {
                        using (SMDRProcessTimer.Track())
                        {
                            SMDRCallHelper.ProcessSMDRCall(config, call, callAssociation, callIDsByParticipant);
                        }
                    }
                });

                // ACD work-timer events are handled after the SMDR transaction closes, over the
                // widened window. They receive the same association and participant index.
                ProcessACDWorkTimerEvents(startUTC.Universalize(), endUTC.Universalize(), callAssociation, callIDsByParticipant);
            });
        }

        /// <summary>
        /// Widens the range, lets the getter fill a fresh association, then returns the calls that
        /// GetCallsWithinRange selects for the original range. Example: with isExact false, day 5
        /// 00:00 to day 6 00:00 loads day 4 00:00 to day 7 00:00.
        /// </summary>
        private IEnumerable<Call> GetDataForRange<TCall>(DateTimeRange range, bool isExact, DataOrigin dataOrigin, Action<DateTime, DateTime, CallAssociation<TCall>, Dictionary<string, HashSet<string>>> getDataFn) where TCall : Call, new()
        {
            var callAssociation = new CallAssociation<TCall>();
            var callIDsByParticipant = new Dictionary<string, HashSet<string>>();
            var startTime = range.Start;
            var endTime = range.End;

            if (!isExact)
            {
                startTime = startTime.AddDays(-1);
                endTime = endTime.AddDays(1);
            }

            logger.InfoFormat("Getting {0} calls from {1} to {2} UTC", dataOrigin.ToString(), startTime.ToString(), endTime.ToString());

            getDataFn(startTime, endTime, callAssociation, callIDsByParticipant);

            // Min and Max throw on an empty sequence, so the found-range log is computed only when
            // calls exist.
            if (!callAssociation.Calls.Any())
            {
                logger.InfoFormat("No {0} calls found", dataOrigin.ToString());
            }
            else
            {
                DateTime startTimeMin = callAssociation.Calls.Min(e => e.Value.StartTime);
                DateTime endTimeMax = callAssociation.Calls.Max(e => e.Value.EndTime);

                logger.InfoFormat("Found {0} calls for {1} to {2} UTC", dataOrigin.ToString(), startTimeMin.ToString(), endTimeMax.ToString());
            }
            return callAssociation.GetCallsWithinRange(range);
        }

        /// <summary>
        /// ACD events are loaded in one transaction and come back grouped under a string key per
        /// agent. Each agent's list is then processed separately under its own timing.
        /// </summary>
        private void ProcessACDWorkTimerEvents(UtcDateTime start, UtcDateTime end, CallAssociation<SMDRCall> callAssociation, Dictionary<string, HashSet<string>> callIDsByParticipant)
        {
            Dictionary<string, List<ACDEvent>> agentEvents;

            logger.InfoFormat("Loading ACD events from {0} to {1} UTC", start.Value.ToString(), end.Value.ToString());

            using (ACDLoadTimer.Track())
            {
                agentEvents = smdrDbHelper.ProcessTransaction(context =>
                {
                    context.Database.Log = logger.Info;
                    return SMDRCallHelper.ProcessACDEvents(context, start, end);
                });
            }

            logger.InfoFormat("Processing events for {0} agents", agentEvents.Count.ToString());
            foreach (var events in agentEvents)
            {
                using (ACDProcessTimer.Track())
                {
                    logger.InfoFormat("Processing {0} events for agent {1}", events.Value.Count.ToString(), events.Key);
                    // Each work-timer callback runs in its own SMDR transaction, separate from the
                    // load transaction above, and receives the agent's full event list.
                    SMDRCallHelper.ProcessACDEvents(events.Value, events.Key, callAssociation, callIDsByParticipant, (session, acdEvent) =>
                    {
                        smdrDbHelper.ProcessTransaction(context =>
                        {
                            SMDRCallHelper.HandleWorkTimerEvent(context, events.Value, session, acdEvent);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Only session and segment times are restamped; call-level and event times keep the kind
        /// they were loaded with.
        /// </summary>
        private static void SpecifyDateTimeKinds(Call call)
        {
            foreach (var participant in call.Participants)
            {
                foreach (var session in participant.Sessions)
                {
                    session.StartTime = session.StartTime.AsUtcKind();
                    session.EndTime = session.EndTime.AsUtcKind();

                    foreach (var segment in session.Segments)
                    {
                        segment.SegmentStartTime = segment.SegmentStartTime.AsUtcKind();
                        segment.SegmentEndTime = segment.SegmentEndTime.AsUtcKind();
                    }
                }
            }
        }
    }
}
