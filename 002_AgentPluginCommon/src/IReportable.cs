namespace AgentPluginCommon
{
  /// <summary>
  /// A data generation round completed and wants to log results.
  /// </summary>
  public interface IReportable
  {
    /// <summary>
    /// Get the results of a data round, to be logged.
    /// </summary>
    /// <returns>Information about the data round.</returns>
    string GetReportResults();
  }
}
