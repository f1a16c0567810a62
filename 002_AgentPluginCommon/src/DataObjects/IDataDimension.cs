using System.Xml.Serialization;

namespace AgentPluginCommon.DataObjects
{
  /// <summary>
  /// Describes a report column and how the backend and report users treat it.
  /// </summary>
  public interface IDataDimension
  {
    /// <summary>
    /// Column name.
    /// </summary>
    [XmlAttribute]
    string Name { get; }
    /// <summary>
    /// Schema information for backend.
    /// </summary>
    string ColumnDefinition { get; }
    /// <summary>
    /// DSI type for user matching.
    /// </summary>
    string DataType { get; }
    /// <summary>
    /// Is column hidden from report users.
    /// </summary>
    bool Hidden { get; }
    /// <summary>
    /// Is column included the default view?
    /// </summary>
    bool IncludeByDefault { get; }
    /// <summary>
    /// Is this column allowed in a template?
    /// </summary>
    bool AllowInTemplate { get; }
    /// <summary>
    /// Does this column have multiple values?
    /// </summary>
    bool MultiValue { get; }
  }
}
