/*
 * Represents one license kind's counters for a node, keyed by its LicenseType. Id, Name and Group
 * are all computed from Type, so setting Type alone fixes both the record's identity and its
 * display text. LicenseConfigAll.GetLicensesByType fills these records from parsed strings. The
 * four counts are plain ints, and no code here ties them to each other.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    public class LicenseConfig : ConfigDataObject<LicenseConfig>
    {
        /// <summary>
        /// Replaces the base Id with Type's enum name. Type IPUsers gives Id "IPUsers" and, when
        /// the record is local to node "N1", UniqueId "N1:IPUsers".
        /// </summary>
        public override string Id => Type.ToString();
        public LicenseType Type { get; set; }
        /// <summary>
        /// Name and Group are recomputed on every read from the two switch tables below.
        /// </summary>
        public string Name => TypeToName();
        public string Group => TypeToGroup();
        public int Used { get; set; }
        public int Allocated { get; set; }
        public int Available { get; set; }
        public int Purchased { get; set; }

        public override string[] StoragePath => new[] {"MiVBLicense"};

        /// <summary>
        /// Name and Group follow Type, so once the Types match they cannot differ. After the base
        /// identity test, the four counts decide the result.
        /// </summary>
        public override bool Equals(LicenseConfig other)
        {
            return base.Equals(other) 
                   && Type == other.Type 
                   && Name == other.Name 
                   && Group == other.Group 
                   && Used == other.Used 
                   && Allocated == other.Allocated 
                   && Available == other.Available 
                   && Purchased == other.Purchased;
        }

        /// <summary>
        /// Maps each listed LicenseType to display text that can differ from the enum name, for
        /// example FAXOverIP to "FAX Over IP (T.38)".
        /// </summary>
        public string TypeToName()
        {
            switch (Type)
            {
                case LicenseType.IPUsers:
                    return "IP Users";
                case LicenseType.ExternalHotDeskUsers:
                    return "External Hot Desk Users";
                case LicenseType.ACDActiveAgents:
                    return "ACD Active Agents";
                case LicenseType.HTMLApplications:
                    return "HTML Applications";
                case LicenseType.SingleLineUsers:
                    return "Single Line Users";
                case LicenseType.MiVBConsoleActiveOperators:
                    return "MiVoice Business Console Active Operators";
                case LicenseType.MultiDeviceUsers:
                    return "Multi-device Users";
                case LicenseType.MultiDeviceSuites:
                    return "Multi-device Suites";
                case LicenseType.EmbeddedVoiceMail:
                    return "Embedded Voice Mail";
                case LicenseType.EmbeddedVoiceMailPMS:
                    return "Embedded Voice Mail PMS";
                case LicenseType.DigitalLinks:
                    return "Digital Links";
                case LicenseType.Compression:
                    return "Compression";
                case LicenseType.FAXOverIP:
                    return "FAX Over IP (T.38)";
                case LicenseType.SIPTrunks:
                    return "SIP Trunks";
                case LicenseType.IDSConnection:
                    return "IDS Connection";
                case LicenseType.MLPP:
                    return "MLPP";
            }

            // Falls back to the enum name for any value without a case. For a number not defined
            // in the enum, ToString gives the number itself.
            return Type.ToString();
        }

        /// <summary>
        /// Sorts the sixteen named types into four display groups: "Users", "Messaging", "Trunking
        /// / Networking" and "Others".
        /// </summary>
        public string TypeToGroup()
        {
            switch (Type)
            {
                case LicenseType.IPUsers:
                case LicenseType.ExternalHotDeskUsers:
                case LicenseType.ACDActiveAgents:
                case LicenseType.HTMLApplications:
                case LicenseType.SingleLineUsers:
                case LicenseType.MiVBConsoleActiveOperators:
                case LicenseType.MultiDeviceUsers:
                case LicenseType.MultiDeviceSuites:
                    return "Users";
                case LicenseType.EmbeddedVoiceMail:
                case LicenseType.EmbeddedVoiceMailPMS:
                    return "Messaging";
                case LicenseType.DigitalLinks:
                case LicenseType.Compression:
                case LicenseType.FAXOverIP:
                case LicenseType.SIPTrunks:
                    return "Trunking / Networking";
                case LicenseType.IDSConnection:
                case LicenseType.MLPP:
                    return "Others";
            }
            // Any type not listed above also lands in "Others", the same text that IDSConnection
            // and MLPP get explicitly.
            return "Others";
        }
    }
}
