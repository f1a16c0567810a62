/*
 * Parses a fixed-width ACD path report line into queue figures: the path reporting number, calls
 * waiting, active agents and the longest wait. A string is first wrapped in a RawACDEvent tagged
 * PathReport. The raw-event constructor lets the base run, stamps the schema version, and then
 * parses the record.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.DataObjects
{
    [Table("PathReportEvents")]
    public class PathReportEvent : ACDEventBase
    {
        public const int CurrentSchemaVersion = 1;

        public string PathReportingNumber { get; set; }
        public int NumberOfCallsWaiting { get; set; }
        public int NumberOfActiveAgents { get; set; }
        public int LongestCallWaitingSeconds { get; set; }

        /// <summary>
        /// Derived from the stored seconds and not persisted; 150 seconds becomes 00:02:30.
        /// </summary>
        [NotMapped]
        public TimeSpan LongestCallWaiting
        {
            get
            {
                return new TimeSpan(0, 0, this.LongestCallWaitingSeconds);
            }
        }

        /// <summary>
        /// Stamps the schema version even when no line is parsed.
        /// </summary>
        public PathReportEvent()
        {
            this.SchemaVersion = CurrentSchemaVersion;
        }

        /// <summary>
        /// Wraps the line with no server address, the current local time and a zero offset.
        /// </summary>
        public PathReportEvent(string line)
            : this(new RawACDEvent(line, ACDEventType.PathReport))
        {
        }

        public PathReportEvent(RawACDEvent rawEvent)
            : base(rawEvent)
        {
            this.SchemaVersion = CurrentSchemaVersion;

            ParseLine(rawEvent.Record);
        }

        private void ParseLine(string line)
        {
            // Any other kind of line leaves every report field at its default.
            if (IsACDEvent(line) && GetEventType(line) == ACDEventType.PathReport)
            {
                ParseLineCommon(line);

                this.PathReportingNumber = MiVBUtil.GetTruncatedString(line, 10, 3);
                // Int32.Parse throws on a blank or non-numeric field.
                this.NumberOfCallsWaiting = Int32.Parse(MiVBUtil.GetTruncatedString(line, 13, 3));
                this.NumberOfActiveAgents = Int32.Parse(MiVBUtil.GetTruncatedString(line, 16, 3));

                // These four characters are minutes then seconds, so "0230" gives 2 * 60 + 30 =
                // 150.
                var lcw = MiVBUtil.GetTruncatedString(line, 19, 4);
                var mins = MiVBUtil.ParseIntFromString(lcw.Substring(0, 2));
                var secs = MiVBUtil.ParseIntFromString(lcw.Substring(2, 2));

                this.LongestCallWaitingSeconds = mins * 60 + secs;
            }
        }
    }
}
