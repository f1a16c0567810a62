/*
 * Holds one second-alternative entry of the SX2K_CALL_REROUTING_2 view, where a single rerouting
 * choice per origin (DID, TIE, CO, INT) covers busy, DND and no answer together. Its own
 * StringToCallReroutingType parses the choices from text and behaves the same as the one in
 * CallReroutingFirstAltsConfig. Equals compares all six properties after the base check.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    /// <summary>
    /// Maps the MiVB Call Rerouting second alternative system configuration values
    /// </summary>
    [ViewId("SX2K_CALL_REROUTING_2", IdProperty = "Second Alternative Number")]
    public class CallReroutingSecondAltsConfig : ConfigDataObject<CallReroutingSecondAltsConfig>
    {
        /// <summary>
        /// Mapped from the "Directory Number Routed To" field, not "Directory Number" as in the
        /// other rerouting views.
        /// </summary>
        [FormField("Directory Number Routed To")]
        public string DirectoryNumber { get; set; }

        [FormField("Busy / DND / No Answer DID", "StringToCallReroutingType")]
        public CallReroutingType DID { get; set; }

        [FormField("Busy / DND / No Answer TIE", "StringToCallReroutingType")]
        public CallReroutingType TIE { get; set; }

        [FormField("Busy / DND / No Answer CO", "StringToCallReroutingType")]
        public CallReroutingType CO { get; set; }

        [FormField("Busy / DND / No Answer Internal", "StringToCallReroutingType")]
        public CallReroutingType INT { get; set; }

        [FormField("Comments")]
        public string Comments { get; set; }

        public override string[] StoragePath => new[] {"MiVBCallReroutingSecondAlts"};

        public override bool Equals(CallReroutingSecondAltsConfig other)
        {
            return base.Equals(other) &&
                DirectoryNumber == other.DirectoryNumber &&
                DID == other.DID &&
                TIE == other.TIE &&
                CO == other.CO &&
                INT == other.INT &&
                Comments == other.Comments;
        }

        public static CallReroutingType StringToCallReroutingType(string type)
        {
            // Null or empty input returns Normal before ToUpper is reached, avoiding a null
            // reference.
            if (string.IsNullOrEmpty(type))
                return CallReroutingType.Normal;

            switch (type.ToUpper())
            {
                case "THIS":
                    return CallReroutingType.This;
                case "LAST":
                    return CallReroutingType.Last;
                case "NORMAL":
                // Matching is case-insensitive: "last" gives Last, and any unlisted word gives
                // Normal.
                default:
                    return CallReroutingType.Normal;
            }
        }
    }
}
