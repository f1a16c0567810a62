/*
 * Category list for any call party, covering trunks, groups, users and agents, consoles, keys,
 * lines, mailboxes, queues, SIP calls and DDI numbers.
 */
namespace MiVBCommon.DataObjects

{
    public enum ParticipantType
    {
        /// <summary>
        /// Unknown is 0, so an unset ParticipantType reads as Unknown; adding new members at the
        /// end keeps the existing numeric values.
        /// </summary>
        Unknown,
        External,
        TrunkCO,
        TrunkNonCO,
        PrivateTrunk,
        PublicTrunk,
        Path,
        SkillGroup,
        ExpressGroup,
        HuntGroup,
        RingGroup,
        PickupGroup,
        User,
        Agent,
        Attendant,
        Station,
        IPConsole,
        ConsoleSoftkey,
        Softkey,
        Directory,
        IPTrunk,
        LineGroup,
        Line,
        Mailbox,
        PostAgent,
        Queue,
        Ring,
        Voicemail,
        Workflow,
        Supervisor,
        ExternalCall,
        SIPCall,
        DDI,
        DDIAlias,
        MonitoringUser
    }
}
