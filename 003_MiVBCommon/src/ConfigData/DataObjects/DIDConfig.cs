/*
 * Describes one DID entry of the CUS_DID_SERVER view, keyed by its DID number, with its node,
 * destination and type kept as text.
 */
using System;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("CUS_DID_SERVER", IdProperty = "DID Number")]
    public class DIDConfig : ConfigDataObject<DIDConfig>
    {
        /// <summary>
        /// Read-only alias of the inherited Id, so the DID number is set through Id. Comparing
        /// Number in Equals therefore compares Ids.
        /// </summary>
        public string Number => Id;

        [FormField("Primary Node Id (PNI)")]
        public string PrimaryNodeId { get; set; }

        [FormField("Destination Number")]
        public string DestinationNumber { get; set; }

        [FormField("DID Type")]
        public string Type { get; set; }

        public override string[] StoragePath => new[] { "MiVBDID" };

        public override bool Equals(DIDConfig other)
        {
            return base.Equals(other) &&
                Number == other.Number &&
                PrimaryNodeId == other.PrimaryNodeId &&
                DestinationNumber == other.DestinationNumber &&
                Type == other.Type;
        }
    }
}
