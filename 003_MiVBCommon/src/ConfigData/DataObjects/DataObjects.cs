/*
 * Defines the configuration records read from named views, one class per kind of entry: ring,
 * hunt, pickup, express and skill groups and their members, directory numbers, trunks, users,
 * agents, path members, SMDR and system options, zones and user roles. Each class except
 * PathMemberConfig carries a ViewId attribute giving the view name and the label of the field that
 * supplies its identity, and tags its properties with FormField labels naming the fields they
 * hold. Every class overrides StoragePath with a one-element array naming where its records are
 * kept. Every class also overrides Equals, which first defers to the base comparison and then
 * checks each of its own settable fields with ==, so two records match only when the base check
 * and every listed field agree. Classes that implement IConfigParticipant add a constant
 * ParticipantType and a DirectoryNumber, which returns Id everywhere except in AgentConfig.
 */
using System;
using MiVBCommon.DataObjects;

namespace MiVBCommon.ConfigData.DataObjects
{
    #region AA Configuration models

    #region Ring Group Members

    /// <summary>
    /// Reads the same view as RingGroupConfig but names "Number" rather than "Ring Group" as its
    /// identity field, so the two classes yield different records from one view and keep them under
    /// separate storage paths.
    /// </summary>
    [ViewId("CUS_RING_GROUP_INFO", IdProperty = "Number")]
    public class RingGroupMemberConfig : ConfigDataObject<RingGroupMemberConfig>
    {
        /// <summary>
        /// Kept as text, so Equals compares it ordinally: "01" and "1" count as different member
        /// indexes.
        /// </summary>
        [FormFieldAttribute("Member Index")]
        public string MemberIndex { get; set; }
        
        [FormFieldAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds the field labelled "Ring Group", the same label that RingGroupConfig names as its
        /// IdProperty.
        /// </summary>
        [FormFieldAttribute("Ring Group")]
        public string GroupId { get; set; }

        /// <summary>
        /// A new array is built on every read, so a caller that changes the returned array does not
        /// alter what later reads return.
        /// </summary>
        public override string[] StoragePath
        {
            get { return new[]{ "MiVBRingGroupMembers"}; }
        }

        /// <summary>
        /// The base check runs first and &amp;&amp; short-circuits, so the field checks run only
        /// when it returns true; string == compares by value, and two nulls compare equal, so a
        /// field left unset on both sides still matches.
        /// </summary>
        public override bool Equals(RingGroupMemberConfig other)
        {
            return base.Equals(other)
                   && MemberIndex == other.MemberIndex
                   && Name == other.Name
                   && GroupId == other.GroupId;
        }
    }

    #endregion
    #region Pickup Group

    /// <summary>
    /// Takes its identity from the field labelled "Group GUID", while the group's name comes from
    /// the field labelled "Pickup Group".
    /// </summary>
    [ViewId("CUS_PICKUP_GROUP_INFO", IdProperty = "Group GUID")]
    public class PickupGroupConfig : ConfigDataObject<PickupGroupConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Pickup Group")]
        public string Name { get; set; }

        /// <summary>
        /// Constant for the class, so it is left out of Equals: two instances of this class can
        /// never differ on it.
        /// </summary>
        public ParticipantType Type
        {
            get
            {
                return ParticipantType.PickupGroup;
            }
        }

        /// <summary>
        /// Returns the base Id unchanged rather than storing a value of its own, which is why
        /// Equals does not list it.
        /// </summary>
        public string DirectoryNumber
        {
            get { return Id; }
        }

        public override string[] StoragePath
        {
            get { return new[] {"MiVBPickupGroup"}; }
        }

        public override bool Equals(PickupGroupConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name;
        }
    }

    #endregion
    #region Ring Group

    /// <summary>
    /// Takes its identity from the "Ring Group" field of the same view that RingGroupMemberConfig
    /// reads by "Number".
    /// </summary>
    [ViewId("CUS_RING_GROUP_INFO", IdProperty = "Ring Group")]
    public class RingGroupConfig : ConfigDataObject<RingGroupConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Ring Group Name")]
        public string Name { get; set; }

        [FormFieldAttribute("Ring Group Mode")]
        public string Mode { get; set; }

        /// <summary>
        /// Kept as raw text; no lookup or check against other records happens here.
        /// </summary>
        [FormFieldAttribute("Overflow Point")]
        public string OverflowPoint { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.RingGroup;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBRingGroup" }; }
        }

        /// <summary>
        /// Mode and OverflowPoint are compared as plain strings, so a difference only in letter
        /// case or spacing still makes two records unequal.
        /// </summary>
        public override bool Equals(RingGroupConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && Mode == other.Mode
                   && OverflowPoint == other.OverflowPoint;
        }
    }

    #endregion

    #region Hunt Group Members

    /// <summary>
    /// Same member layout as RingGroupMemberConfig (index, name, owning group, identity from
    /// "Number"), but read from a different view than the one HuntGroupConfig uses.
    /// </summary>
    [ViewId("CUS_HUNT_GROUP_DATA", IdProperty = "Number")]
    public class HuntGroupMemberConfig : ConfigDataObject<HuntGroupMemberConfig>
    {
        [FormFieldAttribute("Member Index")]
        public string MemberIndex { get; set; }

        [FormFieldAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Holds the field labelled "Hunt Group", the label HuntGroupConfig names as its
        /// IdProperty.
        /// </summary>
        [FormFieldAttribute("Hunt Group")]
        public string GroupId { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBHuntGroupMembers" }; }
        }

        public override bool Equals(HuntGroupMemberConfig other)
        {
            return base.Equals(other)
                   && MemberIndex == other.MemberIndex
                   && Name == other.Name
                   && GroupId == other.GroupId;
        }
    }

    #endregion
    #region Express Group Members

    /// <summary>
    /// Takes its identity from "Agent ID" and, unlike the ring and hunt member records, has no
    /// member index, so its Equals compares only name and group.
    /// </summary>
    [ViewId("CUS_ACDX_GP_MEMBERS", IdProperty = "Agent ID")]
    public class ExpressGroupMemberConfig : ConfigDataObject<ExpressGroupMemberConfig>
    {
        [FormFieldAttribute("Agent Name")]
        public string Name { get; set; }

        /// <summary>
        /// Reads the field labelled "Skill Group ID Number", the same label
        /// SkillGroupMemberConfig.GroupId uses and SkillGroupConfig names as its IdProperty.
        /// </summary>
        [FormFieldAttribute("Skill Group ID Number")]
        public string GroupId { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBExpressGroupMembers" }; }
        }

        public override bool Equals(ExpressGroupMemberConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && GroupId == other.GroupId;
        }
    }

    #endregion

    #region Hunt Group

    /// <summary>
    /// Takes its identity from the "Hunt Group" field; only the name is compared beyond the base
    /// check.
    /// </summary>
    [ViewId("CUS_HUNT_GROUP_INFO", IdProperty = "Hunt Group")]
    public class HuntGroupConfig : ConfigDataObject<HuntGroupConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Hunt Group Name")]
        public string Name { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.HuntGroup;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBHuntGroup" }; }
        }

        public override bool Equals(HuntGroupConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name;
        }
    }

    #endregion
    #region Express Group

    /// <summary>
    /// Takes its identity from the "ACD Express Group" field; only the name is compared beyond the
    /// base check.
    /// </summary>
    [ViewId("CUS_ACDX_GP_INFO", IdProperty = "ACD Express Group")]
    public class ExpressGroupConfig : ConfigDataObject<ExpressGroupConfig>, IConfigParticipant
    {
        [FormFieldAttribute("ACD Express Group Name")]
        public string Name { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.ExpressGroup;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBExpressGroup" }; }
        }

        public override bool Equals(ExpressGroupConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name;
        }
    }

    #endregion
    #region Directory Numbers

    /// <summary>
    /// Takes its identity from the field labelled "Number"; beyond the base check its Equals
    /// compares all nine settable properties, two of them booleans.
    /// </summary>
    [ViewId("CUS_SX2K_CORP_DIR", IdProperty = "Number")]
    public class DirectoryConfig : ConfigDataObject<DirectoryConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Name")]
        public string Name { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.Directory;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        /// <summary>
        /// A boolean, so it reads false until set; an unset value and an explicit false cannot be
        /// told apart in Equals.
        /// </summary>
        [FormFieldAttribute("Prime Name")]
        public bool PrimeName { get; set; }

        [FormFieldAttribute("Privacy")]
        public string Privacy { get; set; }

        /// <summary>
        /// One string holds the whole field whose label lists several values; nothing here splits
        /// it.
        /// </summary>
        [FormFieldAttribute("Cluster Element Id/Int/Ext/Speed Call")]
        public string ClusterElementId { get; set; }

        [FormFieldAttribute("Department")]
        public string Department { get; set; }

        [FormFieldAttribute("Location")]
        public string Location { get; set; }

        [FormFieldAttribute("PNI")]
        public string PNI { get; set; }

        /// <summary>
        /// Holds the field labelled "GUID"; the property name does not match its label.
        /// </summary>
        [FormFieldAttribute("GUID")]
        public string UserId { get; set; }

        /// <summary>
        /// A boolean like PrimeName, so it defaults to false and compares by value.
        /// </summary>
        [FormFieldAttribute("Include In Phonebook")]
        public bool IncludeInPhonebook { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBDirectory" }; }
        }

        public override bool Equals(DirectoryConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && PrimeName == other.PrimeName
                   && Privacy == other.Privacy
                   && ClusterElementId == other.ClusterElementId
                   && Department == other.Department
                   && Location == other.Location
                   && PNI == other.PNI
                   && UserId == other.UserId
                   && IncludeInPhonebook == other.IncludeInPhonebook;
        }
    }

    #endregion

    #endregion

    #region SMDR Options

    /// <summary>
    /// The IdProperty names the same label, "System Identification", that the SystemIdentification
    /// property reads.
    /// </summary>
    [ViewId("SX2K_SMDR_OPTION_ASSIGNMENT", IdProperty = "System Identification")]
    public class SMDROptionsConfig : ConfigDataObject<SMDROptionsConfig>
    {
        [FormFieldAttribute("Account Code Reporting for Internal Calls")]
        public bool AccountCodeReporting { get; set; }

        [FormFieldAttribute("ANI/DNIS/ISDN/CLASS Number Delivery Reporting")]
        public bool ANIDNISISDNCLASSDeliveryReporting { get; set; }

        [FormFieldAttribute("Extended Digit Length")]
        public bool ExtendedDigitLength { get; set; }

        [FormFieldAttribute("Extended Time To Answer")]
        public bool ExtendedTimeToAnswer { get; set; }

        /// <summary>
        /// Unlike its boolean neighbours this is a string, so it keeps the field's text as given.
        /// </summary>
        [FormFieldAttribute("MCD - Report Transfers")]
        public string MCDReportTransfers { get; set; }

        [FormFieldAttribute("Network Format")]
        public bool NetworkFormat { get; set; }

        [FormFieldAttribute("OLI Node ID Format for Incoming Trunk Calls")]
        public bool OLINodeIDFormat { get; set; }

        [FormFieldAttribute("Path Reporting for Internal ACD2 Calls")]
        public bool PathReportingForInternalACD2 { get; set; }

        [FormFieldAttribute("Report Account Codes")]
        public bool ReportAccountCodes { get; set; }

        [FormFieldAttribute("Report Attendant Name")]
        public bool ReportAttendantName { get; set; }

        [FormFieldAttribute("Report Incoming Calls")]
        public bool ReportIncomingCalls { get; set; }

        [FormFieldAttribute("Report Internal Calls")]
        public bool ReportInternalCalls { get; set; }

        [FormFieldAttribute("Report Internal Unanswered Calls")]
        public bool ReportInternalUnansweredCalls { get; set; }

        [FormFieldAttribute("Report Meter Pulses")]
        public bool ReportMeterPulses { get; set; }

        [FormFieldAttribute("Report Outgoing Calls")]
        public bool ReportOutgoingCalls { get; set; }

        [FormFieldAttribute("SMDR Extended Reporting Level 1")]
        public bool SMDRExtendedReporting1 { get; set; }

        [FormFieldAttribute("SMDR Extended Reporting Level 2")]
        public bool SMDRExtendedReporting2 { get; set; }

        [FormFieldAttribute("SMDR Meter Unit Per Station")]
        public bool SMDRMeterUnitPerStation { get; set; }

        [FormFieldAttribute("SMDR Record Transfer")]
        public bool SMDRRecordTransfer { get; set; }

        [FormFieldAttribute("Standardized Call ID Format")]
        public bool StandardizedCallIDFormat { get; set; }

        [FormFieldAttribute("Standardized Network OLI")]
        public bool StandardizedNetworkOLI { get; set; }

        [FormFieldAttribute("Suite Services Reporting")]
        public bool SuiteServicesReporting { get; set; }

        /// <summary>
        /// Reads the same field label that the ViewId attribute names as this class's identity.
        /// </summary>
        [FormFieldAttribute("System Identification")]
        public string SystemIdentification { get; set; }

        [FormFieldAttribute("Time Change Reporting")]
        public bool TimeChangeReporting { get; set; }

        [FormFieldAttribute("Twenty-four Hour Time Reporting")]
        public bool TwentyFourHourTimeReporting { get; set; }

        [FormFieldAttribute("SMDR Real Time Reporting")]
        public bool SMDRRealTimeReporting { get; set; }

        [FormFieldAttribute("Tag Call Reporting")]
        public bool TagCallReporting { get; set; }

        [FormFieldAttribute("Tag Call Identifier")]
        public string TagCallIdentifier { get; set; }

        /// <summary>
        /// An int, so it reads 0 until set; Equals compares it numerically, so 0 and an unset value
        /// are equal.
        /// </summary>
        [FormFieldAttribute("Number of destination address digits to mask")]
        public int NumberOfDestinationDigitsToMask { get; set; }

        [FormFieldAttribute("Two B-Channel Transfer Reporting")]
        public bool TwoBChannedTransferReporting { get; set; }

        [FormFieldAttribute("Location Information Reporting")]
        public bool LocationInformationReporting { get; set; }

        public override string[] StoragePath
        {
            get { return new[] {"MiVBSMDROptions"}; }
        }

        /// <summary>
        /// Lists every one of the 31 properties declared above; a property added to the class but
        /// not to this chain would never make two records unequal.
        /// </summary>
        public override bool Equals(SMDROptionsConfig other)
        {
            return base.Equals(other)
                   && AccountCodeReporting == other.AccountCodeReporting
                   && ANIDNISISDNCLASSDeliveryReporting == other.ANIDNISISDNCLASSDeliveryReporting
                   && ExtendedDigitLength == other.ExtendedDigitLength
                   && ExtendedTimeToAnswer == other.ExtendedTimeToAnswer
                   && MCDReportTransfers == other.MCDReportTransfers
                   && NetworkFormat == other.NetworkFormat
                   && OLINodeIDFormat == other.OLINodeIDFormat
                   && PathReportingForInternalACD2 == other.PathReportingForInternalACD2
                   && ReportAccountCodes == other.ReportAccountCodes
                   && ReportAttendantName == other.ReportAttendantName
                   && ReportIncomingCalls == other.ReportIncomingCalls
                   && ReportInternalCalls == other.ReportInternalCalls
                   && ReportInternalUnansweredCalls == other.ReportInternalUnansweredCalls
                   && ReportMeterPulses == other.ReportMeterPulses
                   && ReportOutgoingCalls == other.ReportOutgoingCalls
                   && SMDRExtendedReporting1 == other.SMDRExtendedReporting1
                   && SMDRExtendedReporting2 == other.SMDRExtendedReporting2
                   && SMDRMeterUnitPerStation == other.SMDRMeterUnitPerStation
                   && SMDRRecordTransfer == other.SMDRRecordTransfer
                   && StandardizedCallIDFormat == other.StandardizedCallIDFormat
                   && StandardizedNetworkOLI == other.StandardizedNetworkOLI
                   && SuiteServicesReporting == other.SuiteServicesReporting
                   && SystemIdentification == other.SystemIdentification
                   && TimeChangeReporting == other.TimeChangeReporting
                   && TwentyFourHourTimeReporting == other.TwentyFourHourTimeReporting
                   && SMDRRealTimeReporting == other.SMDRRealTimeReporting
                   && TagCallReporting == other.TagCallReporting
                   && TagCallIdentifier == other.TagCallIdentifier
                   && NumberOfDestinationDigitsToMask == other.NumberOfDestinationDigitsToMask
                   && TwoBChannedTransferReporting == other.TwoBChannedTransferReporting
                   && LocationInformationReporting == other.LocationInformationReporting;
        }
    }

    #endregion

    #region System Options

    /// <summary>
    /// Takes its identity from "System Name"; the SystemName property has no setter and only
    /// returns Id.
    /// </summary>
    [ViewId("CUS_SYSTEM_OPTIONS", IdProperty = "System Name")]
    public class SystemOptionsConfig : ConfigDataObject<SystemOptionsConfig>
    {
        public string SystemName
        {
            get { return Id; }
        }

        [FormFieldAttribute("System Data Synchronization")]
        public bool SystemDataSynchronization { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBSystemOptions" }; }
        }

        /// <summary>
        /// SystemName is read back from Id, so its check compares the two records' Id values
        /// alongside the one synchronisation flag.
        /// </summary>
        public override bool Equals(SystemOptionsConfig other)
        {
            return base.Equals(other)
                &&
                    SystemName == other.SystemName
                    && SystemDataSynchronization == other.SystemDataSynchronization;
                
        }

    }
    #endregion

    #region Zone
    /// <summary>
    /// Takes its identity from the field labelled "Zone ID", the same label UserConfig.ZoneId
    /// reads; all six own properties are strings.
    /// </summary>
    [ViewId("CUS_COMPRESSION_ZONE", IdProperty = "Zone ID")]
    public class ZoneConfig : ConfigDataObject<ZoneConfig>
    {
        [FormFieldAttribute("Label")]
        public string Label { get; set; }

        [FormFieldAttribute("Group Zone")]
        public string GroupZone { get; set; }

        [FormFieldAttribute("SMDR Tag")]
        public string SMDRTag { get; set; }

        [FormFieldAttribute("Time Zone")]
        public string TimeZone { get; set; }

        /// <summary>
        /// Labelled "Zone CESID" here, while UserConfig reads a field labelled just "CESID".
        /// </summary>
        [FormFieldAttribute("Zone CESID")]
        public string CESID { get; set; }

        [FormFieldAttribute("Default Billing Number")]
        public string DefaultBillingNumber { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBZone" }; }
        }

        /// <summary>
        /// Beyond the base check, compares all six label-bound strings by value.
        /// </summary>
        public override bool Equals(ZoneConfig other)
        {
            return base.Equals(other)
                &&
                   Label == other.Label
                   && GroupZone == other.GroupZone
                   && SMDRTag == other.SMDRTag
                   && TimeZone == other.TimeZone
                   && CESID == other.CESID
                   && DefaultBillingNumber == other.DefaultBillingNumber;

        }
    }
    #endregion
    #region User roles
    /// <summary>
    /// Takes its identity from "Role Id"; its Name reads "Role Name", the same label
    /// UserConfig.RoleId reads.
    /// </summary>
    [ViewId("CUS_GDM_USER_ROLES", IdProperty = "Role Id")]
    public class UserRoleConfig : ConfigDataObject<UserRoleConfig>
    {
        [FormFieldAttribute("Role Name")]
        public string Name { get; set; }

        [FormFieldAttribute("Template")]
        public string Template { get; set; }

        [FormFieldAttribute("Note")]
        public string Note { get; set; }

        /// <summary>
        /// Built with an explicit string[] type; the result is the same one-element array as the
        /// shorter form used elsewhere.
        /// </summary>
        public override string[] StoragePath
        {
            get { return new string[] { "MiVBUserRole" }; }
        }

        public override bool Equals(UserRoleConfig other)
        {
            return base.Equals(other)
                &&
                   Name == other.Name
                   && Template == other.Template
                   && Note == other.Note;
        }
    }
    #endregion

    #region Users

    /// <summary>
    /// Takes its identity from "Trunk Service Number" and reports itself as a TrunkCO participant.
    /// </summary>
    [ViewId("SX2K_TRUNK_ANS", IdProperty = "Trunk Service Number")]
    public class TrunkConfig : ConfigDataObject<TrunkConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Trunk Label")]
        public string Label { get; set; }

        /// <summary>
        /// Has no storage of its own and returns Label, so a trunk's participant name is always its
        /// label.
        /// </summary>
        public string Name { get { return Label; } }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.TrunkCO;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        /// <summary>
        /// The four answer points (day, night 1, night 2, dial-in) are kept as separate strings and
        /// each is compared in Equals.
        /// </summary>
        [FormFieldAttribute("Non-dial In Trunks Answer Point - Day")]
        public string NonDialInAnswerPointDay { get; set; }

        [FormFieldAttribute("Non-dial In Trunks Answer Point - Night 1")]
        public string NonDialInAnswerPointNight1 { get; set; }

        [FormFieldAttribute("Non-dial In Trunks Answer Point - Night 2")]
        public string NonDialInAnswerPointNight2 { get; set; }

        [FormFieldAttribute("Dial In Trunks Answer Point")]
        public string DialInAnswerPoint { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBTrunk" }; }
        }

        /// <summary>
        /// Name is left out because it returns Label, which is compared.
        /// </summary>
        public override bool Equals(TrunkConfig other)
        {
            return base.Equals(other)
                && Label == other.Label
                   && NonDialInAnswerPointDay == other.NonDialInAnswerPointDay
                   && NonDialInAnswerPointNight1 == other.NonDialInAnswerPointNight1
                   && NonDialInAnswerPointNight2 == other.NonDialInAnswerPointNight2
                   && DialInAnswerPoint == other.DialInAnswerPoint;
        }
    }

    /// <summary>
    /// Takes its identity from the field labelled "Number"; its Equals compares all 33 settable
    /// properties beyond the base check.
    /// </summary>
    [ViewId("CUS_GDM_USER_CONFIGURATION", IdProperty = "Number")]
    public class UserConfig : ConfigDataObject<UserConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Hosted User Service Guid")]
        public string ServiceId { get; set; }

        /// <summary>
        /// Carries the same label, "Primary Phone Service Id Ref", as PrimaryPhoneServiceId further
        /// down; both are compared in Equals.
        /// </summary>
        [FormFieldAttribute("Primary Phone Service Id Ref")]
        public string PrimaryId { get; set; }

        [FormFieldAttribute("User Id")]
        public string UserId { get; set; }

        [FormFieldAttribute("First Name")]
        public string FirstName { get; set; }

        [FormFieldAttribute("Last Name")]
        public string LastName { get; set; }

        /// <summary>
        /// Unlike FirstName and LastName it has no FormField label, yet it is still settable and
        /// included in Equals.
        /// </summary>
        public string Name { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.User;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        [FormFieldAttribute("Department")]
        public string Department { get; set; }

        [FormFieldAttribute("Location")]
        public string Location { get; set; }

        /// <summary>
        /// Reads the field labelled "Role Name", the label of UserRoleConfig.Name, not the "Role
        /// Id" label that class uses as its identity.
        /// </summary>
        [FormFieldAttribute("Role Name")]
        public string RoleId { get; set; }

        [FormFieldAttribute("Email")]
        public string Email { get; set; }

        [FormFieldAttribute("User Profile Login ID")]
        public string LoginID { get; set; }

        /// <summary>
        /// Shares its label with PrimaryId above.
        /// </summary>
        [FormFieldAttribute("Primary Phone Service Id Ref")]
        public string PrimaryPhoneServiceId { get; set; }

        [FormFieldAttribute("Directory Name")]
        public string DirectoryName { get; set; }

        [FormFieldAttribute("Home Element")]
        public string HomeElementId { get; set; }

        [FormFieldAttribute("Device Type")]
        public string DeviceType { get; set; }

        [FormFieldAttribute("CESID")]
        public string CESID { get; set; }

        [FormFieldAttribute("Service Label")]
        public string ServiceLabel { get; set; }

        /// <summary>
        /// Reads the field labelled "Zone ID", the label ZoneConfig names as its IdProperty.
        /// </summary>
        [FormFieldAttribute("Zone ID")]
        public string ZoneId { get; set; }

        /// <summary>
        /// This and the other boolean flags below default to false until set.
        /// </summary>
        [FormFieldAttribute("Single Line Phone")]
        public bool SingleLinePhone { get; set; }

        [FormFieldAttribute("Class of Service - Day")]
        public string ClassOfServiceDay { get; set; }

        [FormFieldAttribute("Class of Service - Night1")]
        public string ClassOfServiceNight1 { get; set; }

        [FormFieldAttribute("Class of Service - Night2")]
        public string ClassOfServiceNight2 { get; set; }

        [FormFieldAttribute("Class of Restriction - Day")]
        public string ClassOfRestrictionDay { get; set; }

        [FormFieldAttribute("Class of Restriction - Night1")]
        public string ClassOfRestrictionNight1 { get; set; }

        [FormFieldAttribute("Class of Restriction - Night2")]
        public string ClassOfRestrictionNight2 { get; set; }

        [FormFieldAttribute("Pin Security Status")]
        public string PinSecurityStatus { get; set; }

        [FormFieldAttribute("Hot Desking User")]
        public bool HotDeskingUser { get; set; }

        [FormFieldAttribute("External Hot Desk User License")]
        public bool ExternalHotDeskUserLicense { get; set; }

        [FormFieldAttribute("ACD Enabled")]
        public bool AcdEnabled { get; set; }

        [FormFieldAttribute("Use DID Number for Outgoing Calls")]
        public bool UseDIDNumberForOutgoingCalls { get; set; }

        [FormFieldAttribute("Service Level")]
        public string ServiceLevel { get; set; }

        [FormFieldAttribute("Voice Mail")]
        public bool VoiceMail { get; set; }

        [FormFieldAttribute("Desktop Admin")]
        public bool DesktopAdmin { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBUsers" }; }
        }

        /// <summary>
        /// Listed in declaration order except that UserId comes before PrimaryId and Name is
        /// checked between PrimaryId and FirstName; order does not change the result, only how
        /// early a mismatch ends the chain.
        /// </summary>
        public override bool Equals(UserConfig other)
        {
            return base.Equals(other)
                   && ServiceId == other.ServiceId
                   && UserId == other.UserId
                   && PrimaryId == other.PrimaryId
                   && Name == other.Name
                   && FirstName == other.FirstName
                   && LastName == other.LastName
                   && Department == other.Department
                   && Location == other.Location
                   && RoleId == other.RoleId
                   && Email == other.Email
                   && LoginID == other.LoginID
                   && PrimaryPhoneServiceId == other.PrimaryPhoneServiceId
                   && DirectoryName == other.DirectoryName
                   && HomeElementId == other.HomeElementId
                   && DeviceType == other.DeviceType
                   && CESID == other.CESID
                   && ServiceLabel == other.ServiceLabel
                   && ZoneId == other.ZoneId
                   && SingleLinePhone == other.SingleLinePhone
                   && ClassOfServiceDay == other.ClassOfServiceDay
                   && ClassOfServiceNight1 == other.ClassOfServiceNight1
                   && ClassOfServiceNight2 == other.ClassOfServiceNight2
                   && ClassOfRestrictionDay == other.ClassOfRestrictionDay
                   && ClassOfRestrictionNight1 == other.ClassOfRestrictionNight1
                   && ClassOfRestrictionNight2 == other.ClassOfRestrictionNight2
                   && PinSecurityStatus == other.PinSecurityStatus
                   && HotDeskingUser == other.HotDeskingUser
                   && ExternalHotDeskUserLicense == other.ExternalHotDeskUserLicense
                   && AcdEnabled == other.AcdEnabled
                   && UseDIDNumberForOutgoingCalls == other.UseDIDNumberForOutgoingCalls
                   && ServiceLevel == other.ServiceLevel
                   && VoiceMail == other.VoiceMail
                   && DesktopAdmin == other.DesktopAdmin;
        }
    }

    #endregion

    #region Skill Group Members

    /// <summary>
    /// Takes its identity from "Agent or Subgroup ID"; besides name and group it carries a numeric
    /// skill level.
    /// </summary>
    [ViewId("CUS_AGENT_GROUP_MEMBERS", IdProperty = "Agent or Subgroup ID")]
    public class SkillGroupMemberConfig : ConfigDataObject<SkillGroupMemberConfig>
    {
        [FormFieldAttribute("Agent Name")]
        public string Name { get; set; }

        /// <summary>
        /// An int, so it reads 0 until set and compares numerically in Equals.
        /// </summary>
        [FormFieldAttribute("Skill Level")]
        public int SkillLevel { get; set; }

        [FormFieldAttribute("Skill Group ID Number")]
        public string GroupId { get; set; }

        public override string[] StoragePath
        {
            get { return new string[] { "MiVBSkillGroupMembers" }; }
        }

        public override bool Equals(SkillGroupMemberConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && SkillLevel == other.SkillLevel
                   && GroupId == other.GroupId;
        }
    }

    #endregion

    #region Skill Group

    /// <summary>
    /// Takes its identity from "Skill Group ID Number", the label that both skill group and express
    /// group members read into GroupId.
    /// </summary>
    [ViewId("CUS_AGENT_GROUP_INFO", IdProperty = "Skill Group ID Number")]
    public class SkillGroupConfig : ConfigDataObject<SkillGroupConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Skill Group Name")]
        public string Name { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.SkillGroup;
            }
        }

        public string DirectoryNumber
        {
            get { return Id; }
        }

        /// <summary>
        /// Kept as text alongside the identity; it is compared in Equals but is not what
        /// DirectoryNumber returns.
        /// </summary>
        [FormFieldAttribute("Skill Group Reporting Number")]
        public string ReportingNumber { get; set; }

        [FormFieldAttribute("Group Real Time Events Enabled")]
        public bool RealTimeEventsEnabled { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBSkillGroup" }; }
        }

        public override bool Equals(SkillGroupConfig other)
        {
            return base.Equals(other)
                   && Name == other.Name
                   && ReportingNumber == other.ReportingNumber
                   && RealTimeEventsEnabled == other.RealTimeEventsEnabled;
        }
    }

    #endregion

    #region Agents

    /// <summary>
    /// Its IdProperty and its AgentId property both use the label "Agent ID".
    /// </summary>
    [ViewId("CUS_AGENT_ID", IdProperty = "Agent ID")]
    public class AgentConfig : ConfigDataObject<AgentConfig>, IConfigParticipant
    {
        [FormFieldAttribute("Agent ID")]
        public string AgentId { get; set; }

        [FormFieldAttribute("Agent Name")]
        public string Name { get; set; }

        public ParticipantType Type
        {
            get
            {
                return ParticipantType.Agent;
            }
        }

        /// <summary>
        /// Returns AgentId instead of the base Id, the only participant here that does so; if
        /// AgentId is unset this is null even when Id is set.
        /// </summary>
        public string DirectoryNumber
        {
            get { return AgentId; }
        }

        /// <summary>
        /// Holds the field labelled "Group ID 1".
        /// </summary>
        [FormFieldAttribute("Group ID 1")]
        public string PrimaryGroupId { get; set; }

        /// <summary>
        /// Has no FormField label, yet it is compared in Equals like the label-bound fields.
        /// </summary>
        public string UserRefId { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBAgent" }; }
        }

        public override bool Equals(AgentConfig other)
        {
            return base.Equals(other)
                   && AgentId == other.AgentId
                   && Name == other.Name
                   && PrimaryGroupId == other.PrimaryGroupId
                   && UserRefId == other.UserRefId;
        }
    }

    #endregion
    #region PathMember

    /// <summary>
    /// Carries no ViewId attribute and none of its properties has a FormField label; it does not
    /// implement IConfigParticipant.
    /// </summary>
    public class PathMemberConfig : ConfigDataObject<PathMemberConfig>
    {
        public string Name { get; set; }

        public string Reporting { get; set; }

        public string UserRefId { get; set; }

        public string PathRefId { get; set; }

        public override string[] StoragePath
        {
            get { return new[] { "MiVBPathMembers" }; }
        }

        /// <summary>
        /// Beyond the base check, compares all four string properties by value, so two path members
        /// with the same reference ids but different names differ.
        /// </summary>
        public override bool Equals(PathMemberConfig other)
        {
            return base.Equals(other)
                &&
                Name == other.Name
                && Reporting == other.Reporting
                && UserRefId == other.UserRefId
                && PathRefId == other.PathRefId;
        }
    }
    #endregion
}
