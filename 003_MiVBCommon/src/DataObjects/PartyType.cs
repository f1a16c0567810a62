/*
 * Party roles: external, calling, called, third, dialed number and DNIS; External is the default.
 */
namespace MiVBCommon.DataObjects
{
    public enum PartyType
    {
        External,
        Calling,
        Called,
        Third,
        DialedNumber,
        DNIS
    }
}
