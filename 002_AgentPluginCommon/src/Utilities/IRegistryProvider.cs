/*
 * Reads one raw value by name, returning an untyped object.
 */
namespace AgentPluginCommon.Utilities
{
  public interface IRegistryProvider
  {
    object GetValue(string valueName);
  }
}
