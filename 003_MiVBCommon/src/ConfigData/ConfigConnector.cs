/*
 * Maps raw configuration tables, delivered as rows of strings, into typed configuration objects
 * for a telephony system. Derived classes provide the connection lifecycle and one Load method per
 * table. Each Get method here passes an ordered list of column names to its Load method, reads
 * every returned array by position, and fills one object per row. Most objects are stamped with
 * NodeId, which is looked up lazily in the network element table and cached, so the first Get call
 * also loads that table. Each list has its own lock, and some Get methods call others while
 * holding theirs.
 */
using MiVBCommon.ConfigData.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiVBCommon.ConfigData
{
    /// <summary>
    /// Each explicit interface implementation below forwards to a public Get method. A consumer can
    /// ask for a list through IConfigData&lt;T&gt; or IConfigMemberData&lt;T&gt; by type alone,
    /// while code holding the concrete class calls the named method. IConfigData&lt;T&gt; lists
    /// take no argument and return a whole table. IConfigMemberData&lt;T&gt; lists take a group or
    /// number id and return only the matching rows.
    /// </summary>
    public abstract class ConfigConnector :
                                            IMiVBConfigConnector,
                                            IConfigData<NodeConfig>,
                                            IConfigData<AboutConfig>,
                                            IConfigData<SMDROptionsConfig>,
                                            IConfigData<AgentConfig>,
                                            IConfigData<CallForwardConfig>,
                                            IConfigData<CallReroutingAlwaysAltsConfig>,
                                            IConfigData<CallReroutingConfig>,
                                            IConfigData<CallReroutingFirstAltsConfig>,
                                            IConfigData<CallReroutingSecondAltsConfig>,
                                            IConfigData<ClassOfServiceConfig>,
                                            IConfigData<ConsoleSoftkeyConfig>,
                                            IConfigData<DIDConfig>,
                                            IConfigData<DirectoryConfig>,
                                            IConfigData<ExpressGroupConfig>,
                                            IConfigData<HuntGroupConfig>,
                                            IConfigData<IPConsoleConfig>,
                                            IConfigData<LicenseConfig>,
                                            IConfigData<NetworkElementConfig>,
                                            IConfigData<PathConfig>,
                                            IConfigData<PickupGroupConfig>,
                                            IConfigData<RingGroupConfig>,
                                            IConfigData<SkillGroupConfig>,
                                            IConfigData<SystemOptionsConfig>,
                                            IConfigData<TrunkConfig>,
                                            IConfigData<TrunkGroup>,
                                            IConfigData<TrunkProfile>,
                                            IConfigData<UserConfig>,
                                            IConfigData<UserRoleConfig>,
                                            IConfigData<ZoneConfig>,
                                            IConfigMemberData<SoftkeyConfig>,
                                            IConfigMemberData<PathMemberConfig>,
                                            IConfigMemberData<ExpressGroupMemberConfig>,
                                            IConfigMemberData<HuntGroupMemberConfig>,
                                            IConfigMemberData<PickupGroupMemberConfig>,
                                            IConfigMemberData<RingGroupMemberConfig>,
                                            IConfigMemberData<SkillGroupMemberConfig>
    {
        // Cached node id, where null means not resolved yet. The NodeId getter fills it from the
        // network element list and the setter can overwrite it. Reads and writes of this field are
        // not guarded by any of the lock objects declared below.
        private string nodeId;

        // Connection state and lifecycle are implemented by derived classes. No Get method in this
        // class checks Connected or calls Prepare, TestConnection or Cleanup, so a Load method is
        // reached whatever the connection state is.
        public abstract bool Connected { get; }

        public abstract void Prepare();

        public abstract void Cleanup();

        public abstract bool TestConnection();

        // Returns the single about record, or null. The IConfigData<AboutConfig> implementation
        // turns null into an empty list rather than a list holding null.
        protected abstract AboutConfig GetAboutInfo();

        // Each Load method receives the column names to fetch and returns one string array per
        // row. The mapping code indexes every array by the position of a name in the list it
        // passed, so a derived class has to return values in exactly that order. For example,
        // GetDID's list starts with "DID Number", so row[0] becomes the DID id. A non-empty row
        // shorter than the highest index used throws IndexOutOfRangeException, since only some Get
        // methods check row length.
        protected abstract List<string[]> LoadAcdPaths(List<string> columnNames);
        protected abstract List<string[]> LoadAgentList(List<string> columnNames);
        protected abstract List<string[]> LoadCallForwardingProfiles(List<string> columnNames);
        protected abstract List<string[]> LoadCallReroutingAlwaysAltsEntries(List<string> columnNames);
        protected abstract List<string[]> LoadCallReroutingEntries(List<string> columnNames);
        protected abstract List<string[]> LoadCallReroutingFirstAltsEntries(List<string> columnNames);
        protected abstract List<string[]> LoadCallReroutingSecondAltsEntries(List<string> columnNames);
        protected abstract List<string[]> LoadClassOfService(List<string> columnNames);
        protected abstract List<string[]> LoadConsoleSoftkeys(List<string> columnNames);
        protected abstract List<string[]> LoadDIDs(List<string> columnNames);
        protected abstract List<string[]> LoadDirectoryAssignment(List<string> columnNames);
        protected abstract List<string[]> LoadExpressGroupMembers(List<string> columnNames);
        protected abstract List<string[]> LoadExpressGroups(List<string> columnNames);
        protected abstract List<string[]> LoadHuntGroupMembers(List<string> columnNames);
        protected abstract List<string[]> LoadHuntGroups(List<string> columnNames);
        protected abstract List<string[]> LoadIPConsoles(List<string> columnNames);
        protected abstract List<string[]> LoadLicenseInfo(List<string> columnNames);
        protected abstract List<string[]> LoadNetworkElementConfig(List<string> columnNames);
        protected abstract List<string[]> LoadPathOptions(List<string> columnNames);
        protected abstract List<string[]> LoadPickupGroupMembers(List<string> columnNames);
        protected abstract List<string[]> LoadPickupGroups(List<string> columnNames);
        protected abstract List<string[]> LoadRingGroupMembers(List<string> columnNames);
        protected abstract List<string[]> LoadRingGroups(List<string> columnNames);
        protected abstract List<string[]> LoadSkillGroupMembers(List<string> columnNames);
        protected abstract List<string[]> LoadSkillGroups(List<string> columnNames);
        protected abstract List<string[]> LoadSmdrOptions(List<string> columnNames);
        protected abstract List<string[]> LoadSoftkeys(List<string> columnNames);
        protected abstract List<string[]> LoadSystemOptions(List<string> columnNames);
        protected abstract List<string[]> LoadTrunkGroups(List<string> columnNames);
        protected abstract List<string[]> LoadTrunkProfiles(List<string> columnNames);
        protected abstract List<string[]> LoadTrunks(List<string> columnNames);
        protected abstract List<string[]> LoadUserConfig(List<string> columnNames);
        protected abstract List<string[]> LoadUserRoles(List<string> columnNames);
        protected abstract List<string[]> LoadZones(List<string> columnNames);


        // Set only by the constructor. ServerAddress also takes part in the NodeId lookup, where
        // it is compared with each network element's address column. Username and Password are
        // exposed publicly and are not read by any code in this class.
        public string Username { get; }
        public string Password { get; }
        public string ServerAddress { get; }

        // Lazily resolved id of the node this connector talks to, copied into most objects built
        // below. The first read calls GetNetworkElements and takes the NodeId column of the
        // matching element. Later reads return the cached value without touching the table.
        public string NodeId
        {
            get
            {
                if (nodeId == null)
                {
                    // Find returns the first element in table order that is either marked local or
                    // has an address equal to ServerAddress, so table order decides ties. With
                    // rows [A: local false, address equal to ServerAddress] then [B: local true],
                    // A is chosen. The address comparison is exact and case sensitive because it
                    // uses string ==.
                    var element = GetNetworkElements().Find(e => e.IsCurrent == true || e.IPAddress == ServerAddress);
                    // When nothing matches, the field stays null and null is returned, and the
                    // next read repeats the lookup. Since the object initializers below read
                    // NodeId once per row, that lookup runs for each row until a value has been
                    // cached.
                    if (element != null)
                        nodeId = element.NodeId;
                }
                return nodeId;
            }

            // Assigning a value makes every later read return it without a lookup. Assigning null
            // makes the next read perform the lookup again.
            set
            {
                nodeId = value;
            }
        }

        // One lock per list, so concurrent calls for the same list run one at a time while
        // different lists can load in parallel. Locks nest. GetAgentList holds agentListLock while
        // taking userListLock and directoryListLock. GetPathMembers holds pathMembersListLock
        // while taking pathListLock and then agentListLock. Reading NodeId inside any locked block
        // can take networkElementListLock. Keep that nesting in one direction when adding a Get
        // method that calls another.
        private readonly object networkElementListLock = new object();
        private readonly object systemOptionsListLock = new object();
        private readonly object smdrOptionsListLock = new object();
        private readonly object licenseInfoLock = new object();
        private readonly object userListLock = new object();
        private readonly object directoryListLock = new object();
        private readonly object didListLock = new object();
        private readonly object callFowardingListLock = new object();
        private readonly object agentListLock = new object();
        private readonly object trunkListLock = new object();
        private readonly object trunkGroupLock = new object();
        private readonly object trunkProfileLock = new object();
        private readonly object pathListLock = new object();
        private readonly object skillGroupListLock = new object();
        private readonly object expressGroupListLock = new object();
        private readonly object huntGroupListLock = new object();
        private readonly object ringGroupListLock = new object();
        private readonly object pickupGroupListLock = new object();
        private readonly object ipConsoleListLock = new object();
        private readonly object consoleSoftkeyListLock = new object();
        private readonly object softkeyListLock = new object();
        private readonly object pathMembersListLock = new object();
        private readonly object skillGroupMembersListLock = new object();
        private readonly object expressGroupMembersListLock = new object();
        private readonly object huntGroupMembersListLock = new object();
        private readonly object ringGroupMembersListLock = new object();
        private readonly object pickupGroupMembersListLock = new object();
        // The four call rerouting tables, user roles, zones and class of service follow the same
        // one-lock-per-list rule. Each is taken only by its own Get method and never while another
        // list lock is held by this class.
        private readonly object callReroutingLock = new object();
        private readonly object callReroutingAlwaysAltsLock = new object();
        private readonly object callReroutingFirstAltsLock = new object();
        private readonly object callReroutingSecondAltsLock = new object();
        private readonly object userRolesLock = new object();
        private readonly object zonesLock = new object();
        private readonly object cosLock = new object();

        // Only stores the three connection values. Nothing is validated, no connection is opened
        // here, and NodeId starts unresolved.
        protected ConfigConnector(string serverAddress, string username, string password)
        {
            this.ServerAddress = serverAddress;
            this.Username = username;
            this.Password = password;
        }

        #region IConfigData interface

        // Builds a one-element list from NodeId alone, with no Load call of its own. Id and NodeId
        // both take the resolved value, and both are null when no network element matched.
        List<NodeConfig> IConfigData<NodeConfig>.Get()
        {
            return new List<NodeConfig>() { new NodeConfig() { NodeId = this.NodeId, Id = this.NodeId, } };
        }

        // Wraps GetAboutInfo in a list, with one element when it returns a record and none when it
        // returns null.
        List<AboutConfig> IConfigData<AboutConfig>.Get()
        {
            List<AboutConfig> acfglist = new List<AboutConfig>();
            var acfg = this.GetAboutInfo();
            if (acfg != null)
                acfglist.Add(acfg);
            return acfglist;
        }

        List<NetworkElementConfig> IConfigData<NetworkElementConfig>.Get()
        {
            return this.GetNetworkElements();
        }

        // Loads the network element table and maps each row to a NetworkElementConfig. Unlike the
        // other Get methods it never reads this.NodeId and takes NodeId from its own row instead.
        // Reading the property here while it is still null would re-enter the getter, which calls
        // this method again.
        public List<NetworkElementConfig> GetNetworkElements()
        {
            lock (this.networkElementListLock)
            {
                // Thirteen names, so each row must hold at least thirteen values. The indices used
                // below follow this order; for example "Local" is index 5 and "PBX Number/Cluster
                // Element ID" is index 11.
                List<string[]> rows = this.LoadNetworkElementConfig(new List<string>() {
                        "Network element ID",
                        "Name",
                        "Type",
                        "FQDN or IP Address",
                        "Data Sharing",
                        "Local",
                        "Version",
                        "Zone",
                        "System Info",
                        "Clustered",
                        "Cluster Name",
                        "PBX Number/Cluster Element ID",
                        "Primary Node Id (PNI)"});

                // Each call builds a new list from a fresh Load call. Nothing here is cached, so
                // repeated NodeId lookups and repeated Get calls both reach the Load method every
                // time.
                List<NetworkElementConfig> networkConfigList = new List<NetworkElementConfig>();
                foreach (var row in rows)
                {
                    // IsCurrent comes from the Local column and is what the NodeId getter searches
                    // for. Id is the network element ID while NodeId is the PBX number or cluster
                    // element id, so the two can differ. DataSharing is true when StringToBool
                    // accepts the cell or when the cell is the literal "----". Any other value
                    // StringToBool rejects gives false.
                    networkConfigList.Add(new NetworkElementConfig()
                    {
                        IsCurrent = ConfigHelper.StringToBool(row[5]),
                        Id = row[0],
                        NodeId = row[11],
                        PrimaryNodeID = row[12],
                        Name = row[1],
                        Type = row[2],
                        IPAddress = row[3],
                        DataSharing = ConfigHelper.StringToBool(row[4]) || row[4] == "----",
                        Version = row[6],
                        Zone = row[7],
                        SystemInfo = row[8],
                        Clustered = ConfigHelper.StringToBool(row[9]),
                        ClusterName = row[10],
                    });
                }

                return networkConfigList;
            }
        }

        List<SystemOptionsConfig> IConfigData<SystemOptionsConfig>.Get()
        {
            return this.GetSystemOptions();
        }

        // Reads the system name and the data synchronization flag. The system name becomes Id,
        // with one object per returned row; the flag goes through StringToBool.
        public List<SystemOptionsConfig> GetSystemOptions()
        {
            lock (this.systemOptionsListLock)
            {
                var rows = this.LoadSystemOptions(new List<string>() {
                        "System Name",
                        "System Data Synchronization"});

                List<SystemOptionsConfig> systemOptionsConfigList = new List<SystemOptionsConfig>();
                foreach (var row in rows)
                {
                    systemOptionsConfigList.Add(new SystemOptionsConfig()
                    {
                        Id = row[0],
                        NodeId = this.NodeId,
                        SystemDataSynchronization = ConfigHelper.StringToBool(row[1]),
                    });
                }
                return systemOptionsConfigList;
            }
        }

        List<SMDROptionsConfig> IConfigData<SMDROptionsConfig>.Get()
        {
            return this.GetSMDROptions();
        }

        // Maps the SMDR options table. Its 31 names map to indices 0 to 30, so inserting a name
        // anywhere but the end shifts every index after it in the initializer below.
        public List<SMDROptionsConfig> GetSMDROptions()
        {
            lock (this.smdrOptionsListLock)
            {
                List<string[]> rows = this.LoadSmdrOptions(new List<string>() {
                        "Account Code Reporting for Internal Calls",
                        "ANI/DNIS/ISDN/CLASS Number Delivery Reporting",
                        "Extended Digit Length",
                        "Extended Time To Answer",
                        "MCD - Report Transfers",
                        "Network Format",
                        "OLI Node ID Format for Incoming Trunk Calls",
                        "Path Reporting for Internal ACD2 Calls",
                        "Report Account Codes",
                        "Report Attendant Name",
                        "Report Incoming Calls",
                        "Report Internal Calls",
                        "Report Internal Unanswered Calls",
                        "Report Meter Pulses",
                        "Report Outgoing Calls",
                        "SMDR Extended Reporting Level 1",
                        "SMDR Extended Reporting Level 2",
                        "SMDR Meter Unit Per Station",
                        "SMDR Record Transfer",
                        "Standardized Call ID Format",
                        "Standardized Network OLI",
                        "Suite Services Reporting",
                        "System Identification",
                        "Time Change Reporting",
                        "Twenty-four Hour Time Reporting",
                        "SMDR Real Time Reporting",
                        "Tag Call Reporting",
                        "Tag Call Identifier",
                        "Number of destination address digits to mask",
                        "Two B-Channel Transfer Reporting",
                        "Location Information Reporting"});

                List<SMDROptionsConfig> smdrConfigList = new List<SMDROptionsConfig>();
                foreach (var row in rows)
                {
                    // Id and SystemIdentification both come from index 22, the System
                    // Identification column, so each record is keyed by that value. Most flags go
                    // through StringToBool. MCDReportTransfers and TagCallIdentifier keep the raw
                    // text. NumberOfDestinationDigitsToMask uses StringToInt, so "4" gives 4 while
                    // an empty, null or non-numeric cell gives 0.
                    smdrConfigList.Add(new SMDROptionsConfig()
                    {
                        Id = row[22],
                        NodeId = this.NodeId,
                        AccountCodeReporting = ConfigHelper.StringToBool(row[0]),
                        ANIDNISISDNCLASSDeliveryReporting = ConfigHelper.StringToBool(row[1]),
                        ExtendedDigitLength = ConfigHelper.StringToBool(row[2]),
                        ExtendedTimeToAnswer = ConfigHelper.StringToBool(row[3]),
                        MCDReportTransfers = row[4],
                        NetworkFormat = ConfigHelper.StringToBool(row[5]),
                        OLINodeIDFormat = ConfigHelper.StringToBool(row[6]),
                        PathReportingForInternalACD2 = ConfigHelper.StringToBool(row[7]),
                        ReportAccountCodes = ConfigHelper.StringToBool(row[8]),
                        ReportAttendantName = ConfigHelper.StringToBool(row[9]),
                        ReportIncomingCalls = ConfigHelper.StringToBool(row[10]),
                        ReportInternalCalls = ConfigHelper.StringToBool(row[11]),
                        ReportInternalUnansweredCalls = ConfigHelper.StringToBool(row[12]),
                        ReportMeterPulses = ConfigHelper.StringToBool(row[13]),
                        ReportOutgoingCalls = ConfigHelper.StringToBool(row[14]),
                        SMDRExtendedReporting1 = ConfigHelper.StringToBool(row[15]),
                        SMDRExtendedReporting2 = ConfigHelper.StringToBool(row[16]),
                        SMDRMeterUnitPerStation = ConfigHelper.StringToBool(row[17]),
                        SMDRRecordTransfer = ConfigHelper.StringToBool(row[18]),
                        StandardizedCallIDFormat = ConfigHelper.StringToBool(row[19]),
                        StandardizedNetworkOLI = ConfigHelper.StringToBool(row[20]),
                        SuiteServicesReporting = ConfigHelper.StringToBool(row[21]),
                        SystemIdentification = row[22],
                        TimeChangeReporting = ConfigHelper.StringToBool(row[23]),
                        TwentyFourHourTimeReporting = ConfigHelper.StringToBool(row[24]),
                        SMDRRealTimeReporting = ConfigHelper.StringToBool(row[25]),
                        TagCallReporting = ConfigHelper.StringToBool(row[26]),
                        TagCallIdentifier = row[27],
                        NumberOfDestinationDigitsToMask = StringToInt(row[28]),
                        TwoBChannedTransferReporting = ConfigHelper.StringToBool(row[29]),
                        LocationInformationReporting = ConfigHelper.StringToBool(row[30]),
                    });
                }

                return smdrConfigList;
            }
        }

        List<LicenseConfig> IConfigData<LicenseConfig>.Get()
        {
            return this.GetLicenseInfo();
        }

        // Reads only the first row of the license table and expands it into one LicenseConfig per
        // license type, sixteen in all. An empty table gives an empty list. Index 0, the record
        // id, is requested but not stored, which is why the counts start at index 1.
        public List<LicenseConfig> GetLicenseInfo()
        {
            lock (this.licenseInfoLock)
            {
                // After the record id, the names come in groups of four per license type: the Used
                // count, the bare-named allocated total, the available count and the purchased
                // count. The blocks below read them in that same order.
                List<string[]> rows = this.LoadLicenseInfo(new List<string>() {
                        "Application Record ID",
                        "IP Users - Used",
                        "IP Users",
                        "IP Users - Available for Allocation",
                        "IP Users - Purchased",
                        "External Hot Desk Users - Used",
                        "External Hot Desk Users",
                        "External Hot Desk Users - Available for Allocation",
                        "External Hot Desk Users - Purchased",
                        "ACD Active Agents - Used",
                        "ACD Active Agents",
                        "ACD Active Agents - Available for Allocation",
                        "ACD Active Agents - Purchased",
                        "HTML Applications - Used",
                        "HTML Applications",
                        "HTML Applications - Available for Allocation",
                        "HTML Applications - Purchased",
                        "Single Line Users - Used",
                        "Single Line Users",
                        "Single Line Users - Available for Allocation",
                        "Single Line Users - Purchased",
                        "MiVoice Business Console Active Operators - Used",
                        "MiVoice Business Console Active Operators",
                        "MiVoice Business Console Active Operators - Available for Allocation",
                        "MiVoice Business Console Active Operators - Purchased",
                        "Multi-device Users - Used",
                        "Multi-device Users",
                        "Multi-device Users - Available for Allocation",
                        "Multi-device Users - Purchased",
                        "Multi-device Suites - Used",
                        "Multi-device Suites",
                        "Multi-device Suites - Available for Allocation",
                        "Multi-device Suites - Purchased",
                        "Embedded Voice Mail - Used",
                        "Embedded Voice Mail",
                        "Embedded Voice Mail - Available for Allocation",
                        "Embedded Voice Mail - Purchased",
                        "Embedded Voice Mail PMS - Used",
                        "Embedded Voice Mail PMS",
                        "Embedded Voice Mail PMS - Available for Allocation",
                        "Embedded Voice Mail PMS - Purchased",
                        "Digital Links - Used",
                        "Digital Links",
                        "Digital Links - Available for Allocation",
                        "Digital Links - Purchased",
                        "Compression - Used",
                        "Compression",
                        "Compression - Available for Allocation",
                        "Compression - Purchased",
                        "FAX Over IP (T.38) - Used",
                        "FAX Over IP (T.38)",
                        "FAX Over IP (T.38) - Available for Allocation",
                        "FAX Over IP (T.38) - Purchased",
                        "SIP Trunks - Used",
                        "SIP Trunks",
                        "SIP Trunks - Available for Allocation",
                        "SIP Trunks - Purchased",
                        "IDS Connection - Used",
                        "IDS Connection",
                        "IDS Connection - Available for Allocation",
                        "IDS Connection - Purchased",
                        "MLPP - Used",
                        "MLPP",
                        "MLPP - Available for Allocation",
                        "MLPP - Purchased",
                    });

                var licenseInfoList = new List<LicenseConfig>();
                // FirstOrDefault gives null for an empty list, so no objects are added. Rows after
                // the first are never read.
                var row = rows.FirstOrDefault();
                if (row != null)
                {
                    // License type k, counting from 0 in the order below, reads indices 1+4k to
                    // 4+4k, so IPUsers (k=0) uses 1 to 4. The bare name column, such as "IP
                    // Users", goes to Allocated. Every entry is marked LocalOnly, and all four
                    // counts are parsed by ConfigHelper.ParseLicenseCount.
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.IPUsers,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[1]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[2]),
                        Available = ConfigHelper.ParseLicenseCount(row[3]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[4]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.ExternalHotDeskUsers,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[5]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[6]),
                        Available = ConfigHelper.ParseLicenseCount(row[7]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[8]),
                    });

                    // ACDActiveAgents is k=2, reading indices 9 to 12; HTMLApplications that
                    // follows is k=3, reading 13 to 16.
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.ACDActiveAgents,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[9]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[10]),
                        Available = ConfigHelper.ParseLicenseCount(row[11]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[12]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.HTMLApplications,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[13]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[14]),
                        Available = ConfigHelper.ParseLicenseCount(row[15]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[16]),
                    });

                    // SingleLineUsers is k=4 (indices 17 to 20) and the console operator block
                    // after it is k=5 (21 to 24).
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.SingleLineUsers,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[17]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[18]),
                        Available = ConfigHelper.ParseLicenseCount(row[19]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[20]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.MiVBConsoleActiveOperators,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[21]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[22]),
                        Available = ConfigHelper.ParseLicenseCount(row[23]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[24]),
                    });

                    // MultiDeviceUsers is k=6 (25 to 28) and MultiDeviceSuites is k=7 (29 to 32).
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.MultiDeviceUsers,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[25]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[26]),
                        Available = ConfigHelper.ParseLicenseCount(row[27]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[28]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.MultiDeviceSuites,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[29]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[30]),
                        Available = ConfigHelper.ParseLicenseCount(row[31]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[32]),
                    });

                    // EmbeddedVoiceMail is k=8, reading indices 33 to 36, and the PMS variant
                    // after it is k=9, reading 37 to 40.
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.EmbeddedVoiceMail,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[33]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[34]),
                        Available = ConfigHelper.ParseLicenseCount(row[35]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[36]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.EmbeddedVoiceMailPMS,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[37]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[38]),
                        Available = ConfigHelper.ParseLicenseCount(row[39]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[40]),
                    });

                    // DigitalLinks is k=10 (41 to 44), Compression k=11 (45 to 48), FAXOverIP k=12
                    // (49 to 52) and SIPTrunks k=13 (53 to 56).
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.DigitalLinks,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[41]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[42]),
                        Available = ConfigHelper.ParseLicenseCount(row[43]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[44]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.Compression,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[45]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[46]),
                        Available = ConfigHelper.ParseLicenseCount(row[47]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[48]),
                    });

                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.FAXOverIP,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[49]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[50]),
                        Available = ConfigHelper.ParseLicenseCount(row[51]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[52]),
                    });
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.SIPTrunks,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[53]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[54]),
                        Available = ConfigHelper.ParseLicenseCount(row[55]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[56]),
                    });

                    // IDSConnection is k=14, reading indices 57 to 60.
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.IDSConnection,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[57]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[58]),
                        Available = ConfigHelper.ParseLicenseCount(row[59]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[60]),
                    });
                    // MLPP is the last block, k=15, ending at index 64, which is the 65th and
                    // final requested column.
                    licenseInfoList.Add(new LicenseConfig()
                    {
                        Type = LicenseType.MLPP,
                        NodeId = this.NodeId,
                        LocalOnly = true,
                        Used = ConfigHelper.ParseLicenseCount(row[61]),
                        Allocated = ConfigHelper.ParseLicenseCount(row[62]),
                        Available = ConfigHelper.ParseLicenseCount(row[63]),
                        Purchased = ConfigHelper.ParseLicenseCount(row[64]),
                    });
                }

                return licenseInfoList;
            }
        }

        List<UserConfig> IConfigData<UserConfig>.Get()
        {
            return this.GetUsers();
        }

        // Maps the user table. Index 2 and index 10 are requested under the same name, and
        // whatever the Load method returns at each position goes to PrimaryId and
        // PrimaryPhoneServiceId respectively.
        public List<UserConfig> GetUsers()
        {
            lock (this.userListLock)
            {
                List<string[]> rows = this.LoadUserConfig(new List<string>() {
                        "Hosted User Service Guid",
                        "User Id",
                        "Primary Phone Service Id Ref",
                        "Last Name",
                        "First Name",
                        "Number",
                        "Department",
                        "Location",
                        "Role Name",
                        "Email",
                        "Primary Phone Service Id Ref",
                        "Directory Name",
                        "Home Element",
                        "Device Type",
                        "CESID",
                        "Service Label",
                        "Zone ID",
                        "Single Line Phone",
                        "Class of Service - Day",
                        "Class of Service - Night1",
                        "Class of Service - Night2",
                        "Class of Restriction - Day",
                        "Class of Restriction - Night1",
                        "Class of Restriction - Night2",
                        "Pin Security Status",
                        "Hot Desking User",
                        "ACD Enabled",
                        "External Hot Desk User License",
                        "Use DID Number for Outgoing Calls",
                        "Service Level",
                        "Voice Mail",
                        "Desktop Admin",
                        "User Profile Login ID",
                        "Local-only DN"});

                List<UserConfig> users = new List<UserConfig>();
                // Each row yields one user. Name joins the first and last name with a space only
                // when both are non-empty. "A" and "B" give "A B", an empty first name with "B"
                // gives "B", and two empty cells give an empty string.
                foreach (var row in rows)
                {
                    // Id is the user's number (index 5) and ServiceId is the hosted user service
                    // guid (index 0). GetAgentList matches on these, as well as on UserId and
                    // PrimaryId, when it links agents to users. RoleId receives the role name
                    // column as it stands, and the flag columns go through StringToBool.
                    users.Add(new UserConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[5],
                        ServiceId = row[0],
                        UserId = row[1],
                        PrimaryId = row[2],
                        LastName = row[3],
                        FirstName = row[4],
                        Name = $"{row[4]}{(!string.IsNullOrEmpty(row[4]) && !string.IsNullOrEmpty(row[3]) ? " " : "")}{row[3]}",
                        Department = row[6],
                        Location = row[7],
                        RoleId = row[8],
                        Email = row[9],
                        PrimaryPhoneServiceId = row[10],
                        DirectoryName = row[11],
                        HomeElementId = row[12],
                        DeviceType = row[13],
                        CESID = row[14],
                        ServiceLabel = row[15],
                        ZoneId = row[16],
                        SingleLinePhone = ConfigHelper.StringToBool(row[17]),
                        ClassOfServiceDay = row[18],
                        ClassOfServiceNight1 = row[19],
                        ClassOfServiceNight2 = row[20],
                        ClassOfRestrictionDay = row[21],
                        ClassOfRestrictionNight1 = row[22],
                        ClassOfRestrictionNight2 = row[23],
                        PinSecurityStatus = row[24],
                        HotDeskingUser = ConfigHelper.StringToBool(row[25]),
                        AcdEnabled = ConfigHelper.StringToBool(row[26]),
                        ExternalHotDeskUserLicense = ConfigHelper.StringToBool(row[27]),
                        UseDIDNumberForOutgoingCalls = ConfigHelper.StringToBool(row[28]),
                        ServiceLevel = row[29],
                        VoiceMail = ConfigHelper.StringToBool(row[30]),
                        DesktopAdmin = ConfigHelper.StringToBool(row[31]),
                        LoginID = row[32],
                        LocalOnly = ConfigHelper.StringToBool(row[33]),
                    });
                }
                return users;
            }
        }

        List<DirectoryConfig> IConfigData<DirectoryConfig>.Get()
        {
            return this.GetDirectory();
        }

        // Maps directory entries. Id is the directory number (index 1) and UserId is the GUID
        // column (index 8). GetAgentList looks entries up by number and then uses that GUID to
        // find the owning user.
        public List<DirectoryConfig> GetDirectory()
        {
            lock (this.directoryListLock)
            {
                List<string[]> rows = this.LoadDirectoryAssignment(new List<string>() {
                        "Name",
                        "Number",
                        "Prime Name",
                        "Privacy",
                        "Cluster Element Id/Int/Ext/Speed Call",
                        "Department",
                        "Location",
                        "PNI",
                        "GUID",
                        "Include In Phonebook",});

                List<DirectoryConfig> directory = new List<DirectoryConfig>();
                foreach (var row in rows)
                {
                    directory.Add(new DirectoryConfig()
                    {
                        NodeId = this.NodeId,
                        Name = row[0],
                        Id = row[1],
                        PrimeName = ConfigHelper.StringToBool(row[2]),
                        Privacy = row[3],
                        ClusterElementId = row[4],
                        Department = row[5],
                        Location = row[6],
                        PNI = row[7],
                        UserId = row[8],
                        IncludeInPhonebook = ConfigHelper.StringToBool(row[9]),
                    });
                }
                return directory;
            }
        }

        List<DIDConfig> IConfigData<DIDConfig>.Get()
        {
            return this.GetDID();
        }

        // Maps DID entries keyed by DID number. PrimaryNodeId is the table's PNI value, kept
        // separate from the NodeId stamped from the connector; destination and type stay raw text.
        public List<DIDConfig> GetDID()
        {
            lock (this.didListLock)
            {
                List<string[]> rows = this.LoadDIDs(new List<string>() {
                        "DID Number",
                        "Primary Node Id (PNI)",
                        "Destination Number",
                        "DID Type"});

                List<DIDConfig> didConfigList = new List<DIDConfig>();
                foreach (var row in rows)
                {
                    didConfigList.Add(new DIDConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        PrimaryNodeId = row[1],
                        DestinationNumber = row[2],
                        Type = row[3],
                    });
                }
                return didConfigList;
            }
        }

        List<CallForwardConfig> IConfigData<CallForwardConfig>.Get()
        {
            return this.GetCallForwarding();
        }

        // Maps call forwarding profiles. The type text is converted by
        // CallForwardConfig.ParseCallForwardType and the enabled flag by StringToBool. Id is the
        // number column, so a number listed with several forward types gives several objects
        // sharing that Id.
        public List<CallForwardConfig> GetCallForwarding()
        {
            lock (this.callFowardingListLock)
            {
                List<string[]> rows = this.LoadCallForwardingProfiles(new List<string>() {
                        "Number",
                        "Call Forward Type",
                        "Forwarding Destination",
                        "Forwarding Enabled"});

                List<CallForwardConfig> callForwardList = new List<CallForwardConfig>();
                foreach (var row in rows)
                {
                    callForwardList.Add(new CallForwardConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Type = CallForwardConfig.ParseCallForwardType(row[1]),
                        Destination = row[2],
                        Enabled = ConfigHelper.StringToBool(row[3]),
                    });
                }
                return callForwardList;
            }
        }

        List<AgentConfig> IConfigData<AgentConfig>.Get()
        {
            return this.GetAgentList();
        }

        // Builds agents and links each one to a user service id. Users and the directory are
        // loaded while agentListLock is held.
        public List<AgentConfig> GetAgentList()
        {
            lock (this.agentListLock)
            {
                var rows = LoadAgentList(new List<string>() {
                        "Agent ID",
                        "Agent Name",
                        "Group ID 1",
                        "Local-only DN"});

                List<AgentConfig> agentList = new List<AgentConfig>();
                List<UserConfig> users = new List<UserConfig>();
                List<DirectoryConfig> directories = new List<DirectoryConfig>();

                // Users and directory are loaded only when the agent table returned at least one
                // row, so an empty table costs just one Load call and the lookups below work on
                // empty lists.
                if (rows.Count > 0)
                {
                    users = this.GetUsers();
                    directories = this.GetDirectory();
                }

                // Rows that are null or hold fewer than four values are skipped rather than
                // indexed. For a null row, ?.Length yields null, and null > 3 is false.
                foreach (var row in rows.Where(agent => agent?.Length > 3))
                {
                    string agentId = row[0];
                    string name = row[1];
                    string groupId1 = row[2];
                    string localOnly = row[3];

                    string userRef = null;
                    // Linking runs in steps. The directory entry whose number equals the agent id
                    // gives a user GUID, and the users with that UserId are collected. Among them,
                    // the one whose number equals the agent id wins; otherwise the one whose
                    // ServiceId equals its own PrimaryId is taken. For agent 1234 with directory
                    // GUID G, a user with UserId G and number 1234 is preferred. With no match,
                    // UserRefId stays null.
                    var directory = directories.Find(d => d.Id == agentId);
                    if (directory != null)
                    {
                        var matchingUsers = users.Where(u => u.UserId == directory.UserId).ToList();
                        if (matchingUsers != null)
                        {
                            var user = matchingUsers.Find(u => u.Id == agentId);
                            if (user == null)
                                user = matchingUsers.Find(u => u.ServiceId == u.PrimaryId);
                            // Only the chosen user's ServiceId is kept, as UserRefId, and
                            // GetPathMembers copies it into each path member.
                            if (user != null)
                                userRef = user.ServiceId;
                        }
                    }

                    // Id and AgentId both hold the agent id. PrimaryGroupId is the Group ID 1
                    // column, which GetPathMembers compares with a path's primary skill group.
                    agentList.Add(new AgentConfig()
                    {
                        NodeId = this.NodeId,
                        Id = agentId,
                        AgentId = agentId,
                        Name = name,
                        PrimaryGroupId = groupId1,
                        UserRefId = userRef,
                        LocalOnly = ConfigHelper.StringToBool(localOnly),
                    });
                }
                return agentList;
            }
        }

        List<TrunkConfig> IConfigData<TrunkConfig>.Get()
        {
            return this.GetTrunkList();
        }

        // Maps trunks keyed by trunk service number. The three non-dial-in answer points, one per
        // time period, and the single dial-in answer point are copied as raw text.
        public List<TrunkConfig> GetTrunkList()
        {
            lock (this.trunkListLock)
            {
                List<string[]> rows = this.LoadTrunks(new List<string>() {
                        "Trunk Service Number",
                        "Trunk Label",
                        "Non-dial In Trunks Answer Point - Day",
                        "Non-dial In Trunks Answer Point - Night 1",
                        "Non-dial In Trunks Answer Point - Night 2",
                        "Dial In Trunks Answer Point"});

                List<TrunkConfig> trunkConfigList = new List<TrunkConfig>();
                foreach (var row in rows)
                {
                    trunkConfigList.Add(new TrunkConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Label = row[1],
                        NonDialInAnswerPointDay = row[2],
                        NonDialInAnswerPointNight1 = row[3],
                        NonDialInAnswerPointNight2 = row[4],
                        DialInAnswerPoint = row[5],
                    });
                }

                return trunkConfigList;
            }
        }

        List<TrunkGroup> IConfigData<TrunkGroup>.Get()
        {
            return this.GetTrunkGroupList();
        }

        // Maps trunk groups keyed by the Xnet trunk group number. Every field, including the hop
        // count and trunk count, stays as raw text with no numeric parsing.
        public List<TrunkGroup> GetTrunkGroupList()
        {
            lock (this.trunkGroupLock)
            {
                List<string[]> rows = this.LoadTrunkGroups(new List<string>() {
                        "Xnet Trunk Group Number",
                        "PBX Number",
                        "Local Profile Number",
                        "Maximum Network Hops",
                        "Network Signaling Type",
                        "Voice Medium Type",
                        "Number of Trunks",
                        "Comments"});

                List<TrunkGroup> trunkGroupList = new List<TrunkGroup>();
                foreach (var row in rows)
                {
                    trunkGroupList.Add(new TrunkGroup()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        PbxNumber = row[1],
                        LocalProfileNumber = row[2],
                        MaximumNetworkHops = row[3],
                        NetworkSignalingType = row[4],
                        VoiceMediumType = row[5],
                        NumberOfTrunks = row[6],
                        Comments = row[7],

                    });
                }

                return trunkGroupList;
            }
        }

        List<TrunkProfile> IConfigData<TrunkProfile>.Get()
        {
            return this.GetTrunkProfileList();
        }

        // Maps trunk profiles keyed by local profile number. No join with trunks or trunk groups
        // is made here, and every field is raw text.
        public List<TrunkProfile> GetTrunkProfileList()
        {
            lock (this.trunkProfileLock)
            {
                List<string[]> rows = this.LoadTrunkProfiles(new List<string>() {
                        "Local Profile Number",
                        "Trunk Service Number",
                        "Interconnect Number",
                        "Remote Profile Number",
                        "Comments"});

                List<TrunkProfile> trunkProfileList = new List<TrunkProfile>();
                foreach (var row in rows)
                {
                    trunkProfileList.Add(new TrunkProfile()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        TrunkServiceNumber = row[1],
                        InterconnectNumber = row[2],
                        RemoteProfileNumber = row[3],
                        Comments = row[4],
                    });
                }

                return trunkProfileList;
            }
        }

        List<PathConfig> IConfigData<PathConfig>.Get()
        {
            return this.GetPathList();
        }

        // Builds paths from two tables joined on the path directory number. The name table gives
        // one PathConfig per row, and the options table adds skill groups, overflow timers and
        // flags.
        public List<PathConfig> GetPathList()
        {
            lock (this.pathListLock)
            {
                List<string[]> pathNameRows = this.LoadAcdPaths(new List<string>() {
                        "Path Directory Number",
                        "Path Name",
                        "Path Reporting Number"});

                List<string[]> pathOptionRows = this.LoadPathOptions(new List<string>() {
                        "Path Directory Number",
                        "Primary Agent Skill Group ID",
                        "Primary Agent Skill Group Overflow Timer Minutes",
                        "Primary Agent Skill Group Overflow Timer Seconds",
                        "Overflow 1 Agent Skill Group ID",
                        "Overflow 1 Agent Skill Group Overflow Timer Minutes",
                        "Overflow 1 Agent Skill Group Overflow Timer Seconds",
                        "Overflow 2 Agent Skill Group ID",
                        "Overflow 2 Agent Skill Group Overflow Timer Minutes",
                        "Overflow 2 Agent Skill Group Overflow Timer Seconds",
                        "Overflow 3 Agent Skill Group ID",
                        "Overflow 3 Agent Skill Group Overflow Timer Minutes",
                        "Overflow 3 Agent Skill Group Overflow Timer Seconds",
                        "Path Unavailable Answer Point Directory Number",
                        "Path Real Time Events Enabled"});

                // Each overflow timer below is stored in seconds as minutes * 60 + seconds, so 2
                // and 30 give 150. StringToLong turns null or unparsable text into 0. A path
                // without an options row therefore gets four timers of 0, null skill groups, a
                // null unavailable number, and a RealTimeEventsEnabled value from
                // StringToBool(null).
                List<PathConfig> pathConfigs = new List<PathConfig>();
                foreach (var path in pathNameRows)
                {
                    // Find takes the first options row whose directory number matches exactly.
                    // Later duplicates are ignored, and when none matches, options is null and
                    // every options?[i] below yields null instead of throwing.
                    var options = pathOptionRows.Find(_row => _row[0] == path[0]);

                    // Id and ReportingNumber both come from the reporting number column, so
                    // GetPathMembers looks paths up by reporting number, not by directory number.
                    // LocalOnly is always true for paths.
                    pathConfigs.Add(new PathConfig()
                    {
                        NodeId = this.NodeId,
                        Id = path[2],
                        Name = path[1],
                        DirectoryNumber = path[0],
                        ReportingNumber = path[2],

                        PrimaryAgentSkillGroup = options?[1],
                        PrimaryOverflowTimer = (StringToLong(options?[2], 0) * 60) + StringToLong(options?[3], 0),

                        Overflow1AgentSkillGroup = options?[4],
                        Overflow1OverflowTimer = (StringToLong(options?[5], 0) * 60) + StringToLong(options?[6], 0),

                        Overflow2AgentSkillGroup = options?[7],
                        Overflow2OverflowTimer = (StringToLong(options?[8], 0) * 60) + StringToLong(options?[9], 0),

                        Overflow3AgentSkillGroup = options?[10],
                        Overflow3OverflowTimer = (StringToLong(options?[11], 0) * 60) + StringToLong(options?[12], 0),

                        UnavailableDirectoryNumber = options?[13],

                        RealTimeEventsEnabled = ConfigHelper.StringToBool(options?[14]),
                        LocalOnly = true,
                    });
                }

                return pathConfigs;
            }
        }

        List<SkillGroupConfig> IConfigData<SkillGroupConfig>.Get()
        {
            return this.GetSkillGroupList();
        }

        // Maps skill groups keyed by group id number. The real time events flag and the local-only
        // flag both go through StringToBool.
        public List<SkillGroupConfig> GetSkillGroupList()
        {
            lock (this.skillGroupListLock)
            {
                List<string[]> rows = this.LoadSkillGroups(new List<string>() {
                        "Skill Group ID Number",
                        "Skill Group Name",
                        "Skill Group Reporting Number",
                        "Group Real Time Events Enabled",
                        "Local-only DN"});

                List<SkillGroupConfig> skillGroupList = new List<SkillGroupConfig>();
                foreach (var row in rows)
                {
                    skillGroupList.Add(new SkillGroupConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                        ReportingNumber = row[2],
                        RealTimeEventsEnabled = ConfigHelper.StringToBool(row[3]),
                        LocalOnly = ConfigHelper.StringToBool(row[4]),
                    });
                }
                return skillGroupList;
            }
        }

        List<ExpressGroupConfig> IConfigData<ExpressGroupConfig>.Get()
        {
            return this.GetExpressGroupList();
        }

        // Express groups carry id, name and local-only flag. Their members come from
        // GetExpressGroupMembers, filtered by this same id.
        public List<ExpressGroupConfig> GetExpressGroupList()
        {
            lock (this.expressGroupListLock)
            {
                List<string[]> rows = this.LoadExpressGroups(new List<string>() {
                        "ACD Express Group",
                        "ACD Express Group Name",
                        "Local-only DN"});

                List<ExpressGroupConfig> list = new List<ExpressGroupConfig>();
                foreach (var row in rows)
                {
                    list.Add(new ExpressGroupConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                        LocalOnly = ConfigHelper.StringToBool(row[2]),
                    });
                }
                return list;
            }
        }

        List<HuntGroupConfig> IConfigData<HuntGroupConfig>.Get()
        {
            return this.GetHuntGroupList();
        }

        // Hunt groups carry id, name and local-only flag. GetHuntGroupMembers filters member rows
        // on the same Hunt Group value.
        public List<HuntGroupConfig> GetHuntGroupList()
        {
            lock (this.huntGroupListLock)
            {
                List<string[]> rows = this.LoadHuntGroups(new List<string>() {
                        "Hunt Group",
                        "Hunt Group Name",
                        "Local-only DN"});

                List<HuntGroupConfig> list = new List<HuntGroupConfig>();
                foreach (var row in rows)
                {
                    list.Add(new HuntGroupConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                        LocalOnly = ConfigHelper.StringToBool(row[2]),
                    });
                }
                return list;
            }
        }

        List<RingGroupConfig> IConfigData<RingGroupConfig>.Get()
        {
            return this.GetRingGroupList();
        }

        // Ring groups keep mode and overflow point as raw text. Members come from
        // GetRingGroupMembers by the same id.
        public List<RingGroupConfig> GetRingGroupList()
        {
            lock (this.ringGroupListLock)
            {
                List<string[]> rows = this.LoadRingGroups(new List<string>() {
                        "Ring Group",
                        "Ring Group Name",
                        "Ring Group Mode",
                        "Overflow Point",
                        "Local-only DN"});

                List<RingGroupConfig> list = new List<RingGroupConfig>();
                foreach (var row in rows)
                {
                    list.Add(new RingGroupConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                        Mode = row[2],
                        OverflowPoint = row[3],
                        LocalOnly = ConfigHelper.StringToBool(row[4]),
                    });
                }
                return list;
            }
        }

        List<PickupGroupConfig> IConfigData<PickupGroupConfig>.Get()
        {
            return this.GetPickupGroupList();
        }

        // Pickup groups are keyed by their GUID column rather than a number, and
        // GetPickupGroupMembers filters on the same GUID.
        public List<PickupGroupConfig> GetPickupGroupList()
        {
            lock (this.pickupGroupListLock)
            {
                List<string[]> rows = this.LoadPickupGroups(new List<string>()
                {
                        "Group GUID",
                        "Pickup Group"
                });

                List<PickupGroupConfig> list = new List<PickupGroupConfig>();
                foreach (var row in rows)
                {
                    list.Add(new PickupGroupConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                    });
                }
                return list;
            }
        }

        List<IPConsoleConfig> IConfigData<IPConsoleConfig>.Get()
        {
            return this.GetIPConsoleList();
        }

        // IP consoles are keyed by directory number (index 2), while DeviceId holds the device id
        // column, so two devices on one number would share an Id.
        public List<IPConsoleConfig> GetIPConsoleList()
        {
            lock (this.ipConsoleListLock)
            {
                List<string[]> rows = this.LoadIPConsoles(new List<string>() {
                        "Device Id",
                        "Device Type",
                        "Directory Number",
                        "Local-only DN"
                });

                List<IPConsoleConfig> list = new List<IPConsoleConfig>();
                foreach (var row in rows)
                {
                    list.Add(new IPConsoleConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[2],
                        DeviceId = row[0],
                        DeviceType = row[1],
                        LocalOnly = ConfigHelper.StringToBool(row[3]),
                    });
                }
                return list;
            }
        }
        List<ConsoleSoftkeyConfig> IConfigData<ConsoleSoftkeyConfig>.Get()
        {
            return this.GetConsoleSoftkeyList();
        }

        // Console softkey entries are keyed by directory number. The individual softkeys for a
        // number come from GetSoftkeyList.
        public List<ConsoleSoftkeyConfig> GetConsoleSoftkeyList()
        {
            lock (this.consoleSoftkeyListLock)
            {
                List<string[]> rows = this.LoadConsoleSoftkeys(new List<string>() {
                        "Directory Number",
                        "Device Type",
                });

                List<ConsoleSoftkeyConfig> list = new List<ConsoleSoftkeyConfig>();
                foreach (var row in rows)
                {
                    list.Add(new ConsoleSoftkeyConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        DeviceType = row[1],
                    });
                }
                return list;
            }
        }

        List<SoftkeyConfig> IConfigMemberData<SoftkeyConfig>.Get(string id)
        {
            return this.GetSoftkeyList(id);
        }

        // Loads every softkey on each call, then returns only those whose DirectoryNumber equals
        // the argument using ordinal string equality. A number with no softkeys gives an empty
        // list.
        public List<SoftkeyConfig> GetSoftkeyList(string directoryNumber)
        {
            lock (this.softkeyListLock)
            {
                List<string[]> rows = this.LoadSoftkeys(new List<string>() {
                        "Directory Number",
                        "Softkey Number",
                        "Softkey Directory Number",
                        "Softkey Label",
                });

                List<SoftkeyConfig> list = new List<SoftkeyConfig>();
                foreach (var row in rows)
                {
                    // Id joins the directory number and softkey number with a colon, so "2000" and
                    // "3" give "2000:3" and softkeys on the same number get distinct ids.
                    list.Add(new SoftkeyConfig()
                    {
                        NodeId = this.NodeId,
                        Id = $"{row[0]}:{row[1]}",
                        SoftkeyNumber = row[1],
                        DirectoryNumber = row[0],
                        SoftkeyDirectoryNumber = row[2],
                        Label = row[3],
                    });
                }
                return list.Where(s => s.DirectoryNumber == directoryNumber).ToList();
            }
        }

        List<PathMemberConfig> IConfigMemberData<PathMemberConfig>.Get(string id)
        {
            return this.GetPathMembers(id);
        }

        // Path members are derived rather than read from a table. The path is found by Id, which
        // is its reporting number, and its members are the agents whose PrimaryGroupId equals the
        // path's primary agent skill group. Overflow skill groups are not considered, and an
        // unknown pathId gives an empty list.
        public List<PathMemberConfig> GetPathMembers(string pathId)
        {
            lock (this.pathMembersListLock)
            {
                // GetPathList and GetAgentList each take their own lock while pathMembersListLock
                // is held, and GetAgentList in turn may load users and directory. One call can
                // therefore reach up to five Load methods.
                PathConfig path = this.GetPathList()?.Find(p => p.Id == pathId);

                List<PathMemberConfig> pathMemberList = new List<PathMemberConfig>();

                if (path != null)
                {
                    var agentList = this.GetAgentList();
                    if (agentList != null)
                    {
                        // If the path had no options row its skill group is null, and null then
                        // matches only agents whose group column was also null. PathRefId and
                        // Reporting both receive the pathId argument.
                        foreach (var agent in agentList.Where(a => a.PrimaryGroupId == path.PrimaryAgentSkillGroup))
                        {
                            pathMemberList.Add(new PathMemberConfig()
                            {
                                NodeId = this.NodeId,
                                Id = agent.Id,
                                Name = agent.Name,
                                PathRefId = pathId,
                                Reporting = pathId,
                                UserRefId = agent.UserRefId,
                            });
                        }
                    }
                }

                return pathMemberList;
            }
        }

        List<SkillGroupMemberConfig> IConfigMemberData<SkillGroupMemberConfig>.Get(string id)
        {
            return this.GetSkillGroupMembers(id);
        }

        // Loads all skill group member rows, builds an object for each, then keeps only those
        // whose GroupId equals skillGroupId. The agent or subgroup id becomes Id.
        public List<SkillGroupMemberConfig> GetSkillGroupMembers(string skillGroupId)
        {
            lock (this.skillGroupMembersListLock)
            {
                List<string[]> rows = this.LoadSkillGroupMembers(new List<string>() {
                        "Skill Group ID Number",
                        "Member",
                        "Agent or Subgroup ID",
                        "Agent Name",
                        "Skill Level",
                        "Presence"
                });

                List<SkillGroupMemberConfig> list = new List<SkillGroupMemberConfig>();
                foreach (var row in rows)
                {
                    // SkillLevel is parsed with int.TryParse. An empty, non-numeric or
                    // out-of-range cell gives 0, so "5" gives 5 and "high" gives 0.
                    list.Add(new SkillGroupMemberConfig()
                    {
                        NodeId = this.NodeId,
                        GroupId = row[0],
                        Id = row[2],
                        Name = row[3],
                        SkillLevel = int.TryParse(row[4], out int level) ? level : 0,
                    });
                }
                // The comparison is ordinal string equality, and a null skillGroupId matches only
                // rows whose group column is null.
                return list.Where(gm => gm.GroupId == skillGroupId).ToList();
            }
        }

        List<ExpressGroupMemberConfig> IConfigMemberData<ExpressGroupMemberConfig>.Get(string id)
        {
            return this.GetExpressGroupMembers(id);
        }

        // The first column here is named Skill Group ID Number. Its value is the GroupId matched
        // against expressGroupId, and the agent id becomes Id.
        public List<ExpressGroupMemberConfig> GetExpressGroupMembers(string expressGroupId)
        {
            lock (this.expressGroupMembersListLock)
            {
                List<string[]> rows = this.LoadExpressGroupMembers(new List<string>() {
                        "Skill Group ID Number",
                        "Member",
                        "Agent ID",
                        "Agent Name",
                        "Presence"
                });

                List<ExpressGroupMemberConfig> list = new List<ExpressGroupMemberConfig>();
                foreach (var row in rows)
                {
                    list.Add(new ExpressGroupMemberConfig()
                    {
                        NodeId = this.NodeId,
                        GroupId = row[0],
                        Id = row[2],
                        Name = row[3],
                    });
                }
                return list.Where(gm => gm.GroupId == expressGroupId).ToList();
            }
        }

        List<HuntGroupMemberConfig> IConfigMemberData<HuntGroupMemberConfig>.Get(string id)
        {
            return this.GetHuntGroupMembers(id);
        }

        // MemberIndex stays raw text, and the result keeps the Load method's row order. Only rows
        // whose Hunt Group column equals huntGroupId are returned.
        public List<HuntGroupMemberConfig> GetHuntGroupMembers(string huntGroupId)
        {
            lock (this.huntGroupMembersListLock)
            {
                List<string[]> rows = this.LoadHuntGroupMembers(new List<string>() {
                        "Member Index",
                        "Hunt Group",
                        "Number",
                        "Name",
                        "Presence"
                });

                List<HuntGroupMemberConfig> list = new List<HuntGroupMemberConfig>();
                foreach (var row in rows)
                {
                    list.Add(new HuntGroupMemberConfig()
                    {
                        NodeId = this.NodeId,
                        MemberIndex = row[0],
                        GroupId = row[1],
                        Id = row[2],
                        Name = row[3],
                    });
                }
                return list.Where(gm => gm.GroupId == huntGroupId).ToList();
            }
        }

        List<RingGroupMemberConfig> IConfigMemberData<RingGroupMemberConfig>.Get(string id)
        {
            return this.GetRingGroupMembers(id);
        }

        // Same shape as hunt group members. The Ring Group column is the GroupId compared with
        // ringGroupId, and the result keeps the Load method's row order.
        public List<RingGroupMemberConfig> GetRingGroupMembers(string ringGroupId)
        {
            lock (this.ringGroupMembersListLock)
            {
                List<string[]> rows = this.LoadRingGroupMembers(new List<string>() {
                        "Member Index",
                        "Ring Group",
                        "Number",
                        "Name",
                        "Presence"
                });

                List<RingGroupMemberConfig> list = new List<RingGroupMemberConfig>();
                foreach (var row in rows)
                {
                    list.Add(new RingGroupMemberConfig()
                    {
                        NodeId = this.NodeId,
                        MemberIndex = row[0],
                        GroupId = row[1],
                        Id = row[2],
                        Name = row[3],
                    });
                }
                return list.Where(gm => gm.GroupId == ringGroupId).ToList();
            }
        }

        List<PickupGroupMemberConfig> IConfigMemberData<PickupGroupMemberConfig>.Get(string id)
        {
            return this.GetPickupGroupMembers(id);
        }

        // Members are matched on the group GUID column, the same value GetPickupGroupList uses as
        // a group Id.
        public List<PickupGroupMemberConfig> GetPickupGroupMembers(string pickupGroupId)
        {
            lock (this.pickupGroupMembersListLock)
            {
                List<string[]> rows = this.LoadPickupGroupMembers(new List<string>()
                {
                        "Group GUID",
                        "Number",
                        "Name",
                });

                List<PickupGroupMemberConfig> list = new List<PickupGroupMemberConfig>();
                foreach (var row in rows)
                {
                    list.Add(new PickupGroupMemberConfig()
                    {
                        NodeId = this.NodeId,
                        GroupId = row[0],
                        Id = row[1],
                        Name = row[2],
                    });
                }
                return list.Where(gm => gm.GroupId == pickupGroupId).ToList();
            }
        }

        List<CallReroutingConfig> IConfigData<CallReroutingConfig>.Get()
        {
            return this.GetCallRerouting();
        }

        // Maps call rerouting entries. The DND type text goes through
        // CallReroutingConfig.StringToDNDType, while the day, night, alternative and schedule
        // fields stay raw text. Id and Number both hold the number.
        public List<CallReroutingConfig> GetCallRerouting()
        {
            lock (this.callReroutingLock)
            {
                List<string[]> rows = this.LoadCallReroutingEntries(new List<string>()
                {
                        "Number",
                        "Call Rerouting - Day",
                        "Call Rerouting - Night1",
                        "Call Rerouting - Night2",
                        "Call Rerouting - 1st Alt.",
                        "Call Rerouting - 2nd Alt.",
                        "Business Schedule",
                        "Call Rerouting DND Type",
                });

                List<CallReroutingConfig> list = new List<CallReroutingConfig>();
                foreach (var row in rows)
                {
                    // Only zero-length arrays are skipped. A non-empty row still has to hold all
                    // eight values before it is indexed.
                    if (row.Length == 0)
                        continue;

                    list.Add(new CallReroutingConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Number = row[0],
                        Day = row[1],
                        Night1 = row[2],
                        Night2 = row[3],
                        FirstAlt = row[4],
                        SecondAlt = row[5],
                        BusinessSchedule = row[6],
                        DNDType = CallReroutingConfig.StringToDNDType(row[7]),
                    });
                }
                return list;
            }
        }

        List<CallReroutingAlwaysAltsConfig> IConfigData<CallReroutingAlwaysAltsConfig>.Get()
        {
            return this.GetCallReroutingAlwaysAlts();
        }

        // Maps always-alternative entries keyed by the alternative number, turning four
        // originating device columns into booleans.
        public List<CallReroutingAlwaysAltsConfig> GetCallReroutingAlwaysAlts()
        {
            lock (this.callReroutingAlwaysAltsLock)
            {
                var rows = this.LoadCallReroutingAlwaysAltsEntries(new List<string>()
                {
                        "Always Alternative Number",
                        "Originating Device DID",
                        "Originating Device TIE",
                        "Originating Device CO",
                        "Originating Device INT",
                        "Directory Number",
                        "Comments",
                });

                var list = new List<CallReroutingAlwaysAltsConfig>();
                foreach (var row in rows)
                {
                    if (row.Length == 0)
                        continue;

                    // Each originating device flag is true only when its text, upper-cased, equals
                    // REROUTE, so "Reroute" gives true and any other text gives false. A null cell
                    // gives false, because ?. yields null before the comparison.
                    list.Add(new CallReroutingAlwaysAltsConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        RerouteOriginatingDeviceDID = row[1]?.ToUpper() == "REROUTE",
                        RerouteOriginatingDeviceTIE = row[2]?.ToUpper() == "REROUTE",
                        RerouteOriginatingDeviceCO = row[3]?.ToUpper() == "REROUTE",
                        RerouteOriginatingDeviceINT = row[4]?.ToUpper() == "REROUTE",
                        DirectoryNumber = row[5],
                        Comments = row[6],
                    });
                }
                return list;
            }
        }

        List<CallReroutingFirstAltsConfig> IConfigData<CallReroutingFirstAltsConfig>.Get()
        {
            return this.GetCallReroutingFirstAlts();
        }

        // The busy/DND and no-answer settings for DID, TIE, CO and internal calls are eight
        // columns. Each is converted with CallReroutingFirstAltsConfig.StringToCallReroutingType,
        // while directory number and comments stay text.
        public List<CallReroutingFirstAltsConfig> GetCallReroutingFirstAlts()
        {
            lock (this.callReroutingFirstAltsLock)
            {
                var rows = this.LoadCallReroutingFirstAltsEntries(new List<string>()
                {
                        "First Alternative Number",
                        "Busy / DND DID",
                        "Busy / DND TIE",
                        "Busy / DND CO",
                        "Busy / DND INT",
                        "No Answer DID",
                        "No Answer TIE",
                        "No Answer CO",
                        "No Answer INT",
                        "Directory Number",
                        "Comments",
                });

                var list = new List<CallReroutingFirstAltsConfig>();
                foreach (var row in rows)
                {
                    if (row.Length == 0)
                        continue;

                    list.Add(new CallReroutingFirstAltsConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        BusyDID = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[1]),
                        BusyTIE = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[2]),
                        BusyCO = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[3]),
                        BusyINT = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[4]),
                        NoAnswerDID = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[5]),
                        NoAnswerTIE = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[6]),
                        NoAnswerCO = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[7]),
                        NoAnswerINT = CallReroutingFirstAltsConfig.StringToCallReroutingType(row[8]),
                        DirectoryNumber = row[9],
                        Comments = row[10],
                    });
                }

                return list;
            }
        }

        List<CallReroutingSecondAltsConfig> IConfigData<CallReroutingSecondAltsConfig>.Get()
        {
            return this.GetCallReroutingSecondAlts();
        }

        // Second alternatives have one setting per call origin that covers busy, DND and no answer
        // together. Each is converted with
        // CallReroutingSecondAltsConfig.StringToCallReroutingType.
        public List<CallReroutingSecondAltsConfig> GetCallReroutingSecondAlts()
        {
            lock (this.callReroutingSecondAltsLock)
            {
                var rows = this.LoadCallReroutingSecondAltsEntries(new List<string>()
                {
                        "Second Alternative Number",
                        "Busy / DND / No Answer DID",
                        "Busy / DND / No Answer TIE",
                        "Busy / DND / No Answer CO",
                        "Busy / DND / No Answer Internal",
                        "Directory Number Routed To",
                        "Comments",
                });

                var list = new List<CallReroutingSecondAltsConfig>();
                foreach (var row in rows)
                {
                    if (row.Length == 0)
                        continue;

                    list.Add(new CallReroutingSecondAltsConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        DID = CallReroutingSecondAltsConfig.StringToCallReroutingType(row[1]),
                        TIE = CallReroutingSecondAltsConfig.StringToCallReroutingType(row[2]),
                        CO = CallReroutingSecondAltsConfig.StringToCallReroutingType(row[3]),
                        INT = CallReroutingSecondAltsConfig.StringToCallReroutingType(row[4]),
                        DirectoryNumber = row[5],
                        Comments = row[6],
                    });
                }
                return list;
            }
        }

        List<UserRoleConfig> IConfigData<UserRoleConfig>.Get()
        {
            return this.GetUserRoleList();
        }

        // Role Id becomes Id and Role Name becomes Name. Users carry the role name column in their
        // RoleId field.
        public List<UserRoleConfig> GetUserRoleList()
        {
            lock (this.userRolesLock)
            {
                List<string[]> rows = this.LoadUserRoles(new List<string>()
                {
                        "Role Id",
                        "Role Name",
                        "Template",
                        "Note",
                });

                List<UserRoleConfig> list = new List<UserRoleConfig>();
                foreach (var row in rows)
                {
                    if (row.Length == 0)
                        continue;

                    list.Add(new UserRoleConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                        Template = row[2],
                        Note = row[3],
                    });
                }
                return list;
            }
        }

        List<ZoneConfig> IConfigData<ZoneConfig>.Get()
        {
            return this.GetZoneList();
        }

        // Zones are keyed by zone id, and the remaining six columns are copied as raw text.
        // UserConfig.ZoneId is read from the user table's Zone ID column.
        public List<ZoneConfig> GetZoneList()
        {
            lock (this.zonesLock)
            {
                List<string[]> rows = this.LoadZones(new List<string>()
                {
                        "Zone ID",
                        "Group Zone",
                        "Label",
                        "SMDR Tag",
                        "Time Zone",
                        "Zone CESID",
                        "Default Billing Number",
                });

                List<ZoneConfig> list = new List<ZoneConfig>();
                foreach (var row in rows)
                {
                    if (row.Length == 0)
                        continue;

                    list.Add(new ZoneConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        GroupZone = row[1],
                        Label = row[2],
                        SMDRTag = row[3],
                        TimeZone = row[4],
                        CESID = row[5],
                        DefaultBillingNumber = row[6],
                    });
                }
                return list;
            }
        }

        List<ClassOfServiceConfig> IConfigData<ClassOfServiceConfig>.Get()
        {
            return this.GetClassOfServiceList();
        }

        // Class of service entries are keyed by number, with the comment column as Name. The user
        // table's class of service columns stay raw text in UserConfig and are not joined to this
        // list.
        public List<ClassOfServiceConfig> GetClassOfServiceList()
        {
            lock (this.cosLock)
            {
                List<string[]> rows = this.LoadClassOfService(new List<string>()
                {
                        "Class Of Service Number",
                        "Comment",
                });

                List<ClassOfServiceConfig> list = new List<ClassOfServiceConfig>();
                foreach (var row in rows)
                {
                    if (row.Length == 0)
                        continue;

                    list.Add(new ClassOfServiceConfig()
                    {
                        NodeId = this.NodeId,
                        Id = row[0],
                        Name = row[1],
                    });
                }
                return list;
            }
        }

        #endregion IConfigData interface

        // Parses a long with long.TryParse and falls back to defaultValue for null, empty,
        // non-numeric or out-of-range text. GetPathList passes 0, so a missing minutes or seconds
        // value adds nothing to a timer.
        private static long StringToLong(string value, long defaultValue)
        {
            if (long.TryParse(value, out long result))
                return result;
            return defaultValue;
        }
        // Same fallback rule for int, with 0 as the default. It is used for the SMDR masked digit
        // count, where "12" gives 12 and "99999999999" gives 0 because it exceeds the int range.
        private static int StringToInt(string value, int defaultValue = 0)
        {
            if (int.TryParse(value, out int result))
                return result;
            return defaultValue;
        }
    }
}
