/*
 * Orders DateTimeRange values by Start, and equal starts by End, so the earlier-ending range sorts
 * first.
 */
using System;
using System.Collections.Generic;

namespace MiVBCommon
{
    public class DateTimeRangeComparer : IComparer<DateTimeRange>
    {
        public int Compare(DateTimeRange x, DateTimeRange y)
        {
            var cmpr = x.Start.CompareTo(y.Start);
            if (cmpr == 0)
                cmpr = x.End.CompareTo(y.End);
            return cmpr;
        }
    }
}
