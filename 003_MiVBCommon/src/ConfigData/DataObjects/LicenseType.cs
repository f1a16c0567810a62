/*
 * Enumerates the license categories a configuration can report, from user and agent seats to voice
 * mail, links, trunks and MLPP.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    public enum LicenseType
    {
        /// <summary>
        /// IPUsers comes first, so it is value 0 and the default of an unset LicenseType.
        /// </summary>
        IPUsers,
        ExternalHotDeskUsers,
        ACDActiveAgents,
        HTMLApplications,
        SingleLineUsers,
        MiVBConsoleActiveOperators,
        MultiDeviceUsers,
        MultiDeviceSuites,
        EmbeddedVoiceMail,
        EmbeddedVoiceMailPMS,
        DigitalLinks,
        Compression,
        FAXOverIP,
        SIPTrunks,
        IDSConnection,
        MLPP
    }
}
