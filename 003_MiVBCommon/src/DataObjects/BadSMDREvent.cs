using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using AgentPluginCommon;

namespace MiVBCommon.DataObjects
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	[Table("BadSMDREvents")]
	public class BadSMDREvent : RawRecord
	{	
		public string Reason { get; set; }

		/// <summary>
		/// Parameterless constructor left for Entity Framework to materialise rows.
		/// </summary>
		public BadSMDREvent()
		{}

		/// <summary>
		/// Creates a bad SMDR event with the specified values.
		/// </summary>
		public BadSMDREvent(string serverAddress, string rawEvent, string reason) :this(serverAddress, rawEvent, reason, DateTime.Now, TimeSpan.Zero)
		{
		}

		/// <summary>
		/// Creates a bad SMDR event with the specified values.
		/// </summary>
		public BadSMDREvent(string serverAddress, string rawEvent, string reason, DateTime createdDate, TimeSpan timeOffset)
		{
			ServerAddress = serverAddress;
			Record = rawEvent;
			// we actually assign CreatedDate with an incoming param, although it's shared code between client and server, so should be the same time
			CreatedDate = createdDate;
			// CreatedDateUTC is converted from createdDate, so the instant depends on its Kind; a
			// Local or Unspecified value is shifted by this machine's offset.
			CreatedDateUTC = createdDate.ToUniversalTime();
			Reason = reason;
			// and temporarily we assign server time offset to an incoming param
			TimeOffsetMins = (long) timeOffset.TotalMinutes;
		}
	}
}
