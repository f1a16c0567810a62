/*
 * Represents one first-alternative entry of the SX2K_CALL_REROUTING_1 view: a directory number
 * plus eight rerouting choices. There is one choice for each of the Busy/DND and No Answer cases
 * across the DID, TIE, CO and INT origins. Every choice is read from text with
 * StringToCallReroutingType, and Equals adds all ten properties to the base comparison.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    /// <summary>
    /// Maps the MiVB Call Rerouting first alternative system configuration values
    /// </summary>
    [ViewId("SX2K_CALL_REROUTING_1", IdProperty = "First Alternative Number")]
    public class CallReroutingFirstAltsConfig : ConfigDataObject<CallReroutingFirstAltsConfig>
	{
		[FormField("Directory Number")]
		public string DirectoryNumber { get; set; }
		
		//	Busy / DND settings
		[FormField("Busy / DND DID", "StringToCallReroutingType")]
		public CallReroutingType BusyDID { get; set; }

		/// <summary>
		/// All eight rerouting properties share one converter, so an empty or unrecognised cell
		/// reads as Normal.
		/// </summary>
		[FormField("Busy / DND TIE", "StringToCallReroutingType")]
		public CallReroutingType BusyTIE { get; set; }

		[FormField("Busy / DND CO", "StringToCallReroutingType")]
		public CallReroutingType BusyCO { get; set; }

		[FormField("Busy / DND INT", "StringToCallReroutingType")]
		public CallReroutingType BusyINT { get; set; }

		//	No Answer settings
		[FormField("No Answer DID", "StringToCallReroutingType")]
		public CallReroutingType NoAnswerDID { get; set; }

		[FormField("No Answer TIE", "StringToCallReroutingType")]
		public CallReroutingType NoAnswerTIE { get; set; }

		[FormField("No Answer CO", "StringToCallReroutingType")]
		public CallReroutingType NoAnswerCO { get; set; }

		[FormField("No Answer INT", "StringToCallReroutingType")]
		public CallReroutingType NoAnswerINT { get; set; }

		[FormField("Comments")]
		public string Comments { get; set; }

		public override string[] StoragePath => new[] { "MiVBCallReroutingFirstAlts" };

        /// <summary>
        /// Enum and string fields are compared by value after the base check, so two entries
        /// differing only in Comments are unequal.
        /// </summary>
        public override bool Equals(CallReroutingFirstAltsConfig other)
        {
            return base.Equals(other) &&
                DirectoryNumber == other.DirectoryNumber &&
                BusyDID == other.BusyDID &&
                BusyTIE == other.BusyTIE &&
                BusyCO == other.BusyCO &&
                BusyINT == other.BusyINT &&
                NoAnswerDID == other.NoAnswerDID &&
                NoAnswerTIE == other.NoAnswerTIE &&
                NoAnswerCO == other.NoAnswerCO &&
                NoAnswerINT == other.NoAnswerINT &&
                Comments == other.Comments;
        }

		public static CallReroutingType StringToCallReroutingType(string type)
		{
			// Null and empty input return here, before ToUpper, which would throw on null.
			if (string.IsNullOrEmpty(type))
				return CallReroutingType.Normal;

			// Upper-casing makes the match case-insensitive, so "this", "This" and "THIS" all map
			// to CallReroutingType.This.
			switch (type.ToUpper())
			{
				case "THIS":
					return CallReroutingType.This;
				case "LAST":
					return CallReroutingType.Last;
				case "NORMAL":
				// Unknown text such as "next" falls back to Normal instead of failing.
				default:
					return CallReroutingType.Normal;
			}
		}
	}
}
