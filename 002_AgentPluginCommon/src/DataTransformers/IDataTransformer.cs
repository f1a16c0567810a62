using AgentCommon;
using AgentPluginCommon.DataObjects;
using System;
using System.Threading.Tasks.Dataflow;

namespace AgentPluginCommon.DataTransformers
{
  /// <summary>
  /// Represents a class that transforms data from some retriever into a consistent
  /// data element that can be passed on for output or further summarization.
  /// 
  /// Note, you can have multiple transformers for the different retrievers, and retrievers
  /// are required to send data in sorted order.
  /// 
  /// Using .NET Flow pipelines, that takes care of
  /// having threads for retrieval and transformation.
  /// </summary>
  public interface IDataTransformer
  {
    /// <summary>
    /// Gets the data retriever type that we expect to receive data
    /// from. With each being a DataRetriever class.
    /// </summary>
    Type[] RetrieverTypes { get; }

    /// <summary>
    /// Gets the source block for the flow pipeline, providing transformed data.
    /// </summary>
    ISourceBlock<DataElement> SourceBlock { get; }

    /// <summary>
    /// Defaults to UTC
    /// Gets and sets the DST timezone that local timestamps represent.
    /// </summary>
    TimeZoneInfo Timezone { get; set; }

    /// <summary>
    /// Default initial value is 600
    /// Timespan, in seconds for the overall query timeout.
    /// </summary>
    int QueryTimeout { get; set; }

    /// <summary>
    /// Called when the summary start time is recalculated.
    /// </summary>
    event Action<LocalDateTime> OnSummaryStartChange;
    /// <summary>
    /// Called to apply filters to the query, before calling Initialize.
    /// </summary>
    void ApplyFilters(QueryFilters filters);
    /// <summary>
    /// Called to do any setup prior to a data round.
    /// </summary>
    void Initialize();
    /// <summary>
    /// Call to update the calculated start time for the database query
    /// based on the most recent upload.
    /// </summary>
    void CalculateSummaryStart(LocalDateTime updatedSince);
    /// <summary>
    /// Takes a time range to query.
    /// </summary>
    void SetTimeRange(LocalDateTime startTime, LocalDateTime endTime);
    /// <summary>
    /// Do any cleanup at the end of a data round.
    /// </summary>
    void Cleanup();
    /// <summary>
    /// Return the profiling results for this transform.
    /// </summary>
    string GetTimingResults();
  }
}
