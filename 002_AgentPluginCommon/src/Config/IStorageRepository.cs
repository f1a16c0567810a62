namespace AgentPluginCommon.Config
{
  /// <summary>
  /// The overloads without a path use the repository's own default location.
  /// </summary>
  public interface IStorageRepository
  {
    /// <summary>
    /// Save the snapshot of configuration, using json.
    /// </summary>
    void SaveSnapshot<T>(T data);
    /// <summary>
    /// Saves the snapshot to json, in the desired format and in the desired location.
    /// </summary>
    void SaveSnapshot<T>(T data, params string[] sourcePath);

    T GetSnapshot<T>();
    T GetSnapshot<T>(params string[] sourcePath);
  }
}
