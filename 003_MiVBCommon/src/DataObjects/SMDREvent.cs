/*
 * Parses one fixed-width SMDR line into call detail fields. The raw-event constructor keeps the
 * raw record, sanitizes its creation stamps and then parses the line. GetStartTime builds the
 * start from the date and time columns plus the raw record's offset, and the call length is
 * converted to whole seconds. Every other field is cut out at its own absolute offset, so moving
 * one field does not shift the others.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
	[Table("SMDREvents")]
	public class SMDREvent : EventBase<RawSMDREvent>
	{
        /// <summary>
        /// SystemConfig copies this value into CurrentSMDREventSchema, and every SMDREvent built
        /// here stamps it as its SchemaVersion.
        /// </summary>
        public const long CurrentSchemaVersion = 7;

        public string LongCall { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime StartDateTimeUTC { get; set; }

        public long Duration { get; set; }
        public string CallingParty { get; set; }
        public bool Attendant { get; set; }
        public int? TimeToAnswer { get; set; }
        public string DigitsDialed { get; set; }
        public string MeterPulses { get; set; }
        public string CallCompletionStatus { get; set; }
        public string CallForwardFlags { get; set; }
        public string CalledParty { get; set; }
        public string LDNCalled { get; set; }
        public string Transfer { get; set; }
        public string ThirdParty { get; set; }
        public string AccountCode { get; set; }
        public string RouteOptimizationFlag { get; set; }

        public string SystemIdentifier { get; set; }
        public string MLPPPrecedenceLevel { get; set; }

        public string ANI { get; set; }
        public string DNIS { get; set; }

        public string SuiteIdentifier { get; set; }
        public string CallIdentifier { get; set; }
        public string CallSequenceIdentifier { get; set; }

        public string AssociatedCallIdentifier { get; set; }
        public string TBCTIdentifier { get; set; }

        public string CallingExternalHotDeskUser { get; set; }
        public string CalledExternalHotDeskUser { get; set; }

        public string CallingPartyLocationIdentifier { get; set; }
        public string CalledPartyLocationIdentifier { get; set; }

        /// <summary>
        /// Sets only the schema version and leaves RawEvent null.
        /// </summary>
        public SMDREvent()
        {
            SchemaVersion = CurrentSchemaVersion;
        }

        /// <summary>
        /// Goes through a RawSMDREvent with no server, the current local time and a zero offset.
        /// </summary>
        public SMDREvent(string line) 
            : this(new RawSMDREvent(line))
        {
        }

        /// <summary>
        /// RawEvent and CreatedDate must be set before ParseLine runs. GetStartTime reads
        /// RawEvent.TimeOffset and uses CreatedDate as both its fallback and the year it anchors
        /// to.
        /// </summary>
        public SMDREvent(RawSMDREvent rawEvent)
        {
            this.RawEvent = rawEvent;
            CreatedDate = MiVBUtil.SanitizeDateTime(rawEvent.CreatedDate, DateTimeProvider.Now);
            CreatedDateUTC = MiVBUtil.SanitizeDateTime(rawEvent.CreatedDateUTC, DateTimeProvider.UtcNow);

            SchemaVersion = CurrentSchemaVersion;
            ParseLine(rawEvent.Record);
        }

        /// <summary>
        /// Rejects null, empty strings, and lines longer than 208 characters.
        /// </summary>
        private static bool InvalidRawEvent(string rawEvent)
        {
            return string.IsNullOrEmpty(rawEvent) || (rawEvent.Length > 208);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a rejected string. None of the constructors call
        /// it, so callers must run it themselves.
        /// </summary>
        public void ValidateSMDREvent(string eventStr)
        {
            if (InvalidRawEvent(eventStr))
                throw new ArgumentOutOfRangeException(nameof(eventStr), "Event string failed validation.");

            MiVBUtil.GetIndexInAlphabet(this.CallSequenceIdentifier);
        }

        private void ParseLine(string line)
        {
            // Positions in this method are 0-index based, as opposed to the documentation,
            // for which they are 1-index based
            this.LongCall = MiVBUtil.GetTruncatedString(line, 0, 1);

            // The parsed start passes through MiVBUtil.SanitizeDateTime with CreatedDate as its
            // fallback, and the UTC copy is derived from that result.
            this.StartDateTime = MiVBUtil.SanitizeDateTime(GetStartTime(line, this.CreatedDate), this.CreatedDate);
            this.StartDateTimeUTC = this.StartDateTime.ToUniversalTime();

            // set the callLength
            this.Duration = 0;
            // The field reads hhhh:mm:ss, so "0001:02:03" gives 3600 + 120 + 3 = 3723 seconds. A
            // blank field leaves Duration at 0, and a malformed one makes int.Parse throw.
            var callLength = MiVBUtil.GetTruncatedString(line, 17, 10);
            if (!String.IsNullOrEmpty(callLength))
            {
                var callLengthHours = (int.Parse(callLength.Substring(0, 4)));
                var callLengthMinutes = (int.Parse(callLength.Substring(5, 2)));
                var callLengthSeconds = (int.Parse(callLength.Substring(8, 2)));

                this.Duration = (callLengthHours * 3600) + (callLengthMinutes * 60) + (callLengthSeconds);
            }

            // There are three outcomes. A blank field gives 0, a number gives that number, and any
            // other text leaves TimeToAnswer null.
            var timeToAnswer = MiVBUtil.GetTruncatedString(line, 37, 3);

            if (String.IsNullOrEmpty(timeToAnswer))
            {
                this.TimeToAnswer = 0;
            }
            else
            {
                int temp;
                if (Int32.TryParse(timeToAnswer, out temp))
                {
                    this.TimeToAnswer = temp;
                }
            }

            this.CallingParty = MiVBUtil.GetTruncatedString(line, 28, 7);

            // Either of these markers sets Attendant, and any other character, or none, leaves it
            // false.
            var attendantFlag = MiVBUtil.GetTruncatedString(line, 36, 1);
            this.Attendant = attendantFlag == "*" || attendantFlag == "?";

            this.DigitsDialed = MiVBUtil.GetTruncatedString(line, 41, 26);
            this.MeterPulses = MiVBUtil.GetTruncatedString(line, 62, 5);
            this.CallCompletionStatus = MiVBUtil.GetTruncatedString(line, 67, 1);
            this.CallForwardFlags = MiVBUtil.GetTruncatedString(line, 68, 1);
            this.CalledParty = MiVBUtil.GetTruncatedString(line, 69, 7);
            this.LDNCalled = MiVBUtil.GetTruncatedString(line, 77, 7);
            this.Transfer = MiVBUtil.GetTruncatedString(line, 84, 1);
            this.ThirdParty = MiVBUtil.GetTruncatedString(line, 86, 7);
            this.AccountCode = MiVBUtil.GetTruncatedString(line, 94, 12);
            this.RouteOptimizationFlag = MiVBUtil.GetTruncatedString(line, 106, 1);

            this.SystemIdentifier = MiVBUtil.GetTruncatedString(line, 107, 3);
            this.MLPPPrecedenceLevel = MiVBUtil.GetTruncatedString(line, 111, 1);

            this.ANI = MiVBUtil.GetTruncatedString(line, 113, 20);
            this.DNIS = MiVBUtil.GetTruncatedString(line, 134, 10);

            this.SuiteIdentifier = MiVBUtil.GetTruncatedString(line, 145, 7);
            this.CallIdentifier = MiVBUtil.GetTruncatedString(line, 153, 8);
            // A single character, which ValidateSMDREvent later passes to
            // MiVBUtil.GetIndexInAlphabet.
            this.CallSequenceIdentifier = MiVBUtil.GetTruncatedString(line, 162, 1);

            this.AssociatedCallIdentifier = MiVBUtil.GetTruncatedString(line, 164, 8);
            this.TBCTIdentifier = MiVBUtil.GetTruncatedString(line, 173, 7);

            this.CallingExternalHotDeskUser = MiVBUtil.GetTruncatedString(line, 180, 7);
            this.CalledExternalHotDeskUser = MiVBUtil.GetTruncatedString(line, 188, 7);

            this.CallingPartyLocationIdentifier = MiVBUtil.GetTruncatedString(line, 196, 5);
            this.CalledPartyLocationIdentifier = MiVBUtil.GetTruncatedString(line, 202, 5);
        }

        /// <summary>
        /// Starts from defaultDate and then overrides the month and day from the date column,
        /// keeping defaultDate's year. Next it replaces the hour, minute and second from the time
        /// column and adjusts the result by the raw record's offset. RawEvent must be set whenever
        /// the time column is present.
        /// </summary>
        public DateTime GetStartTime(string line, DateTime defaultDate)
        {
            DateTime startTime = defaultDate;

            // Five characters, with the month at positions 0-1 and the day at 3-4. The time column
            // is nine characters: hours at 0-1, minutes at 3-4, seconds at 6-7 and an optional
            // suffix at 8.
            var startDateStr = MiVBUtil.GetTruncatedString(line, 1, 5);
            var startTimeStr = MiVBUtil.GetTruncatedString(line, 7, 9);

            if (!String.IsNullOrWhiteSpace(startDateStr))
            {
                var startDateMonth = int.Parse(startDateStr.Substring(0, 2));
                var startDateDay = int.Parse(startDateStr.Substring(3, 2));

                // Gives midnight on that day in defaultDate's year. A month or day outside the
                // calendar, such as day 30 in February, throws.
                startTime = new DateTime(defaultDate.Year, startDateMonth, startDateDay, 0, 0, 0, DateTimeKind.Local);
            }

            if (!String.IsNullOrWhiteSpace(startTimeStr))
            {
                // A 'p' adds 12 to the hour, so "01:30:00p" becomes 13:30; "12:xx:xxp" stays hour 12.
                // Without a 'p' the hour is read as written.
                var offsetForAfterNoon = startTimeStr.Length > 8 && startTimeStr[8] == 'p';

                var startTimeHours = int.Parse(startTimeStr.Substring(0, 2));
                startTimeHours += (offsetForAfterNoon && startTimeHours != 12 ? 12 : 0);
                var startTimeMinutes = int.Parse(startTimeStr.Substring(3, 2));
                var startTimeSeconds = int.Parse(startTimeStr.Substring(6, 2));

                // If no date column was read, the year, month and day still come from defaultDate.
                startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, startTimeHours, startTimeMinutes, startTimeSeconds, DateTimeKind.Local);
                startTime = MiVBUtil.AdjustDateTime(startTime, RawEvent.TimeOffset);
            }

            // Handles a December record read in January. With defaultDate on a January day, a
            // parsed 12/31 23:59 lands in defaultDate's year and falls after it, so one year is
            // taken off.
            if (startTime > defaultDate && startTime.Month == 12 && defaultDate.Month == 1)
            {
                startTime = startTime.AddYears(-1);
            }

            return startTime;
        }
	}
}
