/*
 * Two call-flow kinds, LineGroup or Mailbox; LineGroup is the zero default.
 */
namespace MiVBCommon.DataObjects
{
    public enum CallflowType
    {
        LineGroup,
        Mailbox
    }
}
