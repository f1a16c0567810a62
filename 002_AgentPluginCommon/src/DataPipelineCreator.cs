/*
 * Builds the pipeline parts by reflection and turns filter definitions into query filters.
 * GetDataTransformer finds the transformer class through GetType and sets its time zone and
 * timeout. ConnectDataRetrievers then creates each retriever type the transformer lists and
 * connects it, so it needs the transformer first. GetQueryFilters uses IsDateDimension to decide
 * which definitions bound a UTC interval (through ToUtc) and which give per-column values.
 */
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.DataRetrievers;
using AgentPluginCommon.DataTransformers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace AgentPluginCommon
{
    /// <summary>
    /// Builds a data pipeline from the plug-in's classes, found by name among the loaded
    /// assemblies: a transformer (constructor (IHelper, bool isDetail)) and its retrievers
    /// (constructor (IHelper)).
    /// </summary>
    public static class DataPipelineCreator
    {
        public static IDataTransformer GetDataTransformer(string name, TimeZoneInfo timeZone, int timeout, bool isDetail, IHelper helper)
        {
            // The class needs a public constructor taking (IHelper, bool); without one Activator
            // throws MissingMethodException.
            var transformer = (IDataTransformer)Activator.CreateInstance(GetType(name), helper, isDetail);
            transformer.Timezone = timeZone;
            transformer.QueryTimeout = timeout;
            return transformer;
        }

        public static void ConnectDataRetrievers(IDataTransformer transformer, List<DataRetriever> retrievers, IHelper helper)
        {
            foreach (var type in transformer.RetrieverTypes)
            {
                var retriever = (DataRetriever)Activator.CreateInstance(type, helper);
                // Connect throws InvalidOperationException when the transformer does not take this
                // retriever's item type.
                retriever.Connect(transformer);
                retrievers.Add(retriever);
            }
        }

        /// <summary>
        /// Filters on a date dimension bound the interval (in UTC, the values being in timeZone);
        /// EQ and IN filters on other dimensions give their values by the dimension's column.
        /// </summary>
        public static QueryFilters GetQueryFilters(List<FilterDefinition> filterDefinitions, TimeZoneInfo timeZone, IHelper helper)
        {
            var filters = new QueryFilters { FilterValues = new NameValueCollection() };
            foreach (var definition in filterDefinitions)
            {
                // Several values in one condition are separated by newlines; a null condition
                // becomes one empty value.
                var values = (definition.filterCondition ?? "").Split('\n');
                if (IsDateDimension(definition.dimension))
                {
                    var type = definition.filter.FType;
                    // GT and GTE set the same start bound, and LT and LTE set the same end bound.
                    // BETWEEN with "a\nb" sets start from a and end from b, so it needs two lines
                    // or values[1] throws IndexOutOfRangeException. Other filter types on a date
                    // dimension set nothing.
                    if (type == DataDimensionFilter.FilterType.GT || type == DataDimensionFilter.FilterType.GTE || type == DataDimensionFilter.FilterType.BETWEEN)
                        filters.IntervalStart = ToUtc(values[0], timeZone);
                    if (type == DataDimensionFilter.FilterType.LT || type == DataDimensionFilter.FilterType.LTE)
                        filters.IntervalEnd = ToUtc(values[0], timeZone);
                    if (type == DataDimensionFilter.FilterType.BETWEEN)
                        filters.IntervalEnd = ToUtc(values[1], timeZone);
                }
                else if (definition.filter.FType == DataDimensionFilter.FilterType.EQ || definition.filter.FType == DataDimensionFilter.FilterType.IN)
                {
                    // Each line is added under the dimension's column, so an IN condition "x\ny"
                    // gives that column the values x and y; other filter types add nothing here.
                    foreach (var value in values)
                        filters.FilterValues.Add(definition.dimension.ColumnDefinition, value);
                }
            }
            return filters;
        }

        public static bool IsDateDimension(DataDimension dimension)
        {
            // Any type name beginning with "Date" in any case counts, such as "date" or
            // "DateTime"; a null type is not a date.
            return dimension.DataType != null && dimension.DataType.StartsWith("Date", StringComparison.OrdinalIgnoreCase);
        }

        private static UtcDateTime ToUtc(string value, TimeZoneInfo timeZone)
        {
            var time = DateTime.Parse(value, Utilities.Util.invc);
            // A value parsed with Utc kind is kept as it is; any other is read as a clock time in
            // timeZone and converted to UTC.
            return new UtcDateTime(time.Kind == DateTimeKind.Utc ? time : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), timeZone));
        }

        /// <summary>
        /// The class of that full or simple name in the loaded assemblies.
        /// </summary>
        public static Type GetType(string name)
        {
            // Scans every type of every loaded assembly on each call.
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).ToList();
            // An exact full-name match wins over a simple-name match; among several matches of
            // either kind, the first in assembly order is taken.
            return types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name)
                ?? throw new TypeLoadException("No class named " + name + " is loaded");
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load come back as null and are dropped, so one broken
                // assembly does not stop the search.
                return e.Types.Where(t => t != null);
            }
        }
    }
}
