/*
 * Distinguishes internal from external calls; the default zero value is Internal.
 */
namespace MiVBCommon.DataObjects

{
    public enum CallType
    {
        Internal,
        External
    }
}
