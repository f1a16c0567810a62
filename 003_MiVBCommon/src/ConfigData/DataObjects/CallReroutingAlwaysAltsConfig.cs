/*
 * Holds one entry of the SX2K_CALL_REROUTING_ALWAYS view, keyed by its always alternative number.
 * Its four per-origin reroute flags are read from text through ParseDeviceRerouteSetting, and
 * Equals adds every property here to the base comparison.
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects {
	/// <summary>
	/// Maps the MiVB Call Rerouting always alternative system configuration values
	/// </summary>
	[ViewId("SX2K_CALL_REROUTING_ALWAYS", IdProperty = "Always Alternative Number")]
	public class CallReroutingAlwaysAltsConfig : ConfigDataObject<CallReroutingAlwaysAltsConfig> {
		[FormField("Directory Number")]
		public string DirectoryNumber { get; set; }

		/// <summary>
		/// All four originating-device flags share the same parser, so each is true only for the
		/// text REROUTE, in any casing.
		/// </summary>
		[FormField("Originating Device DID", "ParseDeviceRerouteSetting")]
		public bool RerouteOriginatingDeviceDID { get; set; }

		[FormField("Originating Device TIE", "ParseDeviceRerouteSetting")]
		public bool RerouteOriginatingDeviceTIE { get; set; }

		[FormField("Originating Device CO", "ParseDeviceRerouteSetting")]
		public bool RerouteOriginatingDeviceCO { get; set; }

		[FormField("Originating Device INT", "ParseDeviceRerouteSetting")]
		public bool RerouteOriginatingDeviceINT { get; set; }

		[FormField("Comments")]
		public string Comments { get; set; }

		public override string[] StoragePath => new[] { "MiVBCallReroutingAlwaysAlts" };

        public override bool Equals(CallReroutingAlwaysAltsConfig other)
        {
            return base.Equals(other) &&
                DirectoryNumber == other.DirectoryNumber &&
                RerouteOriginatingDeviceDID == other.RerouteOriginatingDeviceDID &&
                RerouteOriginatingDeviceTIE == other.RerouteOriginatingDeviceTIE &&
                RerouteOriginatingDeviceCO == other.RerouteOriginatingDeviceCO &&
                RerouteOriginatingDeviceINT == other.RerouteOriginatingDeviceINT &&
                Comments == other.Comments;
        }

		public static bool ParseDeviceRerouteSetting(string setting)
		{
            // For a null setting the null-conditional yields null, which compares unequal and
            // gives false. "Reroute" or "reroute" upper-cases to a match and gives true, and any
            // other text gives false.
            return setting?.ToUpper() == "REROUTE";
		}
	}
}
