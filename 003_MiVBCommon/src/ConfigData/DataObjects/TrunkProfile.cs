
namespace MiVBCommon.ConfigData.DataObjects
{
    /// <summary>
    /// MiTai Trunk Profile entity object. No support for 'Create' or 'Update' messages here since the form is so complex
    /// </summary>
    [ViewId("SX2K_XNET_TRUNK_PROFILE", IdProperty = "Local Profile Number")]
    public class TrunkProfile : ConfigDataObject<TrunkProfile>

    {
        /// <summary>
        /// The local profile number is the Id from the "Local Profile Number" field and is
        /// read-only here.
        /// </summary>
        public string LocalProfileNumber => Id;

        /// <summary>
        /// Fields stay raw strings.
        /// </summary>
        [FormField("Trunk Service Number")]
        public string TrunkServiceNumber { get; set; }

        [FormField("Interconnect Number")]
        public string InterconnectNumber { get; set; }

        [FormField("Remote Profile Number")]
        public string RemoteProfileNumber { get; set; }
        
        [FormField("Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// A new array is built on every call, so changing the returned array does not affect later
        /// calls.
        /// </summary>
        public override string[] StoragePath => new[] { "MiVBTrunkProfile" };

    }
}
