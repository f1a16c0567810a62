using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace AgentCommon
{
	/// <summary>
	/// Accumulates timed samples into a running total, a maximum and a power-of-two histogram of
	/// durations in ticks.
	/// </summary>
	public class TimingTracker
	{
		#region Fields

		/// <summary>
		/// Stopwatch that tracks the run time of this code.
		/// </summary>
		private readonly Stopwatch stopwatch = new Stopwatch();

		/// <summary>
		/// times[i] is the number of times the duration of the code lies between 2 ^ i and 2 ^ (i + 1).
		/// </summary>
		private readonly int[] times = new int[63];

		/// <summary>
		/// Maximum time ever reached by this code.
		/// </summary>
		private TimeSpan max = TimeSpan.Zero;

		#endregion

		#region Methods

		/// <summary>
		/// Call this method to time the run time of some code.
		/// </summary>
		/// <returns>
		/// Keep an object alive while tracking some code.
		/// 
		/// Example:
		/// using (tracker.Track()) {
		///		RunSomeCode();
		/// }
		/// </returns>
		public IDisposable Track()
		{
			// The stopwatch resumes when the returned object is created and pauses when it is
			// disposed, so it only counts time spent inside Track blocks.
			return new Disposable(this);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The number of times this code has been tracked.
		/// </summary>
		public int SampleCount { get { return times.Sum(); } }

		/// <summary>
		/// The total amount of time tracked.
		/// </summary>
		public TimeSpan Elapsed { get { return stopwatch.Elapsed; } }

		/// <summary>
		/// The average tracked time.
		/// </summary>
		public TimeSpan Average
		{
			get
			{
				int count = SampleCount;

				if (count == 0)
				{
					return TimeSpan.Zero;
				}

				// Integer tick division truncates; for example, 10 ticks over 3 samples gives 3
				// ticks.
				return new TimeSpan(stopwatch.Elapsed.Ticks / count);
			}
		}

		/// <summary>
		/// The largest time ever tracked.
		/// </summary>
		public TimeSpan Max { get { return max; } }

		/// <summary>
		/// Key = the power of two representing a duration of time in ticks that no samples were less than but some samples were greater than.
		/// 
		/// Value = the number of samples whose duration lies between this power of two and the next.
		/// </summary>
		public IEnumerable<KeyValuePair<long, int>> Distribution
		{
			get { return times.Select((count, i) => new KeyValuePair<long, int>(1L << i, count)).Where(x => x.Value > 0); }
		}

		/// <summary>
		/// An estimate of the median tracked duration: the middle of the power-of-two range of ticks that holds it.
		/// </summary>
		public TimeSpan Median
		{
			get
			{
				// This is the rank of the median sample: 5 samples give the 3rd, and 4 samples
				// also give the 3rd.
				int half = SampleCount / 2 + 1;

				int sum = 0;

				for (int i = 0; i < times.Length; i++)
				{
					sum += times[i];

					// Stops at the first bucket whose running count reaches the median rank.
					if (sum >= half)
					{
						// The shift binds after the subtraction, so this is 3 << (i - 1), the
						// midpoint of [2^i, 2^(i+1)); for example, i = 3 gives 12 ticks, between 8
						// and 16. Bucket 0 holds zero- and one-tick samples and gives one tick.
						return TimeSpan.FromTicks(i == 0 ? 1L : 3L << i - 1);
					}
				}

				// This is reached when nothing has been tracked.
				return TimeSpan.Zero;
			}
		}

		#endregion

		#region ToString

		public override string ToString()
		{
			return Elapsed + " (Count: " + SampleCount + "; Avg: " + Average + "; Max: " + Max + "; Median: " + Median + ")";
		}

		#endregion

		#region Nested Classes

		/// <summary>
		/// Use TimingTracker.Track to create this object when some code must be timed.
		/// </summary>
		private sealed class Disposable : IDisposable
		{
			#region Fields

			/// <summary>
			/// TimingTracker that will record the result of this sample.
			/// </summary>
			private readonly TimingTracker tracker;

			/// <summary>
			/// Elapsed time upon entering Disposable.
			/// </summary>
			private readonly TimeSpan elapsedStart;

			#endregion

			#region Constructor

			internal Disposable(TimingTracker tracker)
			{
				this.tracker = tracker;

				// The stopwatch total from before this sample, subtracted on dispose to get this
				// sample's duration.
				elapsedStart = tracker.stopwatch.Elapsed;

				tracker.stopwatch.Start();
			}

			#endregion

			#region Dispose

			public void Dispose()
			{
				tracker.stopwatch.Stop();

				TimeSpan elapsed = tracker.stopwatch.Elapsed - elapsedStart;

				if (elapsed > tracker.max)
				{
					tracker.max = elapsed;
				}

				// find the highest power of two not greater than elapsed.Ticks
				int index = HighestBit((ulong) elapsed.Ticks);

				// A zero-tick duration also lands in bucket 0, next to 1-tick samples.
				tracker.times[index]++;
			}

			#endregion

			#region Bit Math

			/// <summary>
			/// Binary search for the index of the highest set bit, halving the step from 32 down to
			/// 1; for example, 40 (101000) gives 5. A value of 0 gives 0.
			/// </summary>
			private static int HighestBit(ulong value)
			{
				int shift = 0;

				int step = 32;

				while (step > 0)
				{
					ulong shifted = value >> step;

					if (shifted != 0)
					{
						shift += step;
						value = shifted;
					}

					step >>= 1;
				}

				return shift;
			}

			#endregion
		}

		#endregion
	}
}
