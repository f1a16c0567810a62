using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.RegularExpressions;
using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
    /// <summary>
    /// Fields shared by every ACD event line. The event times equal the created times unless a
    /// subclass parses the line.
    /// </summary>
    public abstract class ACDEventBase : EventBase<RawACDEvent>
    {
        #region Constants

        /// <summary>
        /// A whole line is one STX...ETX frame, with no STX, ETX or '|' between the two markers.
        /// </summary>
        public static readonly Regex EventStrPattern = new Regex(@"^(\x02)([^\x02|\x03]*)(\x03)$");

        #endregion

        #region Properties

        public int RecordNumber { get; set; }
        public ACDEventType EventType { get; set; }

        [Index("IX_EventTime")]
        public DateTime EventTime { get; set; }

        [Index("IX_EventTimeUTC")]
        public virtual DateTime EventTimeUTC { get; set; }

        #endregion

        #region Constructors

        public ACDEventBase()
        {
        }

        public ACDEventBase(RawACDEvent rawEvent)
        {
            RawEvent = rawEvent;
            CreatedDate = MiVBUtil.SanitizeDateTime(rawEvent.CreatedDate, DateTimeProvider.Now);
            CreatedDateUTC = MiVBUtil.SanitizeDateTime(rawEvent.CreatedDateUTC, DateTimeProvider.UtcNow);
            EventTime = CreatedDate;
            // These defaults stand until ParseLineCommon overwrites them with the time read from
            // the line.
            EventTimeUTC = CreatedDateUTC;
        }

        #endregion

        #region Methods

        protected void ParseLineCommon(string line)
        {
            // The record number is the two characters at positions 1-2. int.Parse throws on
            // anything other than digits.
            RecordNumber = int.Parse(MiVBUtil.GetTruncatedString(line, 1, 2));
            EventType = GetEventType(line);

            // By default we will use the created date and time as the event date and time
            var year = CreatedDate.Year;
            var month = CreatedDate.Month;
            var day = CreatedDate.Day;

            // take created date and use it as default
            // heartbeat is the only one with a line that contains full date and time, details:
            // [02]K[STX][ETX]
            // [02] Start of text
            // [K] Record type - characters K
            // [STX] HHmmSS-YYYYMMDD
            // [STX] Start of text - This character marks the beginning of a field of active data
            // [ETX] End of text 0x03
            // HHmmSS = Hour, Minute, Second
            // YYYYMMDD= Year, Month, Day
            // → [03][07][–]K[STX]152410-20151216[ETX]
            var timeStr = MiVBUtil.GetTruncatedString(line, 4, 6);
            // Time of day comes from HHmmss at position 4. For example, "152410" gives 15:24:10.
            var hour = int.Parse(timeStr.Substring(0, 2));
            var min = int.Parse(timeStr.Substring(2, 2));
            var sec = int.Parse(timeStr.Substring(4, 2));

            // Only keep-alive lines carry a date. Every other event takes its year, month and day
            // from CreatedDate.
            if (EventType == ACDEventType.KeepAlive)
            {
                var dateStr = MiVBUtil.GetTruncatedString(line, 10, 8);
                year = int.Parse(dateStr.Substring(0, 4));
                month = int.Parse(dateStr.Substring(4, 2));
                day = int.Parse(dateStr.Substring(6, 2));
            }

            // NOTE: the only reliable time (assuming we can adjust) is the event created time, which uses system time
            //       this time is used instead of these event times by the caller of this function
            // Extra: Distributing multiple blades within a switch made this an issue also.
            // The MiTAI server had to be the time master to avoid this issue...and even
            // then, if individual blades lost power and came back they might have to be
            // re-synchronized.
            EventTimeUTC = MiVBUtil.SanitizeDateTime(new DateTimeOffset(new DateTime(year, month, day, hour, min, sec), RawEvent.TimeOffset).UtcDateTime, DateTimeProvider.UtcNow);
            // The line's time is read in the raw event's offset, converted to UTC, then shown in
            // the machine's local zone. For example, 15:24:10 at +01:00 gives 14:24:10 UTC.
            EventTime = EventTimeUTC.ToLocalTime();
        }

        public static bool IsACDEvent(string line)
        {
            // A null or empty line is not an event.
            if (string.IsNullOrEmpty(line))
            {
                return false;
            }

            return EventStrPattern.Match(line).Success;
        }

        public static ACDEventType GetEventType(string line)
        {
            // The record type is the single character at position 3.
            return ParseEventType(MiVBUtil.GetTruncatedString(line, 3, 1));
        }

        public static ACDEventType ParseEventType(string eventTypeStr)
        {
            // Case and surrounding spaces are ignored. Any letter outside A to U, including a
            // blank, maps to Unknown.
            switch (eventTypeStr.Trim().ToUpper())
            {
                case "A":
                    return ACDEventType.Login;
                case "B":
                    return ACDEventType.Logout;
                case "C":
                    return ACDEventType.EnabledDND;
                case "D":
                    return ACDEventType.DisabledDND;
                case "E":
                    return ACDEventType.MadeBusy;
                case "F":
                    return ACDEventType.UnmadeBusy;
                case "G":
                    return ACDEventType.AnsweredCallFromPath;
                case "H":
                    return ACDEventType.AnsweredCall;
                case "I":
                    return ACDEventType.MadeCall;
                case "J":
                    return ACDEventType.Idle;
                case "K":
                    return ACDEventType.GroupReport;
                case "L":
                    return ACDEventType.WorkTimerStarted;
                case "M":
                    return ACDEventType.WorkTimerEnded;
                case "N":
                    return ACDEventType.PlacedOnHold;
                case "O":
                    return ACDEventType.RetreivedFromHold;
                case "P":
                    return ACDEventType.DroppedOnHold;
                case "Q":
                    return ACDEventType.PathReport;
                case "R":
                    return ACDEventType.KeepAlive;
                case "S":
                    return ACDEventType.AnsweredCallFromRemote;
                case "T":
                    return ACDEventType.Ringing;
                case "U":
                    return ACDEventType.RingingEnd;
                default:
                    return ACDEventType.Unknown;
            }
        }
        #endregion
    }
}
