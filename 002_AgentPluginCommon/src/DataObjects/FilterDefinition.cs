/*
 * Pairs a filter with its dimension and a condition string, all fixed at construction.
 */
using AgentPluginCommon.DataObjects;

namespace AgentPluginCommon.DataObjects
{
  public class FilterDefinition
  {
    public readonly DataDimensionFilter filter;
    public readonly DataDimension dimension;
    public readonly string filterCondition;

    public FilterDefinition(DataDimensionFilter filter, DataDimension dimension, string filterCondition)
    {
      this.filter = filter;
      this.dimension = dimension;
      this.filterCondition = filterCondition;
    }
  }
}
