/*
 * DetailFilter holds one numeric comparison against a fact, addressed by index, and renders it as
 * a text fragment made of an operator and its values. SummaryDataSegment bundles a JSON array with
 * optional start and end times and an update-info string. Both are immutable once constructed.
 */
using System;
using AgentPluginCommon.Utilities;
using AgentPluginCommon.DataObjects;
using Newtonsoft.Json.Linq;

namespace AgentPluginCommon.DataObjects
{
	public class DetailFilter
	{
		public readonly int factIndex;
		public readonly double value;
		public readonly DataDimensionFilter.FilterType filterType;
		public readonly double? hivalue;

		public DetailFilter(int factIndex, DataDimensionFilter.FilterType filterType, double value, double? hivalue)
		{
			this.factIndex = factIndex;
			this.filterType = filterType;
			this.value = value;
			this.hivalue = hivalue;
		}

		/// <summary>
		/// The result starts with a space and holds no column name, so it is meant to follow a
		/// column expression directly.
		/// </summary>
		public string ToFilterString()
		{
			switch (filterType)
			{
				case DataDimensionFilter.FilterType.BETWEEN:
				case DataDimensionFilter.FilterType.NOTBETWEEN:
					// Range operators need hivalue. If it is null, hivalue.Value throws
					// InvalidOperationException. For example, value 1.5 and hivalue 3 give "
					// <oper> 1.5 and 3", where <oper> is whatever FilterTypeOper returns.
					return string.Format(Util.invc, " {0} {1} and {2}", DataDimensionFilter.FilterTypeOper(filterType), value, hivalue.Value);
				case DataDimensionFilter.FilterType.EQ:
				case DataDimensionFilter.FilterType.NEQ:
				case DataDimensionFilter.FilterType.GT:
				case DataDimensionFilter.FilterType.LT:
				case DataDimensionFilter.FilterType.GTE:
				case DataDimensionFilter.FilterType.LTE:
					// Values are formatted with the invariant culture, so the decimal separator is
					// always a point.
					return string.Format(Util.invc, " {0} {1}", DataDimensionFilter.FilterTypeOper(filterType), value);
				// Any filter type that is neither a range nor a single comparison cannot be
				// expressed as a numeric value filter here, so it is rejected.
				default:
					throw new InvalidOperationException("Can not create a value filter using filter type operator " + filterType);
			}
		}
	}

	internal class SummaryDataSegment
	{
		public readonly JArray data;
		public readonly UtcDateTime? startTime;
		public readonly UtcDateTime? endTime;
		public readonly string updateInfo;

		public SummaryDataSegment(JArray data, UtcDateTime? startTime, UtcDateTime? endTime, string updateInfo)
		{
			this.data = data;
			this.startTime = startTime;
			this.endTime = endTime;
			this.updateInfo = updateInfo;
		}
	}
}
