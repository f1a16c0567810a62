/*
 * Describes a filter on one data dimension as an operator plus a condition string, in which
 * several values or the two range bounds are separated by newlines. IsMatch evaluates a string
 * against that condition in memory. ToString and FormatFilterCondition render the filter as quoted
 * query text. ExportFilterType and ParseFilterType map each operator to a short code and back. A
 * filter set groups filters, keeps a back-reference from each filter to itself, and joins their
 * text with "and".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace AgentPluginCommon.DataObjects
{
    public class DataDimensionFilter
    {
        public DataDimensionFilter() { }

        /// <summary>
        /// Each member has a short code in ExportFilterType and an operator word in FilterTypeOper.
        /// </summary>
        public enum FilterType
        {
            IN, NIN, EQ, NEQ,
            GT, LT, GTE, LTE,
            BETWEEN, LIKE, REGEXP, NOTBETWEEN
        }

        [XmlAttribute]
        public virtual long Id { get; set; }

        [XmlAttribute]
        public virtual int DimensionIndex { get; set; }

        [XmlAttribute]
        public virtual FilterType FType { get; set; }

        [XmlElement]
        public virtual string FilterCondition { get; set; }

        /// <summary>
        /// Evaluated by IsPlainMatch with the same FType as FilterCondition.
        /// </summary>
        [XmlAttribute]
        public virtual string FilterConditionPlain { get; set; }

        /// <summary>
        /// Excluded from JSON because the set's Filters list contains this filter, so serializing
        /// both directions would loop.
        /// </summary>
        [JsonIgnore]
        public virtual DataDimensionFilterSet FilterSet { get; set; }

        [XmlAttribute]
        public virtual int ProxyIndex { get; set; }

        [JsonIgnore]
        public virtual bool IsProxy
        {
            // Only positive values mark a proxy; zero and negatives do not.
            get { return ProxyIndex > 0; }
        }

        public virtual bool GroupOthers { get; set; }

        public virtual bool IsPlainMatch(string content)
        {
            return IsMatch(content, FilterConditionPlain, this.FType);
        }

        public virtual bool IsMatch(string content)
        {
            return IsMatch(content, FilterCondition, this.FType);
        }

        /// <summary>
        /// Comparisons are case-sensitive. Multi-value and range conditions are split on '\n' only,
        /// so a condition written with "\r\n" leaves a trailing '\r' on every value but the last.
        /// </summary>
        public static bool IsMatch(string content, string filterCondition, FilterType FType)
        {
            DateTime tstamp, tstampf, tstampt;
            double num, numf, numt;
            switch (FType)
            {
                case FilterType.EQ:
                    return filterCondition.Equals(content);
                case FilterType.NEQ:
                    // Content equal to "__ALL__" never matches a negative filter (NEQ or NIN),
                    // whatever the condition holds.
                    return !filterCondition.Equals(content) && !"__ALL__".Equals(content);
                case FilterType.IN:
                    // Example: condition "a\nb" matches "b" but not "B" or "a b".
                    return Array.Exists(filterCondition.Split('\n'), s => s.Equals(content));
                case FilterType.NIN:
                    return !"__ALL__".Equals(content) &&
                           !Array.Exists(filterCondition.Split('\n'), s => s.Equals(content));
                case FilterType.LIKE:
                    // '%' becomes ".*", every other character is escaped, and the pattern is
                    // anchored at both ends. Example: "ab%z" becomes ^ab.*z$, which matches "abz"
                    // and "abcz" but not "xabz"; '_' is matched literally.
                    return Regex.IsMatch(content, "^" + string.Join(".*",
                               from s in filterCondition.Split('%')
                               select Regex.Escape(s)) + "$");
                case FilterType.REGEXP:
                    // Unanchored, so the pattern may match anywhere inside the content.
                    return Regex.IsMatch(content, filterCondition);
                case FilterType.GT:
                    // Tried in order: as numbers when both sides parse, then as dates when both
                    // parse, else as culture-aware strings. Example: "10" > "9" is true
                    // numerically, whereas the string comparison would rank "10" first.
                    if (double.TryParse(content, out num) && double.TryParse(filterCondition, out numt))
                    {
                        return num > numt;
                    }
                    if (DateTime.TryParse(content, out tstamp) && DateTime.TryParse(filterCondition, out tstampt))
                    {
                        return tstamp > tstampt;
                    }
                    return string.Compare(content, filterCondition) > 0;
                case FilterType.LT:
                    if (double.TryParse(content, out num) && double.TryParse(filterCondition, out numt))
                    {
                        return num < numt;
                    }
                    if (DateTime.TryParse(content, out tstamp) && DateTime.TryParse(filterCondition, out tstampt))
                    {
                        return tstamp < tstampt;
                    }
                    return string.Compare(content, filterCondition) < 0;
                case FilterType.GTE:
                    if (double.TryParse(content, out num) && double.TryParse(filterCondition, out numt))
                    {
                        return num >= numt;
                    }
                    if (DateTime.TryParse(content, out tstamp) && DateTime.TryParse(filterCondition, out tstampt))
                    {
                        return tstamp >= tstampt;
                    }
                    return string.Compare(content, filterCondition) >= 0;
                case FilterType.LTE:
                    if (double.TryParse(content, out num) && double.TryParse(filterCondition, out numt))
                    {
                        return num <= numt;
                    }
                    if (DateTime.TryParse(content, out tstamp) && DateTime.TryParse(filterCondition, out tstampt))
                    {
                        return tstamp <= tstampt;
                    }
                    return string.Compare(content, filterCondition) <= 0;
                case FilterType.BETWEEN:
                    // Needs at least two lines, lower bound then upper; further lines are ignored.
                    // Both bounds are inclusive. Example: "5\n10" matches 5, 7.5 and 10 but not
                    // 10.5.
                    var fields = filterCondition.Split('\n');
                    if (double.TryParse(content, out num) && double.TryParse(fields[0], out numf) &&
                        double.TryParse(fields[1], out numt))
                    {
                        return num >= numf && num <= numt;
                    }
                    if (DateTime.TryParse(content, out tstamp) && DateTime.TryParse(fields[0], out tstampf) &&
                        DateTime.TryParse(fields[1], out tstampt))
                    {
                        return tstamp >= tstampf && tstamp <= tstampt;
                    }
                    return string.Compare(content, fields[0]) >= 0 && string.Compare(content, fields[1]) <= 0;
                case FilterType.NOTBETWEEN:
                    // Negates the whole BETWEEN result, including its date and string fallbacks.
                    return !IsMatch(content, filterCondition, FilterType.BETWEEN);
                default:
                    // Reached only for values outside the declared members, such as a cast
                    // integer.
                    throw new ArgumentException("Unknown filter type");
            }
        }

        /// <summary>
        /// Gives the query operator word that FormatFilterCondition places before the quoted
        /// values.
        /// </summary>
        public static string FilterTypeOper(FilterType ftype)
        {
            switch (ftype)
            {
                case FilterType.EQ:
                    return "=";
                case FilterType.IN:
                    return "in";
                case FilterType.GT:
                    return ">";
                case FilterType.LT:
                    return "<";
                case FilterType.GTE:
                    return ">=";
                case FilterType.LTE:
                    return "<=";
                case FilterType.NEQ:
                    return "!=";
                case FilterType.NIN:
                    return "not in";
                case FilterType.LIKE:
                    return "like";
                case FilterType.REGEXP:
                    return "regexp";
                case FilterType.BETWEEN:
                    return "between";
                case FilterType.NOTBETWEEN:
                    return "not between";
                default:
                    throw new ArgumentException("Unknown filter type", "ftype");
            }
        }

        /// <summary>
        /// Parsed by ParseMultiValueCondition and stored in MVCondition; IsMatch does not read it.
        /// </summary>
        public enum MultiValueCondition { Any, All, Exact, None }

        [XmlAttribute]
        public virtual string FilterTypeString
        {
            get { return ExportFilterType(this.FType); }
        }

        public virtual string FilterTypeOperator
        {
            get { return FilterTypeOper(this.FType); }
        }

        public static string EscapeSQLString(string sqlString)
        {
            // Doubles single quotes so a value stays inside its quoted literal. Example: O'Brien
            // becomes O''Brien.
            return sqlString.Replace("'", "''");
        }

        /// <summary>
        /// All values are rendered as quoted strings. Examples: IN with "a\nb'c" gives in
        /// ('a','b''c'), and BETWEEN with "1\n5" gives between '1' and '5'.
        /// </summary>
        public static string FormatFilterCondition(FilterType ftype, string filterCondition)
        {
            switch (ftype)
            {
                case FilterType.BETWEEN:
                case FilterType.NOTBETWEEN:
                    var between = filterCondition.Split('\n');
                    return string.Format("{0} '{1}' and '{2}'",
                        FilterTypeOper(ftype), EscapeSQLString(between[0]), EscapeSQLString(between[1]));
                case FilterType.EQ:
                case FilterType.NEQ:
                case FilterType.GT:
                case FilterType.LT:
                case FilterType.GTE:
                case FilterType.LTE:
                case FilterType.LIKE:
                case FilterType.REGEXP:
                    return string.Format("{0} '{1}'", FilterTypeOper(ftype), EscapeSQLString(filterCondition));
                case FilterType.IN:
                case FilterType.NIN:
                    var values = filterCondition.Split('\n');
                    return string.Format("{0} ('{1}')",
                        FilterTypeOper(ftype), string.Join("','", Array.ConvertAll(values, e => EscapeSQLString(e))));
                default:
                    throw new ArgumentException("Unknown filter type", "ftype");
            }
        }

        public override string ToString()
        {
            // Bit 128 of DimensionIndex chooses mapped values over dimension values, and the low
            // seven bits give the index. Example: 130 renders mapEntry.MappedValues[2], while 5
            // renders dsitem.DimensionValues[5].
            if ((this.DimensionIndex & 128) != 128)
            {
                return string.Format("dsitem.DimensionValues[{0}].StringValue {1}",
                    this.DimensionIndex, FormatFilterCondition(FType, FilterCondition));
            }
            else
            {
                return string.Format("mapEntry.MappedValues[{0}].StringValue {1}",
                    this.DimensionIndex & 127, FormatFilterCondition(FType, FilterCondition));
            }
        }

        /// <summary>
        /// Unknown values fall back to "in" instead of throwing, unlike FilterTypeOper.
        /// </summary>
        public static string ExportFilterType(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.IN:
                    return "in";
                case FilterType.NIN:
                    return "nin";
                case FilterType.GT:
                    return "gt";
                case FilterType.LT:
                    return "lt";
                case FilterType.EQ:
                    return "eq";
                case FilterType.LTE:
                    return "lte";
                case FilterType.GTE:
                    return "gte";
                case FilterType.BETWEEN:
                    return "btwn";
                case FilterType.NOTBETWEEN:
                    return "nbtwn";
                case FilterType.NEQ:
                    return "neq";
                case FilterType.LIKE:
                    return "like";
                case FilterType.REGEXP:
                    return "regexp";
                default:
                    return "in";
            }
        }

        /// <summary>
        /// Mirrors ExportFilterType, so all twelve members round-trip. Matching is case-sensitive,
        /// and any unrecognized code, including null or "GT", yields IN.
        /// </summary>
        public static FilterType ParseFilterType(string filterType)
        {
            switch (filterType)
            {
                case "in":
                    return FilterType.IN;
                case "nin":
                    return FilterType.NIN;
                case "gt":
                    return FilterType.GT;
                case "lt":
                    return FilterType.LT;
                case "eq":
                    return FilterType.EQ;
                case "lte":
                    return FilterType.LTE;
                case "gte":
                    return FilterType.GTE;
                case "btwn":
                    return FilterType.BETWEEN;
                case "nbtwn":
                    return FilterType.NOTBETWEEN;
                case "neq":
                    return FilterType.NEQ;
                case "like":
                    return FilterType.LIKE;
                case "regexp":
                    return FilterType.REGEXP;
                default:
                    return FilterType.IN;
            }
        }

        public static MultiValueCondition ParseMultiValueCondition(string condition)
        {
            MultiValueCondition result;
            // Enum.TryParse here is case-sensitive, so "All" gives All but "all" falls back to
            // Any. It also accepts numeric strings.
            if (string.IsNullOrEmpty(condition) || !Enum.TryParse(condition, out result))
                result = MultiValueCondition.Any;
            return result;
        }

        [XmlAttribute]
        public virtual MultiValueCondition MVCondition
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Groups the filters on one data source; ToString combines them with "and".
    /// </summary>
    public class DataDimensionFilterSet
    {
        [XmlAttribute]
        public virtual long Id { get; set; }

        [XmlAttribute]
        public virtual string Name { get; set; }

        private ICollection<DataDimensionFilter> m_filters;
        [XmlArray]
        public virtual ICollection<DataDimensionFilter> Filters
        {
            // Creates a list on demand, so the getter never returns null even after null was
            // assigned.
            get { return m_filters ?? (m_filters = new List<DataDimensionFilter>()); }
            set { m_filters = value; }
        }

        [XmlAttribute]
        public virtual long DataSourceInstanceId { get; set; }

        public override string ToString()
        {
            // An empty set renders as an empty string.
            return string.Join(" and ", (from f in Filters select f.ToString()).ToArray());
        }

        public virtual void AddFilter(int dimensionIndex, DataDimensionFilter.FilterType ftype, IEnumerable<String> values)
        {
            // Joins with '\n', the separator IsMatch and FormatFilterCondition split on.
            AddFilter(dimensionIndex, ftype, string.Join("\n", values));
        }

        public virtual void AddFilter(int dimensionIndex, DataDimensionFilter.FilterType ftype, string filterCondition)
        {
            // Sets the back-reference to this set; Id, ProxyIndex and the other properties keep
            // their defaults.
            Filters.Add(new DataDimensionFilter()
                            {
                                FilterSet = this,
                                DimensionIndex = dimensionIndex,
                                FType = ftype,
                                FilterCondition = filterCondition
                            });
        }
    }
}
