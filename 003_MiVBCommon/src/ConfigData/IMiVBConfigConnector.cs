/*
 * Gathers every configuration view the connector exposes into one contract. It has one
 * IConfigData<T> per config record type, a non-generic IConfigData, and IConfigMemberData<T> for
 * the member lists of groups, paths and softkeys. An implementer must satisfy all of these bases,
 * so adding a config type means adding it to this list and implementing it in each connector. It
 * also exposes the credentials the connector holds, its connection state and a connection test.
 */
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.ConfigData.MiXML;

namespace MiVBCommon.ConfigData
{
    /// <summary>
    /// If the generic bases declare members whose signatures differ only by T, a call made through
    /// this interface is ambiguous. The caller then has to cast to the specific
    /// IConfigData&lt;T&gt; or IConfigMemberData&lt;T&gt; to pick the wanted one.
    /// </summary>
    public interface IMiVBConfigConnector : IConfigData<NodeConfig>,
                                                IConfigData,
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
        // Username and Password are read-only here; how they are supplied is up to the
        // implementing class.
        string Username { get; }
        string Password { get; }
        // Connected reports the current state, while TestConnection actively checks the connection
        // and returns its result as a bool.
        bool Connected { get; }
        bool TestConnection();
    }
}
