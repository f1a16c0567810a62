/*
 * Supplies current local and UTC time and the local zone.
 */
using System;

namespace AgentPluginCommon
{
  public interface IDateTimeProvider
  {
    DateTime Now { get; }
    DateTime UtcNow { get; }
    TimeZoneInfo LocalTimeZone { get; }
  }
}
