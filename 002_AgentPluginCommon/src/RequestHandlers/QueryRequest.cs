/*
 * Runs a raw query text over a connection from the query helper. It writes the result to a
 * temporary JSON file through Util, uploads that file under requestId and then deletes it. If the
 * database throws, it uploads a gzip-compressed JSON error object under the same requestId and
 * rethrows, so the receiver always gets a blob.
 */
using AgentPluginCommon.Utilities;
using System;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace AgentPluginCommon.RequestHandlers
{
	public class QueryRequest : AgentRequest
	{
		public string Query { get; set; }
		public int QueryTimeout { get; set; }

		public override Task Run(CancellationToken cancellationToken)
		{
			var helper = AgentPluginFactory.CreateQueryHelper(connectionInfo, logger) as BaseDatabaseHelper;

			try
			{
				using (var conn = helper.CreateDbConnection())
				{
					var tempFile = Util.GetJSONDataFile(conn, Query, QueryTimeout);

					// Disposal runs in reverse order, so the read stream is closed before TempFile
					// deletes the file.
					using (new DataObjects.TempFile(tempFile))
					using (var stream = File.OpenRead(tempFile))
						Util.UploadBlob(logger, stream, requestId, "application/json");

					return Task.FromResult<object>(null);
				}
			}
			catch (DbException ex)
			{
				logger.Debug(Query);
				var memory = new MemoryStream();

				var stream = new StreamWriter(new GZipStream(memory, CompressionMode.Compress));
				// Backslashes are escaped first and quotes after, and carriage returns are
				// dropped, so the message stays a valid JSON string. For example, a"b becomes
				// a\"b.
				stream.Write(@"{""error"":""An error occurred querying your database.\\n" + ex.Message.Replace(@"\", @"\\").Replace("\n", @"\n").Replace("\r", "").Replace("\"", "\\\"") + @"""}");
				stream.Flush();
				stream.Close();

				// Closing the writer also closed the gzip stream and the first MemoryStream.
				// ToArray still works on a closed MemoryStream, and its bytes are wrapped in a
				// fresh, readable stream positioned at 0.
				memory = new MemoryStream(memory.ToArray());
				Util.UploadBlob(logger, memory, requestId, "application/json");

				throw;
			}
		}
	}
}
