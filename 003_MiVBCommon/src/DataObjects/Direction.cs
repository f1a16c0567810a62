/*
 * Call direction, inbound or outbound; the default zero value is Inbound.
 */
namespace MiVBCommon.DataObjects

{
    public enum Direction
    {
        Inbound,
        Outbound
    }
}
