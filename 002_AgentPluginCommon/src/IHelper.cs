using System;
using AgentCommon;

namespace AgentPluginCommon
{
  /// <summary>
  /// Helps with managing DataObjects for an agent plugin.
  /// Supports loading configuration and tracking a data round. 
  /// </summary>
  public interface IHelper
  {
    /// <summary>
    /// Load the latest configuration.
    /// </summary>
    void LoadConfig();
    /// <summary>
    /// Records when the configuration had last been modified.
    /// </summary>
    DateTime GetLastConfigUpdate();
    /// <summary>
    /// Provides a logger to log activities during the data round.
    /// </summary>
    ILog GetLogger();
    /// <summary>
    /// Transforms an agent's defaultDate to represent the agent's earliest data.
    /// For example, if the defaultDate was today, and the agent holds onto data for 30 days,
    /// returns 30 days ago.
    /// </summary>
    DateTime GetEarliestData(DateTime defaultDate);
    /// <summary>
    /// Gets the time to start updating summary data from a connector.
    /// Will use 'time of the latest update' to at least reload the latest day, 
    /// since its hadn't updated 'time of the latest update'.
    /// The minimum summary update period is determined by updateWindow, expecting
    /// formatting like "day" or "3 days" to specify how far back to update.
    /// </summary>
    UtcDateTime GetSummaryUpdateStart(UtcDateTime lastUpdate, string updateWindow);
  }
}
