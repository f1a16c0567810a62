using System;
using System.Globalization;
using System.Text;

namespace MiVBCommon.Migrations
{
    /// <summary>
    /// Builds T-SQL that turns a UTC datetime column into a time zone's local time, one offset per
    /// stretch between the zone's offset changes.
    /// </summary>
    public static class TimeOffsetSqlGenerator
    {
        /// <summary>
        /// Offsets are looked up hour by hour from from to to (both UTC); values before from take
        /// the first offset and values after to the last.
        /// </summary>
        public static string AdjustForTimeZone(string column, TimeZoneInfo timeZone, DateTime from, DateTime to)
        {
            var sql = new StringBuilder("CASE");
            var start = DateTime.SpecifyKind(from, DateTimeKind.Utc);
            var end = DateTime.SpecifyKind(to, DateTimeKind.Utc);
            var offset = timeZone.GetUtcOffset(start);
            for (var hour = start.AddHours(1); hour <= end; hour = hour.AddHours(1))
            {
                var next = timeZone.GetUtcOffset(hour);
                if (next != offset)
                {
                    sql.AppendFormat(CultureInfo.InvariantCulture, " WHEN {0} < '{1:yyyy-MM-ddTHH:mm:ss}' THEN DATEADD(MINUTE, {2}, {0})", column, hour, (int)offset.TotalMinutes);
                    offset = next;
                }
            }
            return sql.AppendFormat(CultureInfo.InvariantCulture, " ELSE DATEADD(MINUTE, {1}, {0}) END", column, (int)offset.TotalMinutes).ToString();
        }
    }
}
