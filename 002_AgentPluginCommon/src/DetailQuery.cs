using AgentCommon;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.RequestHandlers;
using AgentPluginCommon.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AgentPluginCommon
{
    /// <summary>
    /// Runs a detail report request through the same pipeline as AggregatedDetailQuery, and holds
    /// the filter rules both use: which filters are checked on each element, and how.
    /// </summary>
    internal class DetailQuery : AggregatedDetailQuery
    {
        protected DetailQuery(IHelper helper, ILog logger) : base(helper, logger)
        {
        }

        public static new DetailQuery Create(string connectionInfo, ILog logger)
        {
            return new DetailQuery(AgentPluginFactory.CreateHelper(connectionInfo, logger), logger);
        }

        public Task<JObject> Run(DetailReportRequest req, CancellationToken cancellationToken)
        {
            return Run(req.transformerName, req.timeZone, req.queryTimeout, new DataForQuerying(req, cancellationToken, helper));
        }

        /// <summary>
        /// A time zone id; none means UTC.
        /// </summary>
        public static TimeZoneInfo ParseTimeZoneString(string timeZone)
        {
            return Util.GetTimeZoneInfo(string.IsNullOrEmpty(timeZone) ? null : timeZone);
        }

        /// <summary>
        /// Filters on a date dimension set the query's window (DataPipelineCreator.GetQueryFilters);
        /// every other filter is checked on each element.
        /// </summary>
        public static bool IsPostFilterable(FilterDefinition definition)
        {
            return !DataPipelineCreator.IsDateDimension(definition.dimension);
        }

        /// <summary>
        /// An element passes when one of its values for the dimension matches the condition; an
        /// element without a value is matched as "".
        /// </summary>
        public static Predicate<DataElement> GetFilterPredicate(FilterDefinition definition)
        {
            return element =>
            {
                var values = element.GetDimensionValues(definition.dimension.ColumnDefinition);
                if (values == null || values.Length == 0)
                    values = new[] { "" };
                return Array.Exists(values, value => DataDimensionFilter.IsMatch(value ?? "", definition.filterCondition, definition.filter.FType));
            };
        }

        /// <summary>
        /// Compares the element's value of the fact with the filter's number (or range); an element
        /// without a value does not pass.
        /// </summary>
        public static Predicate<DataElement> GetDetailFilterPredicate(Tuple<DataFact, DetailFilter> factFilter)
        {
            var filter = factFilter.Item2;
            var condition = filter.value.ToString("R", Util.invc) + (filter.hivalue.HasValue ? "\n" + filter.hivalue.Value.ToString("R", Util.invc) : "");
            return element =>
            {
                var value = element.GetFact(factFilter.Item1.ColumnDefinition);
                return value.HasValue && DataDimensionFilter.IsMatch(value.Value.ToString("R", Util.invc), condition, filter.filterType);
            };
        }
    }
}
