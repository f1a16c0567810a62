/*
 * Describes one network element read from a form view whose ViewId names "Network element ID" as
 * the id property. Every form value except IsCurrent takes part in equality, and DataSharing is
 * read through its own parser.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewId("SUPER_CUS_NETWORK_ELEMENT", IdProperty = "Network element ID")]
    public class NetworkElementConfig : ConfigDataObject<NetworkElementConfig>
    {
        /// <summary>
        /// NotMapped excludes IsCurrent from data mapping, and Equals ignores it too, so changing
        /// this flag never makes two records unequal.
        /// </summary>
        [NotMapped]
        [FormField("Local")]
        public bool IsCurrent { get; set; }
        [FormField("Name")]
        public string Name { get; set; }
        [FormField("Type")]
        public string Type { get; set; }
        [FormField("FQDN or IP Address")]
        public string IPAddress { get; set; }
        /// <summary>
        /// The second argument matches the name of ParseDataSharing below; it is the only field in
        /// this class given one.
        /// </summary>
        [FormField("Data Sharing", "ParseDataSharing")]
        public bool DataSharing { get; set; }
        [FormField("Version")]
        public string Version { get; set; }
        [FormField("Zone")]
        public string Zone { get; set; }
        [FormField("System Info")]
        public string SystemInfo { get; set; }
        [FormField("Clustered")]
        public bool Clustered { get; set; }
        [FormField("Cluster Name")]
        public string ClusterName { get; set; }
        [FormField("Primary Node Id (PNI)")]
        public string PrimaryNodeID { get; set; }

        public override string[] StoragePath => new[] { "MiVBNetworkElements"};

        public override bool Equals(NetworkElementConfig other)
        {
            return base.Equals(other)
                && Name == other.Name
                && Type == other.Type
                && IPAddress == other.IPAddress
                && DataSharing == other.DataSharing
                && Version == other.Version
                && Zone == other.Zone
                && SystemInfo == other.SystemInfo
                && Clustered == other.Clustered
                && ClusterName == other.ClusterName
                && PrimaryNodeID == other.PrimaryNodeID;
        }

        /// <summary>
        /// Returns true when ConfigHelper.StringToBool accepts the text, or when the text is
        /// exactly "----". So "----" yields true even if StringToBool reads it as false.
        /// </summary>
        public static bool ParseDataSharing(string value)
        {
            return ConfigHelper.StringToBool(value) || value == "----";
        }
    }
}
