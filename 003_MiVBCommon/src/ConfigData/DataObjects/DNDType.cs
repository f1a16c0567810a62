/*
 * Do-not-disturb scope, widening from internal only, through internal and external, to all.
 */
namespace MiVBCommon.ConfigData.DataObjects
{
    public enum DNDType
    {
        Internal,
        InternalExternal,
        All
    }
}
