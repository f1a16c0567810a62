/*
 * Rebuilds the transform database for whichever time ranges still need processing.
 * UpdateTransformIfNeeded asks GetTimeRangesForDataNeedingProcessing for those ranges, then for
 * each one loads calls through the caller's getData delegate and hands them to UpdateTransform.
 * UpdateTransform runs three steps in a single transaction: delete the rows of calls starting in
 * the range, bulk-load the new call graph, and rewrite the ProcessedDateRanges bookkeeping.
 * Processed ranges are stored per processing version, and only those tagged with the current
 * CallHelper.ProcessingVersion count as done.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using AgentCommon;
using AgentPluginCommon;
using AgentPluginCommon.Utilities;
using MiVBCommon.BulkInsert;
using MiVBCommon.DataObjects;

namespace MiVBCommon
{
    public static class TransformHelper
    {
        public static void UpdateTransformIfNeeded(DatabaseHelper<TransformDbContext> transformDbHelper, UtcDateTime? start,
            UtcDateTime? end, DateTimeRange? reprocessRange, Func<DateTimeRange, IEnumerable<Call>> getData,
            ILog logger, CancellationToken token)
        {
            // The range calculation runs inside its own ProcessTransaction call, separate from the
            // per-range transactions that follow.
            var requestedRangesUtc =
                GetTimeRangesForDataNeedingProcessing(transformDbHelper, start, end, reprocessRange);

            if (!requestedRangesUtc.Any())
            {
                logger.Info("No ranges needed for reprocessing");
                return;
            }

            foreach (var requestedRangeUtc in requestedRangesUtc)
            {
                // Cancellation is checked only between ranges, so a range that has already started
                // runs to the end of its UpdateTransform call. Ranges handled before the
                // cancellation went through their own ProcessTransaction calls.
                token.ThrowIfCancellationRequested();
                logger.InfoFormat("Reprocessing data for time range {0} to {1} UTC", requestedRangeUtc.Start.ToString(),
                    requestedRangeUtc.End.ToString());

                ProcessDataForTimeRange(transformDbHelper, requestedRangeUtc, getData, logger);
            }
        }

        /// <summary>
        /// getData is called before the transaction opens. Because the result is an IEnumerable,
        /// any deferred work in it runs when SaveToContext enumerates it inside the transaction.
        /// </summary>
        public static void ProcessDataForTimeRange(DatabaseHelper<TransformDbContext> transformDbHelper, DateTimeRange requestedRange,  Func<DateTimeRange, IEnumerable<Call>> getData, ILog logger)
        {
            // 1. Load the calls for the requested range
            var calls = getData(requestedRange);
            // 2. Save the calls to the transform database and update the processed ranges
            UpdateTransform(transformDbHelper, calls, requestedRange, logger);
        }

        public static IEnumerable<DateTimeRange> GetTimeRangesForDataNeedingProcessing(DatabaseHelper<TransformDbContext> dbHelper, UtcDateTime? from,
            UtcDateTime? to, DateTimeRange? reprocessRange)
        {
            return dbHelper.ProcessTransaction(ctx => GetTimeRangesForDataNeedingProcessing(from, to, reprocessRange, ctx.ProcessedDateRanges));
        }

        /// <summary>
        /// Ranges recorded under older processing versions are ignored, so data processed by an
        /// older version is reported as needing work again. The reprocess range is cut out of the
        /// done ranges so that it is handed back as needing processing. Merge against the requested
        /// span then yields the ranges to process.
        /// </summary>
        public static IEnumerable<DateTimeRange> GetTimeRangesForDataNeedingProcessing(UtcDateTime? from, UtcDateTime? to,
            DateTimeRange? reprocessRange, IEnumerable<ProcessedDateRange> existingRecords)
        {
            var existingRangesForOneVersion = existingRecords.Where(IsLatestVersion).Select(r => new DateTimeRange(r.Start, r.End));

            if (reprocessRange != null)
                existingRangesForOneVersion = reprocessRange.Value.RemoveFrom(existingRangesForOneVersion);
            var requestedRange = MiVBUtil.ToDateRange(from?.Value, to?.Value);
            return requestedRange.Merge(existingRangesForOneVersion);
        }

        public static void UpdateProcessedRanges(TransformDbContext transformContext, DateTimeRange requestedRange,
            ILog logger)
        {
            // Gives the next whole hour after now, e.g. 14:25 UTC floors to 14:00 and becomes
            // 15:00. A range starting at or after that point is not recorded as processed, even
            // though UpdateTransform has already deleted and saved its rows.
            var tonow = DateTimeProvider.UtcNow.RoundToHourFloor().AddHours(1);
            if (requestedRange.Start >= tonow)
                return;
            // Every existing row is removed and the recomputed set is added back, so the table is
            // rewritten in full rather than patched. SaveChanges runs inside the caller's
            // transaction.
            var existingRangesForDataOrigin = transformContext.ProcessedDateRanges.ToList();
            transformContext.ProcessedDateRanges.RemoveRange(existingRangesForDataOrigin);
            var newRangesForDataOrigin =
                UpdateProcessedRangeForDataOrigin(existingRangesForDataOrigin, requestedRange, logger);
            transformContext.ProcessedDateRanges.AddRange(newRangesForDataOrigin);
            transformContext.SaveChanges();
        }

        public static IEnumerable<ProcessedDateRange> UpdateProcessedRangeForDataOrigin(IEnumerable<ProcessedDateRange> rangesForOrigin, 
            DateTimeRange requestedRange, ILog logger)
        {
            const string joinFormat = "Joining range {0} to processed ranges for version {1}";
            const string removeFormat = "Removing range {0} from processed ranges for version {1}";
            const string saveFormat = "Creating processed range {0} for version {1}";

            var updated = new List<ProcessedDateRange>();
            // With no existing rows the lookup is empty, the loop never runs, and only the single
            // new current-version record at the end is produced.
            var ranges = rangesForOrigin.ToLookup(r => r.ProcessingVersion);
            var gotThisVersion = false;
            foreach (var grp in ranges)
            {
                IEnumerable<DateTimeRange> newRangesForVersion;
                var existingRangesForVersion = grp.Select(v => new DateTimeRange(v.Start, v.End));
                // The current version absorbs the requested range. For every other version the
                // range is cut out, since its data has just been replaced by output from the
                // current version.
                if (grp.Key == CallHelper.ProcessingVersion)
                {
                    logger.DebugFormat(joinFormat, requestedRange.ToString(), grp.Key.ToString());
                    newRangesForVersion = requestedRange.Union(existingRangesForVersion);
                    gotThisVersion = true;
                }
                else
                {
                    logger.DebugFormat(removeFormat, requestedRange.ToString(), grp.Key.ToString());
                    newRangesForVersion = requestedRange.RemoveFrom(existingRangesForVersion);
                }

                updated.AddRange(newRangesForVersion.Select(r => new ProcessedDateRange(grp.Key, r.Start, r.End)));
            }

            // Covers the case where no current-version rows existed yet; the requested range
            // becomes that version's first record.
            if (!gotThisVersion)
            {
                logger.DebugFormat(saveFormat, requestedRange.ToString(), CallHelper.ProcessingVersion.ToString());
                updated.Add(new ProcessedDateRange(CallHelper.ProcessingVersion, requestedRange.Start, requestedRange.End));
            }

            return updated;
        }

        public static void UpdateTransform(DatabaseHelper<TransformDbContext> dbHelper, IEnumerable<Call> calls,
            DateTimeRange requestedRange, ILog logger)
        {
            // Order matters: old rows are deleted before the load so reloaded calls are not
            // duplicated, and processed ranges are updated only after the data is written.
            dbHelper.ProcessTransaction(context =>
            {
                DeleteExistingDataForRange(context, requestedRange);
                SaveToContext(context, calls);
                UpdateProcessedRanges(context, requestedRange, logger);
            });
        }

        public static void SaveToContext(TransformDbContext transformContext, IEnumerable<Call> calls)
        {
            // The child collections are flattened from the call objects themselves. Calls,
            // participants, sessions and segments are then loaded parent to child, the reverse of
            // the deletion order.
            var participants = calls.SelectMany(c => c.Participants);
            var sessions = participants.SelectMany(p => p.Sessions);
            var segments = sessions.SelectMany(s => s.Segments);
            var callEvents = calls.SelectMany(c => c.Events);

            var loader = new Loader(transformContext);

            loader.Load(calls, DataObjectMaps.Calls, SqlBulkCopyOptions.Default);
            loader.Load(participants, DataObjectMaps.CallParticipants, SqlBulkCopyOptions.Default);
            loader.Load(sessions, DataObjectMaps.Sessions, SqlBulkCopyOptions.Default);
            loader.Load(segments, DataObjectMaps.Segments, SqlBulkCopyOptions.Default);
            loader.Load(callEvents, DataObjectMaps.CallEventRelations, SqlBulkCopyOptions.Default);
        }

        public static void DeleteExistingDataForRange(TransformDbContext transformContext, DateTimeRange range)
        {
            // Rows are chosen by their owning call's StartTime in the half-open range [Start,
            // End). Each child subquery joins up through Calls, and Segments joins through
            // Sessions. That is why Segments go first and Calls last: deleting a parent earlier
            // would leave its children unmatched by the later queries.
            transformContext.Database.ExecuteSqlCommand("DELETE FROM Segments WHERE SessionId IN (SELECT s.SessionId FROM Sessions s JOIN CallParticipants p ON p.CallParticipantId = s.CallParticipantId JOIN Calls c ON c.CallId = p.CallId WHERE c.StartTime >= @p0 AND c.StartTime < @p1)", range.Start, range.End);
            transformContext.Database.ExecuteSqlCommand("DELETE FROM Sessions WHERE CallParticipantId IN (SELECT p.CallParticipantId FROM CallParticipants p JOIN Calls c ON c.CallId = p.CallId WHERE c.StartTime >= @p0 AND c.StartTime < @p1)", range.Start, range.End);
            transformContext.Database.ExecuteSqlCommand("DELETE FROM CallParticipants WHERE CallId IN (SELECT c.CallId FROM Calls c WHERE c.StartTime >= @p0 AND c.StartTime < @p1)", range.Start, range.End);
            transformContext.Database.ExecuteSqlCommand("DELETE FROM CallEventRelations WHERE CallId IN (SELECT c.CallId FROM Calls c WHERE c.StartTime >= @p0 AND c.StartTime < @p1)", range.Start, range.End);
            transformContext.Database.ExecuteSqlCommand("DELETE FROM Calls WHERE StartTime >= @p0 AND StartTime < @p1", range.Start, range.End);
        }

        /// <summary>
        /// Used as the filter that decides which processed ranges count as done.
        /// </summary>
        public static bool IsLatestVersion(ProcessedDateRange record)
        {
            return record.ProcessingVersion == CallHelper.ProcessingVersion;
        }
    }
}
