/*
 * Selects one of three call-rerouting modes, stored as the ordinal values 0 to 2.
 */
namespace MiVBCommon.ConfigData.DataObjects

{
    public enum CallReroutingType
    {
        Normal,
        This,
        Last
    }
}
