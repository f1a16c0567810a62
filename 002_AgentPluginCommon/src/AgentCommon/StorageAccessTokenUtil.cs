/*
 * Gets a shared access signature for blob storage. A signature in an environment variable is used
 * when it is a query string whose "se" expiry is at least five minutes away. Otherwise one is
 * requested by POSTing form data, through an optional proxy, to a REST endpoint built from
 * environment variables, and the XML reply is deserialized. The storage host comes from a
 * local-machine registry value, with a fixed default.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace AgentCommon
{
  public static class StorageAccessTokenUtil
  {
    /// <summary>
    /// Absent registry values are cached as null too, so each name is read from the registry at
    /// most once per process.
    /// </summary>
    private static readonly Dictionary<string, string> registryCache = new Dictionary<string, string>();

    private static string GetRegistryString(string valueName)
    {
      string value;
      lock (registryCache)
      {
        if (!registryCache.TryGetValue(valueName, out value))
        {
          // The cast throws InvalidCastException if the stored value is not a string type.
          value = (string)GetRegistryValue(valueName);
          registryCache[valueName] = value;
        }
      }
      return value;
    }

    internal static object GetRegistryValue(string valueName)
    {
      using (var key = Registry.LocalMachine.OpenSubKey($"SOFTWARE\\Cydetro\\Agent"))
      {
        // Returns null when the key does not exist.
        return key?.GetValue(valueName);
      }
    }

    /// <summary>
    /// The default is used whenever the cached registry value is null.
    /// </summary>
    public static string StorageAccountUrl => GetRegistryString("CydetroStorageUrl") ?? "cydetrostorage.blob.core.windows.net";
    /// <summary>
    /// Takes the first host label, e.g. "cydetrostorage" from
    /// "cydetrostorage.blob.core.windows.net".
    /// </summary>
    public static string StorageAccount => StorageAccountUrl.Split('.')[0];

    private static IWebProxy GetProxy()
    {
      var url = Environment.GetEnvironmentVariable("ProxyUrl");
      if (!string.IsNullOrEmpty(url))
      {
        var proxy = new WebProxy(url);
        var user = Environment.GetEnvironmentVariable("ProxyUser");
        var password = Environment.GetEnvironmentVariable("ProxyPassword");
        // Credentials are attached if either part is set, and a missing part becomes an empty
        // string.
        if (!string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(password))
        {
          proxy.Credentials = new NetworkCredential(user ?? "", password ?? "");
        }
        return proxy;
      }
      // A null proxy makes the WebClient connect without a proxy.
      return null;
    }

    public static string GetSignature(string variableName, string container)
    {
      // The environment copy wins, and a network request is made only when it is absent, malformed
      // or near expiry.
      return GetEnvironmentSignature(variableName) ?? RequestSignature(container);
    }

    public static string GetEnvironmentSignature(string variableName)
    {
      var sig = Environment.GetEnvironmentVariable(variableName);
      if (string.IsNullOrEmpty(sig))
      {
        return null;
      }
      if (sig[0] != '?')
      {
        return null;
      }

      // A signature with no "se" field keeps MinValue and is rejected as expired below.
      var expirationTime = DateTime.MinValue;
      foreach (var nameValue in sig.Substring(1).Split('&'))
      {
        var nv = nameValue.Split('=');
        var name = Uri.UnescapeDataString(nv[0]);
        var value = nv.Length > 1 ? Uri.UnescapeDataString(nv[1]) : string.Empty;
        if (name == "se")
        {
          // A malformed date makes DateTime.Parse throw, which propagates out of GetSignature.
          expirationTime = DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }
      }

      if (expirationTime < DateTime.UtcNow.AddMinutes(5))
        return null;

      return sig;
    }

    /// <summary>
    /// Gets access signature for accessing the agent data in Azure Storage.
    /// </summary>
    /// <param name="container">Sub-container of agent's container to access.</param>
    public static string RequestSignature(string container)
    {
      using (var client = new WebClient())
      {
        client.Proxy = GetProxy();
        client.Headers["X-CydeTro-Credentials"] = Environment.GetEnvironmentVariable("Credentials");
        client.Headers[HttpRequestHeader.Accept] = "application/xml";
        var nc = new NameValueCollection() { { "container", container } };
        // UploadValues sends the collection as a form-urlencoded POST to RESTEndpoint + "/Agents/"
        // + AgentGuid + "/StorageAccessTokens".
        var responseData = client.UploadValues(
                              Environment.GetEnvironmentVariable("RESTEndpoint") +
                              "/Agents/" + Environment.GetEnvironmentVariable("AgentGuid") +
                              "/StorageAccessTokens", nc);
        // Only the signature field reaches the caller.
        return StorageAccessTokenResponse.FromXml(responseData).signature;
      }
    }
  }

  /// <summary>
  /// XmlSerializer maps each public field to a child element of the same name.
  /// </summary>
  public class StorageAccessTokenResponse
  {
    public bool success;
    public string signature;
    public string duration;

    public static StorageAccessTokenResponse FromXml(byte[] data)
    {
      var xml = new XmlSerializer(typeof(StorageAccessTokenResponse));
      // With DTDs prohibited and no resolver, a reply containing a DTD fails to parse.
      var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
      using (var reader = XmlReader.Create(new MemoryStream(data), settings))
      {
        return (StorageAccessTokenResponse)xml.Deserialize(reader);
      }
    }
  }
}
