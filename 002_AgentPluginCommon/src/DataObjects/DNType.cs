/*
 * Lists directory object kinds with explicit integer values, so changing a number changes what any
 * cast or numeric serialization produces. The numbers are not contiguous (12 is absent). The 1000
 * and 2000 blocks reuse the low digits of base members, for example Workgroup 9 with
 * WorkgroupQueue 1009 and VMWorkgroup 2009.
 */
namespace AgentPluginCommon.DataObjects
{
  /// <summary>
  /// Represents the object type. Using the same terminology as AML.
  /// </summary>
  public enum DNType
  {
    UserExtension = 1,
    AutoAttendant = 2,
    BackupAutoAttendant = 3,
    VoiceMailExtension = 4,
    VoiceMailLoginExtension = 5,
    Nightbell = 6,
    Paging = 7,
    Menu = 8,
    Workgroup = 9,
    Broadcast = 10,
    DistributionList = 11,
    RoutePoint = 13,
    AMISTestMailbox = 14,
    LocalAutoAttendant = 15,
    LocalVoiceMailExtension = 16,
    LocalVoiceMailLoginExtension = 17,
    AccountCodeExtension = 18,
    SystemConferenceExtension = 19,
    SystemUserDN = 20,
    PagingGroup = 21,
    HuntGroup = 22,
    SMDIVoiceMail = 23,
    BridgedCallAppearance = 24,
    GroupPickup = 25,
    LocalAccountCodeExtension = 26,
    SIPServerExtension = 27,
    GlobalConferenceExtension = 28,
    LocalConferenceExtension = 29,
    LocalMusiconHoldExtension = 30,
    GlobalMusiconHoldExtension = 31,
    ExternalNumber = 1000,
    WorkgroupQueue = 1009,
    HuntgroupMembers = 1022,
    DialByNameDirectory = 1023,
    VMUserExtension = 2001,
    VMWorkgroup = 2009,
    VMBroadcast = 2010,
    VMDistributionList = 2011,
    VMRoutePoint = 2013,
    ECCIRN = 5001,
    ECCService = 5002,
    ECCGroup = 5003,
    ECCAgent = 5004,
    ECCAgentQueue = 5005,
    ECCScript = 5006,
    Dummy = 9000
  }
}
