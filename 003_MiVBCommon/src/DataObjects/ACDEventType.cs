/*
 * Kinds of ACD agent events, from login and DND through call handling, hold and work timers, to
 * group and path reports.
 */
namespace MiVBCommon.DataObjects
{
    public enum ACDEventType
    {
        /// <summary>
        /// Unknown is value 0, so an unset ACDEventType defaults to it.
        /// </summary>
        Unknown,
        KeepAlive,
        Login,
        Logout,
        EnabledDND,
        DisabledDND,
        MadeBusy,
        UnmadeBusy,
        AnsweredCallFromPath,
        AnsweredCall,
        MadeCall,
        Idle,
        WorkTimerStarted,
        WorkTimerEnded,
        PlacedOnHold,
        RetreivedFromHold,
        DroppedOnHold,
        Ringing,
        GroupReport,
        PathReport,
        AnsweredCallFromRemote,
        RingingEnd,
        ForcedWrap,
        Busy,
        Flow,
        Clear
    }
}
