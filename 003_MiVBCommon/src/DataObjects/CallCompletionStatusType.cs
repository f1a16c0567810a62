/*
 * Outcome of a call attempt; Unknown is last, so the default zero value is Answered.
 */
namespace MiVBCommon.DataObjects
{
    public enum CallCompletionStatusType
    {
        Answered,
        TollReversal,
        Busy,
        InvalidNumber,
        Incomplete,
        TrunkAnswered,
        ForwardBusy,
        Completed,
        Unknown
    }
}
