// Stand-in for the blob storage REST client that can't be had here: a small client that really uploads
// (Put Blob; Put Block + Put Block List for large payloads) over HTTP(S). The blob endpoint is
// https://<account>.blob.core.windows.net unless the environment value AzureRestBlobEndpoint names
// another base address (e.g. http://127.0.0.1:10000, where the account becomes the first path part).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace AzureRest
{
    public class BlobResource
    {
        private const int BlockSize = 4 * 1024 * 1024;
        private readonly string baseUrl;
        private readonly string sas;

        public IWebProxy Proxy { get; set; }

        public BlobResource(string account, string sas, bool useHttps)
        {
            var endpoint = Environment.GetEnvironmentVariable("AzureRestBlobEndpoint");
            baseUrl = string.IsNullOrEmpty(endpoint)
                ? (useHttps ? "https://" : "http://") + account + ".blob.core.windows.net/"
                : endpoint.TrimEnd('/') + "/" + account + "/";
            this.sas = string.IsNullOrEmpty(sas) ? "?" : sas.StartsWith("?") ? sas : "?" + sas;
        }

        /// <summary>Uploads the stream's next length bytes as one block blob; returns the reply's status and ETag.</summary>
        public string PutBlob(string path, Stream data, long length, string contentType)
        {
            var buffer = new byte[length];
            ReadFull(data, buffer, (int)length);
            return Send(path, "", buffer, (int)length, contentType, true, null);
        }

        /// <summary>Uploads the rest of the stream in blocks, then commits them in order.</summary>
        public string PutBlobBlocks(string path, Stream data, string contentType)
        {
            var ids = new List<string>();
            var buffer = new byte[BlockSize];
            int read;
            while ((read = ReadFull(data, buffer, BlockSize)) > 0)
            {
                var id = Convert.ToBase64String(Encoding.ASCII.GetBytes(ids.Count.ToString("D8")));
                Send(path, "&comp=block&blockid=" + Uri.EscapeDataString(id), buffer, read, null, false, null);
                ids.Add(id);
            }
            var list = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><BlockList>");
            foreach (var id in ids)
            {
                list.Append("<Latest>").Append(id).Append("</Latest>");
            }
            var body = Encoding.UTF8.GetBytes(list.Append("</BlockList>").ToString());
            return Send(path, "&comp=blocklist", body, body.Length, "application/xml", false, contentType);
        }

        private string Send(string path, string query, byte[] body, int length, string contentType, bool blockBlob, string blobContentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + path + sas + query);
            request.Method = "PUT";
            request.Proxy = Proxy;
            request.Headers["x-ms-version"] = "2019-12-12";
            request.Headers["x-ms-date"] = DateTime.UtcNow.ToString("R");
            if (blockBlob)
            {
                request.Headers["x-ms-blob-type"] = "BlockBlob";
            }
            if (blobContentType != null)
            {
                request.Headers["x-ms-blob-content-type"] = blobContentType;
            }
            if (contentType != null)
            {
                request.ContentType = contentType;
            }
            request.ContentLength = length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return (int)response.StatusCode + " " + response.StatusDescription + " " + path + " " + response.Headers["ETag"];
            }
        }

        private static int ReadFull(Stream data, byte[] buffer, int count)
        {
            int total = 0, read;
            while (total < count && (read = data.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}
