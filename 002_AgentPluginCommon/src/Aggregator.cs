using System;

namespace AgentPluginCommon {
	/// <summary>
	/// Represents the state of a summation process of a
	/// set of double values, with no upper limit on the number
	/// of times Accumulate can be called.
	/// </summary>
	internal abstract class Aggregator {
		public abstract void Accumulate(double? val);
		public abstract double? GetResult();

		/// <summary>
		/// Matching is exact and case-sensitive. Any other value, including null, gives a sum.
		/// </summary>
		public static Func<Aggregator> GetFactory(string aggregateType) {
			if (aggregateType == "MAX")
				return () => new MaxAggregator();
			if (aggregateType == "AVG")
				return () => new AvgAggregator();
			return () => new SumAggregator();
		}
	}

	/// <summary>
	/// Aggregate maintains a sumamtion of incoming values
	/// </summary>
	internal class SumAggregator : Aggregator {
		private double? total;

		public override void Accumulate(double? val) {
			// Null values are skipped. A group whose values were all null yields null, not 0.
			if (!val.HasValue) return;
			total = total.HasValue
				? total + val.Value
				: val;
		}

		public override double? GetResult() {
			return total;
		}
	}

	/// <summary>
	/// Aggregate maintains a maximum value of incoming values
	/// </summary>
	internal class MaxAggregator : Aggregator {
		private double? max;

		public override void Accumulate(double? val) {
			// Null values are skipped. The result stays null until the first value arrives.
			if (val.HasValue && (!max.HasValue || val.Value > max.Value)) {
				max = val;
			}
		}

		public override double? GetResult() {
			return max;
		}
	}

	/// <summary>
	/// Aggregate instance represents an average value of incoming
	/// values.  This is implemented as a sum aggregator and a
	/// counter, the average being calculated when the result is
	/// requested.
	/// </summary>
	internal class AvgAggregator : SumAggregator {
		private int count;

		public override void Accumulate(double? val) {
			if (val.HasValue) {
				// Only non-null values are counted. For example, 2, null, 4 gives 6 / 2 = 3.
				count++;
				base.Accumulate(val);
			}
		}

		public override double? GetResult() {
			if (count == 0)
				return null;
			return base.GetResult() / count;
		}
	}
}
