using System.Collections.Specialized;
using System.Linq;
using AgentCommon;
using Newtonsoft.Json.Linq;

namespace AgentPluginCommon {
	/// <summary>
	/// Class to replace RESTSummaryUploader when dumping summary data into head for diagnostic purposes
	/// </summary>
	internal class DebugSummaryUploader : ISummaryUploader {
		private readonly ILog logger;

		public DebugSummaryUploader(ILog logger) {
			this.logger = logger;
		}
		
		public void PostDSIUpdate(JArray data, NameValueCollection queryParameters) {
			// Logs only the query parameters, with each key mapped to all its values. The data
			// rows are not written out.
			logger.DebugFormat("PostDSIUpdate: {0}", JObject.FromObject(queryParameters.Cast<string>().ToDictionary(k => k, k => JArray.FromObject(queryParameters.GetValues(k)))).ToString());
		}
	}
}
