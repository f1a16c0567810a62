/*
 * Collects what one detail query run needs: dimension and fact maps, filters, timeout,
 * cancellation and the resolved time window. Both constructors copy the same fields from their
 * request type, give a name to any fact that lacks a column definition, and then call InitHelpers.
 * InitHelpers turns the filters into per-element post-filter predicates and into QueryFilters for
 * the pipeline. It also derives StartTime and EndTime from those filters or from the earliest
 * stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.RequestHandlers;
using AgentPluginCommon.Utilities;

namespace AgentPluginCommon
{
    internal class DataForQuerying
    {
        public TimeZoneInfo TimeZone { get; private set; }

        public Tuple<int, DataDimension>[] Dimensions { get; private set; }

        public Tuple<int, DataFact>[] Facts { get; private set; }
        public IEnumerable<DataDimensionFilter> Filters { get; private set; }

        public IEnumerable<DetailFilter> DetailFilters { get; private set; }

        public int QueryTimeout { get; private set; }

        public bool PointInTime { get; private set; }

        public bool DistinctDimensionsOnly { get; private set; }

        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// These are the predicates each element must pass in the collector, built from
        /// post-filterable dimension filters plus any detail filters on facts.
        /// </summary>
        public List<Predicate<DataElement>> DetailFilterChecks { get; private set; }
        public QueryFilters QueryFilters { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public DataForQuerying(AggregatedDetailRequest req, CancellationToken cancellationToken, IHelper helper)
        {
            this.Dimensions = req.dimensionMap;
            this.Facts = req.factMap;
            this.Filters = req.filters;
            this.DetailFilters = req.detailFilters;
            this.TimeZone = DetailQuery.ParseTimeZoneString(req.timeZone);
            this.QueryTimeout = req.queryTimeout;
            this.PointInTime = req.pointInTime;
            this.DistinctDimensionsOnly = req.distinctDimensionsOnly;
            this.CancellationToken = cancellationToken;

            // This runs before InitHelpers, so the fact predicates built there can read the column
            // definitions.
            EnsureColumnDefinitions(Facts);

            InitHelpers(helper);
        }

        public DataForQuerying(DetailReportRequest req, CancellationToken cancellationToken, IHelper helper)
        {
            this.Dimensions = req.dimensionMap;
            this.Facts = req.factMap;
            this.Filters = req.filters;
            this.DetailFilters = req.detailFilters;
            this.TimeZone = DetailQuery.ParseTimeZoneString(req.timeZone);
            this.QueryTimeout = req.queryTimeout;
            this.PointInTime = req.pointInTime;
            this.DistinctDimensionsOnly = req.distinctDimensionsOnly;
            this.CancellationToken = cancellationToken;

            EnsureColumnDefinitions(Facts);

            InitHelpers(helper);
        }

        private void InitHelpers(IHelper helper)
        {
            // The same definitions feed both the post-filter predicates and the QueryFilters built
            // below.
            var filterDefinitions = Filters.Select(f => f.GetFilterDefinition(Dimensions)).ToList();

            DetailFilterChecks = filterDefinitions.Where(DetailQuery.IsPostFilterable).Select(DetailQuery.GetFilterPredicate).ToList();

            if (DetailFilters != null)
            {
                // Detail filters are matched to their facts by factIndex, and the i-th fact is
                // paired with the i-th detail filter through ElementAt(i).
                var applicableFacts = DetailFilters.Select(df => Tuple.Create(df.factIndex, Facts.GetFact(df.factIndex)));
                EnsureColumnDefinitions(applicableFacts);
                DetailFilterChecks.AddRange(applicableFacts.Select((i_f, i) => DetailQuery.GetDetailFilterPredicate(Tuple.Create(i_f.Item2, DetailFilters.ElementAt(i)))));
            }

            QueryFilters = DataPipelineCreator.GetQueryFilters(filterDefinitions, TimeZone, helper);

            var defaultStartTime = DateTime.UtcNow;
            if (QueryFilters.IntervalStart == null)
            {
                // Without a start filter, the window begins at the helper's earliest data, looked
                // up from the current local time.
                var earliestTime = helper.GetEarliestData(DateTime.Now);

                //find a time between 0:00 and 1:00 in earliestTime's timezone
                while (!((TimeZoneInfo.Local).TimeIsValid(earliestTime)))
                {
                    // Steps back one hour at a time until the local zone's TimeIsValid check
                    // accepts the value, before the value is converted to UTC.
                    earliestTime = earliestTime.AddHours(-1);
                }

                defaultStartTime = TimeZoneInfo.ConvertTimeToUtc(earliestTime);
            }

            StartTime = QueryFilters.IntervalStart?.Value ?? defaultStartTime;
            // The end is capped at the current UTC time, so a future IntervalEnd, or none at all,
            // ends the window now.
            EndTime = Util.MinDate(DateTime.UtcNow, QueryFilters.IntervalEnd?.Value ?? DateTime.UtcNow);
        }

        private static void EnsureColumnDefinitions(IEnumerable<Tuple<int, DataFact>> facts)
        {
            // This generates generically named columns. It's OK to always be called as a name
            // will only be added if a fact is missing its ColumnDefinition.
            var unnamedFacts = facts.Where(f => string.IsNullOrEmpty(f.Item2.ColumnDefinition));
            foreach (var fact in unnamedFacts)
            {
                // For example, a fact with Item1 of 2 and no column definition gets the definition
                // summaryFact2.
                fact.Item2.ColumnDefinition = "summaryFact" + fact.Item1;
            }
        }
    }
}
