using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
    /// <summary>
    /// One agent event line from the switch. GroupReport and PathReport lines are stored without
    /// their fields parsed.
    /// </summary>
    [Table("ACDEvents")]
    public class ACDEvent : ACDEventBase
    {
        /// <summary>
        /// Every new event is stamped with this, so raise it whenever the parsed field layout
        /// changes.
        /// </summary>
        public const int CurrentSchemaVersion = 3; // schema version 2 added AgentId, schema version 3: Extension is now DirectoryNumber, and ButtonNumber is included too

        #region Properties

        // DN
        public string DirectoryNumber { get; set; }  // Note that directory returns a string and not a number.
                                                     // Directory(extension) number.Is used to identify
                                                     // a phone or hunt group.Is always 7 positions even if
                                                     // the first position is not used.Example: (XXX-YYYY)
                                                     // would look like (0XXXYYY).Extension numbers up to 7
                                                     // digits can be used.


        [Index("IX_AgentIdAndUTCEventTime", Order=2)]
        public override DateTime EventTimeUTC { get; set; }

        [MaxLength(7)]   // Notes that may be inaccurate from MTAI specs (but could be real?): a value of "-------" means the system
                         // was configured improperly, and a value of "xxxxxxx" is an indication that the line is an analog
                         // device that is not HA capable
        [Index("IX_AgentIdAndUTCEventTime", Order=1)]
        public string AgentId { get; set; }  // Is the logged in AgentId.  This can be 1 to 7 digits
        public string ButtonNumber { get; set; }  // Is the extension key assigned to the device
        public string MakeBusyStatus { get; set; }  // Indicates the made busy status, an empty string if the port does not have an associated
                                                    // make busy button, 0 if made busy button (lamp) is off, 1 if the made busy button (lamp) is on,
                                                    // or 2 if the line is an analog device that is not HA capable. 

        #endregion

        #region Constructors

        public ACDEvent()
        {
            SchemaVersion = ACDEvent.CurrentSchemaVersion;
        }

        public ACDEvent(string line)
            : this (new RawACDEvent(line, null))
        {
        }

        public ACDEvent(RawACDEvent rawEvent)
            : base(rawEvent)
        {
            SchemaVersion = ACDEvent.CurrentSchemaVersion;
            // This runs after the base constructor has set the created times, so a line that is
            // not parsed keeps its created time as its event time.
            ParseLine(rawEvent.Record);
        }

        #endregion

        #region Methods

        private void ParseLine(string line)
        {
            // Group and path reports are skipped entirely here, including the common fields and
            // the time.
            if (IsACDEvent(line) && GetEventType(line) != ACDEventType.GroupReport && GetEventType(line) != ACDEventType.PathReport)
            {
                ParseLineCommon(line);

                // Fixed columns: DN at 10-16, agent at 17-23, button at 24-25, and make-busy
                // status at 27. Position 26 is not read.
                DirectoryNumber = MiVBUtil.GetTruncatedString(line, 10, 7);
                AgentId = MiVBUtil.GetTruncatedString(line, 17, 7);
                ButtonNumber = MiVBUtil.GetTruncatedString(line, 24, 2);
                MakeBusyStatus = null;
                // The make-busy field is optional at the end of the line. Null means the line was
                // too short to hold it.
                if (line.Length > 27)
                {
                    MakeBusyStatus = MiVBUtil.GetTruncatedString(line, 27, 1);
                }
            }
        }

        /// <summary>
        /// Reads HHmmss at position 4 and yyyyMMdd at position 10. For example, "152410" and
        /// "20151216" give 2015-12-16 15:24:10 local. Returns null if either part is blank, and
        /// int.Parse throws FormatException on non-digits.
        /// </summary>
        public static DateTime? GetHeartBeatDateTime(string line)
        {
            var timeStr = MiVBUtil.GetTruncatedString(line, 4, 6);
            var dateStr = MiVBUtil.GetTruncatedString(line, 10, 8);
            if (!string.IsNullOrWhiteSpace(timeStr) && !string.IsNullOrWhiteSpace(dateStr))
            {
                var hour = int.Parse(timeStr.Substring(0, 2));
                var min = int.Parse(timeStr.Substring(2, 2));
                var sec = int.Parse(timeStr.Substring(4, 2));

                var year = int.Parse(dateStr.Substring(0, 4));
                var month = int.Parse(dateStr.Substring(4, 2));
                var day = int.Parse(dateStr.Substring(6, 2));

                return new DateTime(year, month, day, hour, min, sec, DateTimeKind.Local);
            }

            return null;
        }

        #endregion
    }
}
