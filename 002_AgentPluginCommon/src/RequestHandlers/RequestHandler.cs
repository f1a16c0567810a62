/*
 * Parses an agent's XML parameters and returns the matching request object. If there is no
 * /parameters/command element, the whole document deserializes as a legacy SummaryTaskRequest. A
 * JSON command selects a type by its requestType, and any other non-blank text becomes a raw
 * QueryRequest. AgentRequest holds the shared connection and routing fields. DetailRequest adds
 * the upload-and-cleanup step that the detail request types share.
 */
using AgentCommon;
using AgentPluginCommon.DataObjects;
using AgentPluginCommon.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace AgentPluginCommon.RequestHandlers
{
	public abstract class AgentRequest
	{
		public abstract Task Run(CancellationToken cancellationToken);

		/// <summary>
		/// The XmlIgnore attributes keep these fields out of legacy XML deserialization, so they
		/// must be set on the returned object before Run.
		/// </summary>
		[XmlIgnore]
		public ILog logger { get; set; }
		[XmlIgnore]
		public string requestId { get; set; }
		[XmlIgnore]
		public string requestType { get; set; }
		[XmlIgnore]
		public long dataSourceInstanceId { get; set; }
		[XmlIgnore]
		public bool isLocalConnection { get; set; }
		[XmlIgnore]
		public string connectionInfo { get; set; }
		[XmlIgnore]
		public string restEndpoint { get; set; }
		[XmlIgnore]
		public string credentials { get; set; }
		[XmlIgnore]
		public bool localConnection { get; set; }
	}

	public abstract class DetailRequest : AgentRequest
	{
		public async Task RunAndUpload(Task<JObject> task, CancellationTokenRegistration ctsRegistration, CancellationTokenSource cts)
		{
			try
			{
				var result = await task.ConfigureAwait(false);
				var memory = new MemoryStream();

				using (var writer = new StreamWriter(memory))
				{
					writer.Write(result.ToString());
					writer.Flush();
					// Rewinding is required because the writer left the position at the end, and
					// the upload would otherwise read nothing.
					memory.Position = 0;
					Util.UploadBlob(logger, memory, requestId, "application/json");
				}
			}
			catch (TaskCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				logger.ErrorFormat("Detail request failed: {0}", ex.ToString());
				throw;
			}
			finally
			{
				// The registration is disposed before the source, so the cancel callback cannot
				// fire on an already disposed source.
				ctsRegistration.Dispose();
				cts.Dispose();
			}
		}
	}

	public static class RequestHandler
	{
		public static AgentRequest GetRequestHandler(string parameters)
		{
			var xml = new XmlDocument();
			// With no resolver, external entities and DTD references in the parameters are not
			// fetched.
			xml.XmlResolver = null;
			xml.LoadXml(parameters);

			var commandNode = xml.SelectSingleNode("/parameters/command") as XmlElement;

			// we have a legacy xml option here: summary request
			if (commandNode == null)
			{
				// this is legacy - xml request
				var serializer = new XmlSerializer(typeof(SummaryTaskRequest));
				using (var reader = new XmlNodeReader(xml.DocumentElement))
					return (SummaryTaskRequest)serializer.Deserialize(reader);
			}

			var command = commandNode.InnerText;

			// next option is either a request or a query
			if (!string.IsNullOrWhiteSpace(command))
			{
				try
				{
					// this is a request
					var req = JObject.Parse(command);
					// The lookup is exact and case-sensitive. A missing requestType casts to null
					// and falls to the default, which throws.
					switch ((string)req["requestType"])
					{
						case "detail":
							return req.ToObject<DetailReportRequest>();
						case "aggregateddetail":
							return req.ToObject<AggregatedDetailRequest>();
						case "timeline":
							return req.ToObject<TimelineDetailRequest>();
						case "genericQuery":
							return req.ToObject<QueryRequest>();
						case "diagnostics":
							return req.ToObject<DiagnosticsRequest>();
						case "callflowstartingpoints":
							return req.ToObject<CallFlowStartingPointsRequest>();
						case "callflowdata":
							return req.ToObject<CallFlowDataRequest>();
						default:
							throw new NotImplementedException("Unknown request type " + (string)req["requestType"]);
					}
				}
				catch (JsonReaderException)
				{
					// not json, must be a query
					var qreq = new QueryRequest();
					qreq.Query = command;
					// The commandId attribute is required. If it is absent, the indexer returns
					// null and .Value throws.
					qreq.requestId = commandNode.Attributes["commandId"].Value;
					// This default applies unless a queryTimeout attribute is present. int.Parse
					// throws if that attribute is not an integer.
					qreq.QueryTimeout = 300;

					if (commandNode.Attributes["queryTimeout"] != null)
						qreq.QueryTimeout = int.Parse(commandNode.Attributes["queryTimeout"].Value);

					return qreq;
				}
			}

			// Reached only when the command element exists but its text is empty or whitespace.
			throw new ArgumentException("No command query specified");
		}
	}
}
