using AgentCommon;

namespace AgentPluginCommon.Utilities
{
  /// <summary>
  /// Reads the agent's settings from its key under HKLM, as StorageAccessTokenUtil does.
  /// </summary>
  public class RealRegistryProvider : IRegistryProvider
  {
    public object GetValue(string valueName)
    {
      return StorageAccessTokenUtil.GetRegistryValue(valueName);
    }
  }
}
