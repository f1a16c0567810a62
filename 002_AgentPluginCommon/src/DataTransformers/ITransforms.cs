using System.Threading.Tasks.Dataflow;

namespace AgentPluginCommon.DataTransformers
{
  /// <summary>
  /// A class that transforms via flows to a specific data type.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public interface ITransforms<T>
  {
    /// <summary>
    /// Gets the target flow for a significant type used within data elements.
    /// </summary>
    ITargetBlock<T> TargetBlock { get; }
  }
}
