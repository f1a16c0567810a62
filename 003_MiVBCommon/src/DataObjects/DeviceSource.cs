/*
 * Which side of a call a device is on: from, to, third or monitored.
 */
namespace MiVBCommon.DataObjects

{
    public enum DeviceSource
    {
        From,
        To,
        Third,
        Monitored
    }
}
