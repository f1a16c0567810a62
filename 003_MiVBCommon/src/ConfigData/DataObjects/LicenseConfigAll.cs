/*
 * Holds one flat row of license counters read as strings, four for each license kind, and splits
 * it into per-kind LicenseConfig records. Each kind has a "- Used" field, an unsuffixed field, an
 * "- Available for Allocation" field and a "- Purchased" field, all tagged with FormField labels.
 * GetLicensesByType turns every group into one LicenseConfig, parsing each string with
 * ConfigHelper.ParseLicenseCount and stamping the row's NodeId with LocalOnly set. The class
 * implements IConfigDataObject directly instead of deriving from ConfigDataObject, so it carries
 * its own NodeId, Id and LocalOnly and reports an empty storage path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiVBCommon.ConfigData.DataObjects
{
    [ViewIdAttribute("CUS_LICENSE_AND_OPTIONS_SELECT")]
    public class LicenseConfigAll : IConfigDataObject
    {
        /// <summary>
        /// Copied into every LicenseConfig that GetLicensesByType builds, so those records are
        /// keyed per node.
        /// </summary>
        public string NodeId { get; set; }
        /// <summary>
        /// Not passed on to the split records, because each LicenseConfig takes its Id from its
        /// Type.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Affects only this row's own UniqueId. The split records get LocalOnly true whatever this
        /// value is.
        /// </summary>
        public bool LocalOnly { get; set; }
        /// <summary>
        /// An empty array, implemented explicitly, so it is only reachable through the
        /// IConfigDataObject interface.
        /// </summary>
        string[] IConfigDataObject.StoragePath => new string[0];
        /// <summary>
        /// Uses the same key rule as ConfigDataObject: NodeId "A" with Id "7" gives "A:7" when
        /// LocalOnly is true and "*:7" otherwise.
        /// </summary>
        string IConfigDataObject.UniqueId => LocalOnly ? NodeId + ":" + Id : "*:" + Id;
        /// <summary>
        /// Read alongside the counters but never used by GetLicensesByType.
        /// </summary>
        [FormField("Application Record ID")]
        public string ApplicationRecordId { get; set; }

        /// <summary>
        /// This IP Users block feeds the IPUsers entry. "- Used" becomes Used, the unsuffixed field
        /// becomes Allocated, "- Available for Allocation" becomes Available and "- Purchased"
        /// becomes Purchased. Every later block follows the same four-way mapping into its own
        /// entry.
        /// </summary>
        [FormField("IP Users - Used")]
        public string IpUsersUsed { get; set; }
        [FormField("IP Users")]
        public string IpUsers { get; set; }
        [FormField("IP Users - Available for Allocation")]
        public string IpUsersAvailableForAllocation { get; set; }
        [FormField("IP Users - Purchased")]
        public string IpUsersPurchased { get; set; }

        /// <summary>
        /// Feeds the ExternalHotDeskUsers entry, which LicenseConfig names "External Hot Desk
        /// Users" and places in the "Users" group.
        /// </summary>
        [FormField("External Hot Desk Users - Used")]
        public string ExternalHotDeskUsersUsed { get; set; }
        [FormField("External Hot Desk Users")]
        public string ExternalHotDeskUsers { get; set; }
        [FormField("External Hot Desk Users - Available for Allocation")]
        public string ExternalHotDeskUsersAvailableForAllocation { get; set; }
        [FormField("External Hot Desk Users - Purchased")]
        public string ExternalHotDeskUsersPurchased { get; set; }

        /// <summary>
        /// Feeds ACDActiveAgents. The properties use Acd casing while the enum value is
        /// ACDActiveAgents, so the pairing is written out by hand in GetLicensesByType rather than
        /// matched by name.
        /// </summary>
        [FormField("ACD Active Agents - Used")]
        public string AcdActiveAgentsUsed { get; set; }
        [FormField("ACD Active Agents")]
        public string AcdActiveAgents { get; set; }
        [FormField("ACD Active Agents - Available for Allocation")]
        public string AcdActiveAgentsAvailableForAllocation { get; set; }
        [FormField("ACD Active Agents - Purchased")]
        public string AcdActiveAgentsPurchased { get; set; }

        /// <summary>
        /// Feeds the HTMLApplications entry, displayed as "HTML Applications" under "Users".
        /// </summary>
        [FormField("HTML Applications - Used")]
        public string HtmlApplicationsUsed { get; set; }
        [FormField("HTML Applications")]
        public string HtmlApplications { get; set; }
        [FormField("HTML Applications - Available for Allocation")]
        public string HtmlApplicationsAvailableForAllocation { get; set; }
        [FormField("HTML Applications - Purchased")]
        public string HtmlApplicationsPurchased { get; set; }

        /// <summary>
        /// Feeds SingleLineUsers, displayed as "Single Line Users" in the "Users" group.
        /// </summary>
        [FormField("Single Line Users - Used")]
        public string SingleLineUsersUsed { get; set; }
        [FormField("Single Line Users")]
        public string SingleLineUsers { get; set; }
        [FormField("Single Line Users - Available for Allocation")]
        public string SingleLineUsersAvailableForAllocation { get; set; }
        [FormField("Single Line Users - Purchased")]
        public string SingleLineUsersPurchased { get; set; }

        /// <summary>
        /// These longer-named properties feed the MiVBConsoleActiveOperators entry, whose display
        /// name in LicenseConfig matches their form labels rather than the enum name.
        /// </summary>
        [FormField("MiVoice Business Console Active Operators - Used")]
        public string MiVoiceBusinessConsoleActiveOperatorsUsed { get; set; }
        [FormField("MiVoice Business Console Active Operators")]
        public string MiVoiceBusinessConsoleActiveOperators { get; set; }
        [FormField("MiVoice Business Console Active Operators - Available for Allocation")]
        public string MiVoiceBusinessConsoleActiveOperatorsAvailableForAllocation { get; set; }
        [FormField("MiVoice Business Console Active Operators - Purchased")]
        public string MiVoiceBusinessConsoleActiveOperatorsPurchased { get; set; }

        /// <summary>
        /// Feeds MultiDeviceUsers, the seventh of the eight entries grouped as "Users".
        /// </summary>
        [FormField("Multi-device Users - Used")]
        public string MultiDeviceUsersUsed { get; set; }
        [FormField("Multi-device Users")]
        public string MultiDeviceUsers { get; set; }
        [FormField("Multi-device Users - Available for Allocation")]
        public string MultiDeviceUsersAvailableForAllocation { get; set; }
        [FormField("Multi-device Users - Purchased")]
        public string MultiDeviceUsersPurchased { get; set; }

        /// <summary>
        /// Feeds MultiDeviceSuites, the last entry grouped as "Users"; its display name is
        /// "Multi-device Suites".
        /// </summary>
        [FormField("Multi-device Suites - Used")]
        public string MultiDeviceSuitesUsed { get; set; }
        [FormField("Multi-device Suites")]
        public string MultiDeviceSuites { get; set; }
        [FormField("Multi-device Suites - Available for Allocation")]
        public string MultiDeviceSuitesAvailableForAllocation { get; set; }
        [FormField("Multi-device Suites - Purchased")]
        public string MultiDeviceSuitesPurchased { get; set; }

        /// <summary>
        /// Feeds EmbeddedVoiceMail, the first of the two entries in the "Messaging" group.
        /// </summary>
        [FormField("Embedded Voice Mail - Used")]
        public string EmbeddedVoiceMailUsed { get; set; }
        [FormField("Embedded Voice Mail")]
        public string EmbeddedVoiceMail { get; set; }
        [FormField("Embedded Voice Mail - Available for Allocation")]
        public string EmbeddedVoiceMailAvailableForAllocation { get; set; }
        [FormField("Embedded Voice Mail - Purchased")]
        public string EmbeddedVoiceMailPurchased { get; set; }

        /// <summary>
        /// Feeds EmbeddedVoiceMailPMS. The Pms casing in these property names is paired by hand
        /// with the PMS enum value.
        /// </summary>
        [FormField("Embedded Voice Mail PMS - Used")]
        public string EmbeddedVoiceMailPmsUsed { get; set; }
        [FormField("Embedded Voice Mail PMS")]
        public string EmbeddedVoiceMailPms { get; set; }
        [FormField("Embedded Voice Mail PMS - Available for Allocation")]
        public string EmbeddedVoiceMailPmsAvailableForAllocation { get; set; }
        [FormField("Embedded Voice Mail PMS - Purchased")]
        public string EmbeddedVoiceMailPmsPurchased { get; set; }

        /// <summary>
        /// Feeds DigitalLinks, the first of the four "Trunking / Networking" entries.
        /// </summary>
        [FormField("Digital Links - Used")]
        public string DigitalLinksUsed { get; set; }
        [FormField("Digital Links")]
        public string DigitalLinks { get; set; }
        [FormField("Digital Links - Available for Allocation")]
        public string DigitalLinksAvailableForAllocation { get; set; }
        [FormField("Digital Links - Purchased")]
        public string DigitalLinksPurchased { get; set; }

        /// <summary>
        /// Feeds Compression, whose display name is the same as its enum name.
        /// </summary>
        [FormField("Compression - Used")]
        public string CompressionUsed { get; set; }
        [FormField("Compression")]
        public string Compression { get; set; }
        [FormField("Compression - Available for Allocation")]
        public string CompressionAvailableForAllocation { get; set; }
        [FormField("Compression - Purchased")]
        public string CompressionPurchased { get; set; }

        /// <summary>
        /// The T38 suffix appears only in these property names. They feed the FAXOverIP entry,
        /// displayed as "FAX Over IP (T.38)".
        /// </summary>
        [FormField("FAX Over IP (T.38) - Used")]
        public string FaxOverIpT38Used { get; set; }
        [FormField("FAX Over IP (T.38)")]
        public string FaxOverIpT38 { get; set; }
        [FormField("FAX Over IP (T.38) - Available for Allocation")]
        public string FaxOverIpT38AvailableForAllocation { get; set; }
        [FormField("FAX Over IP (T.38) - Purchased")]
        public string FaxOverIpT38Purchased { get; set; }

        /// <summary>
        /// Feeds SIPTrunks, the last of the four "Trunking / Networking" entries.
        /// </summary>
        [FormField("SIP Trunks - Used")]
        public string SipTrunksUsed { get; set; }
        [FormField("SIP Trunks")]
        public string SipTrunks { get; set; }
        [FormField("SIP Trunks - Available for Allocation")]
        public string SipTrunksAvailableForAllocation { get; set; }
        [FormField("SIP Trunks - Purchased")]
        public string SipTrunksPurchased { get; set; }

        /// <summary>
        /// Feeds IDSConnection, which LicenseConfig assigns explicitly to "Others".
        /// </summary>
        [FormField("IDS Connection - Used")]
        public string IdsConnectionUsed { get; set; }
        [FormField("IDS Connection")]
        public string IdsConnection { get; set; }
        [FormField("IDS Connection - Available for Allocation")]
        public string IdsConnectionAvailableForAllocation { get; set; }
        [FormField("IDS Connection - Purchased")]
        public string IdsConnectionPurchased { get; set; }

        /// <summary>
        /// Feeds MLPP, the final entry in the returned list, also grouped as "Others".
        /// </summary>
        [FormField("MLPP - Used")]
        public string MlppUsed { get; set; }
        [FormField("MLPP")]
        public string Mlpp { get; set; }
        [FormField("MLPP - Available for Allocation")]
        public string MlppAvailableForAllocation { get; set; }
        [FormField("MLPP - Purchased")]
        public string MlppPurchased { get; set; }
        /// <summary>
        /// Builds a new list on every call, with one LicenseConfig per license kind, sixteen in
        /// total, in the same order as the field blocks above. Nothing is cached, so changes to the
        /// string fields show up on the next call. All sixty-four strings pass through
        /// ConfigHelper.ParseLicenseCount one by one.
        /// </summary>
        public List<LicenseConfig> GetLicensesByType()
        {
            // Every entry sets LocalOnly true and copies this row's NodeId. With NodeId "N1" the
            // IPUsers entry gets UniqueId "N1:IPUsers", and entries of the same type from two
            // different nodes never compare equal.
            return new List<LicenseConfig>
            {
                new LicenseConfig
                {
                    // Type is the entry's only identity input: LicenseConfig derives Id, Name and
                    // Group from it, so IPUsers yields Name "IP Users" and Group "Users".
                    Type = LicenseType.IPUsers,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(IpUsersUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(IpUsers),
                    Available = ConfigHelper.ParseLicenseCount(IpUsersAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(IpUsersPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.ExternalHotDeskUsers,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(ExternalHotDeskUsersUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(ExternalHotDeskUsers),
                    Available = ConfigHelper.ParseLicenseCount(ExternalHotDeskUsersAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(ExternalHotDeskUsersPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.ACDActiveAgents,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(AcdActiveAgentsUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(AcdActiveAgents),
                    Available = ConfigHelper.ParseLicenseCount(AcdActiveAgentsAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(AcdActiveAgentsPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.HTMLApplications,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(HtmlApplicationsUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(HtmlApplications),
                    Available = ConfigHelper.ParseLicenseCount(HtmlApplicationsAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(HtmlApplicationsPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.SingleLineUsers,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(SingleLineUsersUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(SingleLineUsers),
                    Available = ConfigHelper.ParseLicenseCount(SingleLineUsersAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(SingleLineUsersPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.MiVBConsoleActiveOperators,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(MiVoiceBusinessConsoleActiveOperatorsUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(MiVoiceBusinessConsoleActiveOperators),
                    Available = ConfigHelper.ParseLicenseCount(MiVoiceBusinessConsoleActiveOperatorsAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(MiVoiceBusinessConsoleActiveOperatorsPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.MultiDeviceUsers,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(MultiDeviceUsersUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(MultiDeviceUsers),
                    Available = ConfigHelper.ParseLicenseCount(MultiDeviceUsersAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(MultiDeviceUsersPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.MultiDeviceSuites,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(MultiDeviceSuitesUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(MultiDeviceSuites),
                    Available = ConfigHelper.ParseLicenseCount(MultiDeviceSuitesAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(MultiDeviceSuitesPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.EmbeddedVoiceMail,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMail),
                    Available = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.EmbeddedVoiceMailPMS,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailPmsUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailPms),
                    Available = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailPmsAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(EmbeddedVoiceMailPmsPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.DigitalLinks,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(DigitalLinksUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(DigitalLinks),
                    Available = ConfigHelper.ParseLicenseCount(DigitalLinksAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(DigitalLinksPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.Compression,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(CompressionUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(Compression),
                    Available = ConfigHelper.ParseLicenseCount(CompressionAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(CompressionPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.FAXOverIP,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(FaxOverIpT38Used),
                    Allocated = ConfigHelper.ParseLicenseCount(FaxOverIpT38),
                    Available = ConfigHelper.ParseLicenseCount(FaxOverIpT38AvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(FaxOverIpT38Purchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.SIPTrunks,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(SipTrunksUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(SipTrunks),
                    Available = ConfigHelper.ParseLicenseCount(SipTrunksAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(SipTrunksPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.IDSConnection,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(IdsConnectionUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(IdsConnection),
                    Available = ConfigHelper.ParseLicenseCount(IdsConnectionAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(IdsConnectionPurchased)
                },
                new LicenseConfig
                {
                    Type = LicenseType.MLPP,
                    NodeId = NodeId,
                    LocalOnly = true,
                    Used = ConfigHelper.ParseLicenseCount(MlppUsed),
                    Allocated = ConfigHelper.ParseLicenseCount(Mlpp),
                    Available = ConfigHelper.ParseLicenseCount(MlppAvailableForAllocation),
                    Purchased = ConfigHelper.ParseLicenseCount(MlppPurchased)
                },
            };
        }
    }
}
