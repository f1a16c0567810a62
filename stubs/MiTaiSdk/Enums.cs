// Stand-in for the telephony SDK, which can't be had here. It holds only the enum members that
// the project's code reads; the numeric values are this stand-in's own, not the vendor's.
// Enums whose members the project never names are left empty. Named members start at 1, so an
// event left at 0 is of no named type or cause.

namespace MiTaiSdk.DataObjects
{
    public enum EventType
    {
        EV_DESTINATION_STAFFED = 1,
        EV_QUEUED,
    }

    public enum NumberType
    {
        NT_LOCAL_USER = 1,
        NT_PUBLIC_TRUNK,
        NT_LOCAL_PATH,
    }

    public enum Cause
    {
        CT_WORK_TIME = 1,
        CAUSE_ABANDONED,
        CAUSE_ACD_DIVERTED,
        CAUSE_ANSWERED,
        CAUSE_BUSY,
        CAUSE_CALL_FAILED,
        CAUSE_CALL_INTERCEPT,
        CAUSE_CALL_PARK,
        CAUSE_CAMPED_ON,
        CAUSE_DESTINATION_NUMBER_NOT_ALLOWED,
        CAUSE_DISCONNECTED,
        CAUSE_DO_NOT_DISTURB,
        CAUSE_EXCESSIVE_SYSTEM_LOAD,
        CAUSE_EXTERNAL_ALERTING,
        CAUSE_FEATURE_ACTIVATED,
        CAUSE_INTERNAL_ALERTING,
        CAUSE_IVS_TRANS,
        CAUSE_NEW_CALL,
        CAUSE_NO_ANSWER,
        CAUSE_ON_ANOTHER_CALL,
        CAUSE_PARKED,
        CAUSE_PAUSED_CALL,
        CAUSE_PAUSED_CAMP,
        CAUSE_PAUSED_FOR_NEW_CALL,
        CAUSE_PICK_ONE_STEP,
        CAUSE_PICKUP,
        CAUSE_QUEUE_ARRIVED,
        CAUSE_QUEUED,
        CAUSE_QUEUED_EXIT_ANNOUNCEMENT,
        CAUSE_QUEUED_EXIT_REMINDER,
        CAUSE_QUEUED_STARTED,
        CAUSE_REDIRECTED,
        CAUSE_RELEASED,
        CAUSE_SET_UP,
        CAUSE_SILENT_MONITOR,
        CAUSE_SILENT_MONITOR_ESTAB,
        CAUSE_STARTED_QUEUEING,
        CAUSE_TERMINATED_BY_SERVER,
        CAUSE_TIMED_OUT,
        CAUSE_TOO_MANY_QUEUED,
        CAUSE_TRANSFER_RINGING,
    }

    public enum CallState
    {
    }

    public enum Feature
    {
    }

    public enum TransducerUsage
    {
    }

    public enum TransducerType
    {
    }

    public enum TransducerStatus
    {
    }

    public enum UserType
    {
    }
}
