/*
 * Why a session ended; Ended is value 0, and so the default when unset.
 */
namespace MiVBCommon.DataObjects

{
    public enum SessionEndReason
    {
        Ended,
        Answered,
        Abandoned,
        Interflowed,
        Declined,
        Transferred,
        Unavailable,
        NoAnswer,
        AcceptedTransfer
    }
}
