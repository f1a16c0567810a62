/*
 * Lists the call-forward conditions: always, or on busy or no answer, each split into internal and
 * external.
 */
namespace MiVBCommon.ConfigData.DataObjects

{
    public enum CallForwardType
    {
        Always,
        BusyInternal,
        BusyExternal,
        NoAnswerInternal,
        NoAnswerExternal
    }
}
