using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace AgentPluginCommon
{
  public interface ISummaryUploader
  {
    /// <summary>
    /// Posts a data update to the Cydetro DSI servers, to be used for visualization of the data.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="queryParameters"></param>
    void PostDSIUpdate(JArray data, NameValueCollection queryParameters);
  }
}
