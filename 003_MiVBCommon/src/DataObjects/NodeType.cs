/*
 * Kinds of call-flow nodes, such as menus, schedules, messages, transfers, voicemail and language
 * routers; Unknown is the zero default.
 */
namespace MiVBCommon.DataObjects
{
    public enum NodeType
    {
        Unknown,
        Menu,
        Override,
        Schedule,
        Message,
        BlindTransfer,
        SupervisedTransfer,
        ScreenedTransfer,
        AlternateTransfer,
        Voicemail,
        DialByName,
        IntExtCallHandling,
        CallerIDFilter,
        DailyGreeting,
        MessageCenter,
        LanguageRouter
    }
}
