/*
 * Parses a fixed-position group report line into a reporting number, calls waiting, active agents
 * and the longest wait. The RawACDEvent constructor sets the schema version and then parses the
 * raw record. Fields are filled only when the line is an ACD event of type GroupReport; any other
 * line leaves them at their defaults.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

namespace MiVBCommon.DataObjects
{
	/// <summary>
	/// Example:
	/// 32738692;GRD;10091;005;000;0108;1
	/// Currently not used for anything.
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[Table("GroupReportEvents")]
	public class GroupReportEvent : ACDEventBase
	{
		// last modified for Schema 1; increment for future ediits
		public const int CurrentSchemaVersion = 1;

		public string GroupReportingNumber { get; set; }
		public int NumberOfCallsWaiting { get; set; }
		public int NumberOfActiveAgents { get; set; }
		public int LongestCallWaitingSeconds { get; set; }

		[NotMapped]
		public TimeSpan LongestCallWaiting
		{
			get
			{
				// Converts the stored total back to a span: 68 seconds gives 00:01:08.
				return new TimeSpan(0, 0, LongestCallWaitingSeconds);
			}
		}

		public GroupReportEvent()
		{
			// Records built without parsing still carry the current schema version.
			SchemaVersion = CurrentSchemaVersion;
		}

		// don't know if this is usable; client parser no longer parses this
		public GroupReportEvent(string line) : this(new RawACDEvent(line, ACDEventType.GroupReport))
		{
		}

		public GroupReportEvent(RawACDEvent rawEvent) : base(rawEvent)
		{
			SchemaVersion = CurrentSchemaVersion;
			ParseLine(rawEvent.Record);
		}

		private void ParseLine(string line)
		{
			if (IsACDEvent(line) && GetEventType(line) == ACDEventType.GroupReport)
			{
				ParseLineCommon(line);
				GroupReportingNumber = MiVBUtil.GetTruncatedString(line, 10, 3);
				NumberOfCallsWaiting = MiVBUtil.ParseIntFromString(MiVBUtil.GetTruncatedString(line, 13, 3));
				NumberOfActiveAgents = MiVBUtil.ParseIntFromString(MiVBUtil.GetTruncatedString(line, 16, 3));

				// The four-character wait field has minutes in its first two characters and
				// seconds in its last two, so "0108" gives 1 minute and 8 seconds.
				string longestCallWaiting = MiVBUtil.GetTruncatedString(line, 19, 4);

				int minutes = MiVBUtil.ParseIntFromString(MiVBUtil.GetTruncatedString(longestCallWaiting, 0, 2));
				// Substring requires the wait field to be at least four characters long, otherwise
				// it throws.
				int seconds = MiVBUtil.ParseIntFromString(longestCallWaiting.Substring(2, 2));
				// For example, 1 minute and 8 seconds stores (1 * 60) + 8 = 68.
				LongestCallWaitingSeconds = (minutes * 60) + seconds;
			}
		}
	}
}
