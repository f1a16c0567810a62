/*
 * Models the day, night and alternative rerouting destinations of one directory number in the
 * SX2K_CALL_REROUTING view. Everything stays as plain text except the DND type, which
 * StringToDNDType turns into an enum.
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects
{
	/// <summary>
	/// Configuration of a directory number call rerouting settings on MiVB
	/// </summary>
	[ViewId("SX2K_CALL_REROUTING", IdProperty = "Number")]
	public class CallReroutingConfig : ConfigDataObject<CallReroutingConfig> {
		[FormField("Number")]
		public string Number { get; set; }

		[FormField("Call Rerouting - Day")]
		public string Day { get; set; }

		[FormField("Call Rerouting - Night1")]
		public string Night1 { get; set; }

		[FormField("Call Rerouting - Night2")]
		public string Night2 { get; set; }

		[FormField("Call Rerouting - 1st Alt.")]
		public string FirstAlt { get; set; }

		[FormField("Call Rerouting - 2nd Alt.")]
		public string SecondAlt { get; set; }

		[FormField("Business Schedule")]
		public string BusinessSchedule { get; set; }

		/// <summary>
		/// Converted by StringToDNDType below rather than stored as the view's text.
		/// </summary>
		[FormField("Call Rerouting DND Type", "StringToDNDType")]
		public DNDType DNDType { get; set; }

		public override string[] StoragePath => new[] { "MiVBCallRerouting" };

        public override bool Equals(CallReroutingConfig other)
        {
            return base.Equals(other) &&
                Number == other.Number &&
                Day == other.Day &&
                Night1 == other.Night1 &&
                Night2 == other.Night2 &&
                FirstAlt == other.FirstAlt &&
                SecondAlt == other.SecondAlt &&
                BusinessSchedule == other.BusinessSchedule &&
                DNDType == other.DNDType;
        }

		public static DNDType StringToDNDType(string type)
		{
			switch (type)
			{
				case "Internal":
					return DNDType.Internal;
				case "Int-Ext":
					return DNDType.InternalExternal;
				// Matching is exact and case-sensitive. Only "Internal" and "Int-Ext" select the
				// other two members, so "All", null, "internal" and any unknown label all return
				// DNDType.All.
				case "All":
				default:
					return DNDType.All;
			}
		}
	}
}
