/*
 * Maps an Xnet trunk group record of the SX2K_XNET_TRUNK_GROUP view, keyed by its trunk group
 * number, and keeps every field as text, numeric ones included.
 */
using MiVBCommon.ConfigData.MiXML;
using Newtonsoft.Json;

namespace MiVBCommon.ConfigData.DataObjects
{
    #region MiVB DTOs

    /// <summary>
    /// MiTai Trunk Group entity object. No support for 'Create' or 'Update' messages here since the form is so complex
    /// </summary>
    [ViewId("SX2K_XNET_TRUNK_GROUP", IdProperty = "Xnet Trunk Group Number")]
    public class TrunkGroup : ConfigDataObject<TrunkGroup>
    {
        /// <summary>
        /// Read-only alias of the inherited Id; it has no setter of its own.
        /// </summary>
        public string TrunkGroupNumber => Id;

        [FormField("PBX Number")]
        public string PbxNumber { get; set; }
        
        [FormField("Local Profile Number")]
        public string LocalProfileNumber { get; set; }

        /// <summary>
        /// Numeric values such as this are stored as strings, so a value like "01" keeps its
        /// leading zero.
        /// </summary>
        [FormField("Maximum Network Hops")]
        public string MaximumNetworkHops { get; set; }

        [FormField("Network Signaling Type")]
        public string NetworkSignalingType { get; set; }

        [FormField("Voice Medium Type")]
        public string VoiceMediumType { get; set; }

        [FormField("Number of Trunks")]
        public string NumberOfTrunks { get; set; }

        [FormField("Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// No Equals override follows, unlike the call rerouting and forwarding configs, so
        /// equality is whatever ConfigDataObject&lt;TrunkGroup&gt; provides.
        /// </summary>
        public override string[] StoragePath => new[] { "MiVBTrunkGroup" };

    }

    #endregion
}
