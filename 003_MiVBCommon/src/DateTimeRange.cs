using System;
using System.Collections.Generic;
using System.Globalization;
using AgentPluginCommon.Utilities;

namespace MiVBCommon
{
    public struct DateTimeRange : IEquatable<DateTimeRange>
    {
        private static readonly char[] splitter = new[] { '/' };

        public DateTime Start { get; }
        public DateTime End { get; }

        public DateTimeRange(DateTime start, DateTime end)
        {
            if (end < start) throw new ArgumentException("End can not be before start", nameof(end));
            Start = start;
            End = end;
        }

        public static DateTimeRange Parse(string str)
        {
            var data = str.Split(splitter);
            // Round-trip parsing keeps each time's kind, so a UTC range parses back as UTC.
            return new DateTimeRange(DateTime.Parse(data[0], null, DateTimeStyles.RoundtripKind), DateTime.Parse(data[1], null, DateTimeStyles.RoundtripKind));
        }

        public override bool Equals(object obj)
        {
            if (obj is DateTimeRange)
            {
                var other = (DateTimeRange)obj;
                return Equals(other);
            }
            return false;
        }

        public bool Equals(DateTimeRange other)
        {
            return other.Start == Start && other.End == End;
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ End.GetHashCode();
        }

        public override string ToString()
        {
            return Start.ToString("O") + "/" + End.ToString("O");
        }

        /// <summary>
        /// Gets the parts of our range that don't intersect with any existing ranges.
        /// The results are sorted by start date and do not overlap.
        /// </summary>
        public List<DateTimeRange> Merge(IEnumerable<DateTimeRange> existing)
        {
            var remaining = this;
            var foundRanges = new List<DateTimeRange>(existing);
            var resultRanges = new List<DateTimeRange>();
            // Only ranges with real overlap count; ranges that merely touch are skipped. They are
            // walked in the given order, so existing should be sorted by Start. Example: 0–10
            // against 2–4 and 6–12 gives 0–2 and 4–6. A range that ends inside time already
            // covered leaves the remainder where it is.
            foreach (var r in foundRanges.FindAll(r => r.Start < remaining.End && r.End > remaining.Start))
            {
                if (r.Start > remaining.Start) resultRanges.Add(new DateTimeRange(remaining.Start, r.Start));
                if (r.End < remaining.End) remaining = new DateTimeRange(Util.MaxDate(r.End, remaining.Start), remaining.End);
                else remaining = new DateTimeRange(remaining.End, remaining.End);
            }
            if (remaining.Start < remaining.End) resultRanges.Add(remaining);

            return resultRanges;
        }

        /// <summary>
        /// Splits our range into regular chunks.
        /// </summary>
        public List<DateTimeRange> Split(TimeSpan length)
        {
            var results = new List<DateTimeRange>();
            var start = Start;
            DateTime dateEnd;
            do
            {
                dateEnd = start + length;
                if (dateEnd > End) dateEnd = End;
                results.Add(new DateTimeRange(start, dateEnd));
                start = dateEnd;
            } while (dateEnd < End);
            return results;
        }

        /// <summary>
        /// Removes all portions of the ranges that overlap with this range.
        /// </summary>
        public List<DateTimeRange> RemoveFrom(IEnumerable<DateTimeRange> ranges)
        {
            var orderedRanges = new List<DateTimeRange>();
            foreach (var r in ranges)
            {
                // Ranges that only touch this one are kept whole. A range spanning this one comes
                // back as two pieces, and output follows input order.
                if (r.End <= Start || r.Start >= End)
                {
                    orderedRanges.Add(r);
                }
                else
                {
                    if (r.Start < Start) orderedRanges.Add(new DateTimeRange(r.Start, Start));
                    if (r.End > End) orderedRanges.Add(new DateTimeRange(End, r.End));
                }
            }
            return orderedRanges;
        }

        /// <summary>
        /// Returns the union of this range and the others.
        /// </summary>
        public List<DateTimeRange> Union(IEnumerable<DateTimeRange> ranges)
        {
            return Union(ranges, new[] { this });
        }

        /// <summary>
        /// Unions the two sets of ranges
        /// </summary>
        public static List<DateTimeRange> Union(IEnumerable<DateTimeRange> ranges, IEnumerable<DateTimeRange> moreRanges)
        {
            var orderedRanges = new List<DateTimeRange>(ranges);
            orderedRanges.AddRange(moreRanges);
            orderedRanges.Sort(Comparer);
            var results = new List<DateTimeRange>();
            foreach (var range in orderedRanges)
            {
                if (results.Count == 0)
                {
                    results.Add(range);
                    continue;
                }
                else
                {
                    var lastIndex = results.Count - 1;
                    var lastRange = results[lastIndex];
                    // Touching ranges (Start equal to the last End) are joined too.
                    if (range.Start <= lastRange.End)
                    {
                        // A range inside the last result is absorbed without change.
                        if (range.End > lastRange.End)
                        {
                            results[lastIndex] = new DateTimeRange(lastRange.Start, range.End);
                        }
                        continue;
                    }
                }
                results.Add(range);
            }

            return results;
        }

        public static readonly DateTimeRangeComparer Comparer = new DateTimeRangeComparer();
    }
}
