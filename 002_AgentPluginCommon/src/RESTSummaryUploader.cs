/*
 * Uploads summary rows to a REST endpoint for one data source instance. PostDSIUpdate wraps the
 * rows as {"data": rows}, gzips that JSON into a memory buffer and passes it to DoPostDSIUpdate.
 * DoPostDSIUpdate builds the URI once and calls SendData up to three times, sleeping five seconds
 * after each failure and rethrowing the third. A null data array is sent as an empty POST body.
 * TryLogWebResponse logs and closes any HTTP error response before the next attempt.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using AgentCommon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace AgentPluginCommon {
	public class RESTSummaryUploader : ISummaryUploader {
		private readonly ILog logger;
		private readonly string restUriBase;
		private readonly string credentials;
		private readonly long dataSourceInstance;

		public RESTSummaryUploader(ILog logger, string restUriBase, string credentials, long dataSourceInstance) {
			this.logger = logger;
			this.restUriBase = restUriBase;
			this.credentials = credentials;
			this.dataSourceInstance = dataSourceInstance;
		}

		/// <summary>
		/// This method doesn't have to be called from the UI thread.
		/// </summary>
		/// <param name="data"></param>
		public void PostDSIUpdate(JArray data, NameValueCollection queryParameters) {
			Stream streamData = null;
			if (data != null) {
				var update = new JObject();
				update["data"] = data;
				streamData = new MemoryStream();
				// The GZipStream is created with leaveOpen true, so closing the writer flushes the
				// gzip trailer without disposing streamData, which SendData still reads.
				var writer = new JsonTextWriter(new StreamWriter(new GZipStream(streamData, CompressionMode.Compress, true)));
				update.WriteTo(writer);
				writer.Flush();
				writer.Close();
			}

			DoPostDSIUpdate(streamData, queryParameters);
		}

		private void DoPostDSIUpdate(Stream data, NameValueCollection queryParameters) {
			var reqUri = BuildRequestUri(queryParameters);

			int retry = 0;
			bool success = false;
			// retry takes the values 0, 1 and 2, giving at most three attempts; SendData either
			// returns true or throws, so one success ends the loop.
			while (retry <= 2 && !success) {
				try {
					success = SendData(data, reqUri);
				} catch (Exception ex) {
					TryLogWebResponse(ex);
					if (retry >= 2) {
						logger.ErrorFormat("Error uploading summary data.  Retry count exceeded.  {0}", ex.Message);
						throw;
					}
					retry++;
					logger.ErrorFormat("Error uploading summary data, retry {0}: {1}", retry.ToString(), ex.Message);
					Thread.Sleep(5000);
				}
			}
		}

		private string BuildRequestUri(NameValueCollection queryParameters) {
			var reqUri = new StringBuilder();
			reqUri.Append(restUriBase + "/DataSourceInstance/" + dataSourceInstance);

			if (queryParameters != null) {
				bool initialQueryParameter = true;
				// Each value of a multi-valued key becomes its own escaped pair; for example, keys
				// a=1 and b="x y" yield "?a=1&b=x%20y".
				foreach (string key in queryParameters) {
					foreach (string value in queryParameters.GetValues(key)) {
						if (initialQueryParameter) {
							reqUri.Append("?");
							initialQueryParameter = false;
						} else {
							reqUri.Append("&");
						}

						reqUri.Append(Uri.EscapeDataString(key));
						reqUri.Append("=");
						reqUri.Append(Uri.EscapeDataString(value));
					}
				}
			}

			return reqUri.ToString();
		}

		private bool SendData(Stream data, string reqUri) {
			bool sentOk;
			var req = (HttpWebRequest)WebRequest.Create(reqUri);
			req.Method = "POST";
			// The credentials string is sent unchanged in a custom header on every attempt.
			req.Headers["X-Cydetro-Credentials"] = credentials;

			if (data == null) {
				req.ContentLength = 0;
			} else {
				// The buffer sits at its end after compression, and each retry reads it again, so
				// it must be rewound before its length and bytes are used.
				data.Position = 0;
				req.ContentLength = data.Length;
				logger.DebugFormat("Sending {0} bytes", data.Length.ToString());
				using (Stream s = req.GetRequestStream()) {
					data.CopyTo(s);
				}
			}

			using (WebResponse resp = req.GetResponse()) {
				var responseText = new StreamReader(resp.GetResponseStream()).ReadToEnd();
				logger.DebugFormat("{0} {1}", dataSourceInstance.ToString(), responseText);
				// there is currently no error processing of the response, so any
				// completed request is treated as sent
				sentOk = true;
			}

			return sentOk;
		}

		private void TryLogWebResponse(Exception ex) {
			var wex = ex as WebException;
			// Only HTTP error responses carry a body to log here; other failures are reported only
			// through the caller's retry messages.
			if (wex != null && wex.Response is HttpWebResponse) {
				var httpResp = (HttpWebResponse) wex.Response;
				try {
					var responseText = new StreamReader(httpResp.GetResponseStream()).ReadToEnd();
					logger.WarnFormat("Response from server: {0}", responseText);
				} catch (Exception respEx) {
					logger.WarnFormat("Exception trying to read response: {0}", respEx.Message);
				} finally {
					// Closing the error response frees its connection for the retry.
					httpResp.Close();
				}
			}
		}
	}
}
