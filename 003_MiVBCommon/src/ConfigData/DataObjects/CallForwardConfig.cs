/*
 * Maps one call forwarding record of the SX2K_FWDING view onto typed properties, keyed by its
 * Number field. The forward type is converted between the view's text labels and the
 * CallForwardType enum in both directions, and Equals adds the three forwarding fields to the base
 * comparison.
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects
{
    /// <summary>
    /// Represents a call forwarding DTO
    /// </summary>
    [ViewId("SX2K_FWDING", IdProperty = "Number")]
    public class CallForwardConfig : ConfigDataObject<CallForwardConfig>
    {
        /// <summary>
        /// The second argument names ParseCallForwardType below as the static converter for this
        /// field's text.
        /// </summary>
        [FormField("Call Forward Type", "ParseCallForwardType")]
        public CallForwardType Type { get; set; }

        [FormField("Forwarding Destination")]
        public string Destination { get; set; }

        [FormField("Forwarding Enabled")]
        public bool Enabled { get; set; }

        public override string[] StoragePath => new[] { "MiVBCallForward" };

        public override bool Equals(CallForwardConfig other)
        {
            return base.Equals(other) &&
                Type == other.Type &&
                Destination == other.Destination &&
                Enabled == other.Enabled;
        }

        public static CallForwardType ParseCallForwardType(string type)
        {
            switch (type)
            {
                case "No Answer External":
                    return CallForwardType.NoAnswerExternal;
                case "No Answer Internal":
                    return CallForwardType.NoAnswerInternal;
                case "Busy External":
                    return CallForwardType.BusyExternal;
                case "Busy Internal":
                    return CallForwardType.BusyInternal;
                case "Always":
                // Any label not matched above falls through to Always rather than failing,
                // including null and different casing such as "always" or "busy internal".
                default:
                    return CallForwardType.Always;
            }
        }

        public static string TypeToString(CallForwardType type)
        {
            switch (type)
            {
                case CallForwardType.Always: return "Always";
                case CallForwardType.BusyInternal: return "Busy Internal";
                case CallForwardType.BusyExternal: return "Busy External";
                case CallForwardType.NoAnswerInternal: return "No Answer Internal";
                case CallForwardType.NoAnswerExternal: return "No Answer External";
                // A value outside the five named members gives "Unknown". ParseCallForwardType
                // would read that back as Always, so such a value does not survive a round trip.
                default: return "Unknown";
            }
        }
    }
}
