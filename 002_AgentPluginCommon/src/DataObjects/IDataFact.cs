/*
 * Describes a named measure with its scale and aggregate type.
 */
namespace AgentPluginCommon.DataObjects
{
  public interface IDataFact
  {
    string Name { get; }
    string Scale { get; }
    string AggregateType { get; }
  }
}
