/*
 * Collects server lists, credentials, connection strings and database contexts for the MiVB side
 * of the agent, and supplies small parsing and formatting helpers for SMDR and ACD data. Server
 * credentials come either from the SMDR database's SystemConfig row or from a MiVBConnectionInfo
 * fallback. GetConfigData turns those credentials into config connectors, and UpdateMiVBServers
 * feeds the addresses those connectors report back into the Servers table. Registry lookups are
 * cached in one static dictionary shared by all threads under a lock. The certificate helpers
 * fetch a server's TLS chain and render its last certificate as PEM text.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using AgentCommon;
using AgentPluginCommon;
using MiVBCommon.ConfigData;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;

namespace MiVBCommon
{
    public static class MiVBUtil
    {
        /// <summary>
        /// Returns the connection string with its Initial Catalog set to database and every other
        /// key kept. The builder re-serializes the string, so a base of "Data Source=db1;Integrated
        /// Security=True" with database "Calls" comes back with Initial Catalog=Calls added,
        /// possibly with different spacing or key order.
        /// </summary>
        public static string ConnectionFromBaseConnection(string connection, string database)
        {
            var builder = new SqlConnectionStringBuilder(connection) { InitialCatalog = database };
            return builder.ConnectionString;
        }

        public static string GetConnectionString(string defaultConnStr, string connRegKey)
        {
            // A registry value, when present, wins over defaultConnStr. A missing key or value
            // makes GetRegistryString return null, and the default is then used.
            return GetRegistryString(connRegKey) ?? defaultConnStr;
        }

        /// <summary>
        /// Holds every value name read so far for the life of the process, including absent ones,
        /// which are stored as null. A value written to the registry afterwards is not seen until
        /// the process restarts.
        /// </summary>
        private static readonly Dictionary<string, string> registryCache = new Dictionary<string, string>();

        public static string GetRegistryString(string valueName)
        {
            string result;
            // Dictionary is not thread-safe, so the lookup, the registry read and the insert all
            // happen under this lock. Concurrent first reads of different names therefore wait for
            // each other.
            lock (registryCache)
            {
                if (!registryCache.TryGetValue(valueName, out result))
                {
                    // The 32-bit registry view is opened explicitly, so on 64-bit Windows the key
                    // is read from the WOW6432Node branch whatever the process bitness.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Cydetro\Agent"))
                    {
                        // A missing key yields null through the null-conditional, and so does a
                        // missing value. A value that is not a string, such as a DWORD, makes the
                        // cast throw InvalidCastException, and nothing is cached.
                        result = (string) key?.GetValue(valueName);
                    }

                    registryCache[valueName] = result;
                }
            }

            return result;
        }

        /// <summary>
        /// Uses SystemConfig when its MiVB address, username and password are all non-empty, and
        /// then takes addresses from every row of the Servers table. MiVBServerAddress is only
        /// checked for presence there. Only otherwise does it split connectionInfo's
        /// comma-separated MiVBServer list. Every entry shares one username and password. If
        /// SystemConfig holds credentials but the table is empty, the result is empty with no
        /// fallback, and it is also empty when neither source is complete.
        /// </summary>
        public static List<ServerCredentials> GetMiVBServers(MiVBConnectionInfo connectionInfo, DatabaseHelper<SMDRDbContext> smdr)
        {
            // A missing database is an error for callers, reported with the connection string in
            // the message.
            if (!smdr.DatabaseExists())
            {
                throw new InvalidOperationException("Unable to get MiVB Servers: Database does not exist using connection string: " + smdr.ConnectionString);
            }

            using (var context = smdr.GetContext())
            {
                var credentials = new List<ServerCredentials>();
                var systemConfig = context.Set<SystemConfig>().Find(SystemConfig.ConfigId);

                if (!string.IsNullOrEmpty(systemConfig?.MiVBServerAddress) &&
                    !string.IsNullOrEmpty(systemConfig.MiVBUsername) &&
                    !string.IsNullOrEmpty(systemConfig.MiVBPassword))
                {
                    var servers = context.Servers.ToList();
                    foreach (var server in servers)
                    {
                        credentials.Add(new ServerCredentials { Address = server.ServerAddress, Username = systemConfig.MiVBUsername, Password = systemConfig.MiVBPassword });
                    }
                }
                else if (!string.IsNullOrEmpty(connectionInfo?.MiVBServer) &&
                        !string.IsNullOrEmpty(connectionInfo.MiVBUsername) &&
                        !string.IsNullOrEmpty(connectionInfo.MiVBPassword))
                {
                    // Entries are trimmed, so "srvA, srvB" gives "srvA" and "srvB". The empty
                    // piece after a trailing comma is still added, as an empty address.
                    var mivbServers = connectionInfo.MiVBServer.Split(',');
                    foreach (var server in mivbServers)
                    {
                        credentials.Add(new ServerCredentials { Address = server.Trim(), Username = connectionInfo.MiVBUsername, Password = connectionInfo.MiVBPassword });
                    }
                }

                return credentials;
            }
        }

        /// <summary>
        /// Follows the same precedence as the MiVB overload above, except that the SystemConfig
        /// source lists its addresses directly in MiCollabServerAddress as a comma-separated string
        /// instead of reading the Servers table.
        /// </summary>
        public static List<ServerCredentials> GetMiCollabServers(MiVBConnectionInfo connectionInfo, DatabaseHelper<SMDRDbContext> smdr)
        {
            if (!smdr.DatabaseExists())
            {
                throw new InvalidOperationException("Unable to get MiCollab Servers: Database does not exist using connection string: " + smdr.ConnectionString);
            }

            using (var context = smdr.GetContext())
            {
                // These servers are used to get call and recording transfers. If one isn't available the call transfer information won't be available.
                var credentials = new List<ServerCredentials>();
                var systemConfig = context.Set<SystemConfig>().Find(SystemConfig.ConfigId);
                if (!string.IsNullOrEmpty(systemConfig?.MiCollabServerAddress) &&
                    !string.IsNullOrEmpty(systemConfig.MiCollabUsername) &&
                    !string.IsNullOrEmpty(systemConfig.MiCollabPassword))
                {
                    var servers = systemConfig.MiCollabServerAddress.Split(',');
                    foreach (var server in servers)
                    {
                        credentials.Add(new ServerCredentials { Address = server.Trim(), Username = systemConfig.MiCollabUsername, Password = systemConfig.MiCollabPassword });
                    }
                }
                else if (!string.IsNullOrEmpty(connectionInfo?.MiCollabServer) &&
                        !string.IsNullOrEmpty(connectionInfo.MiCollabUsername) &&
                        !string.IsNullOrEmpty(connectionInfo.MiCollabPassword))
                {
                    var micollabServers = connectionInfo.MiCollabServer.Split(',');
                    foreach (var server in micollabServers)
                    {
                        credentials.Add(new ServerCredentials { Address = server.Trim(), Username = connectionInfo.MiCollabUsername, Password = connectionInfo.MiCollabPassword });
                    }
                }

                return credentials;
            }
        }

        /// <summary>
        /// These are inclusive bounds for SanitizeDateTime. MinAllowedDate is also the start that
        /// ToDateRange uses when no from date is given.
        /// </summary>
        static readonly DateTime MinAllowedDate = new DateTime(1753, 1, 1);
        static readonly DateTime MaxAllowedDate = new DateTime(9999, 12, 31, 23, 59, 59);
        /// <summary>
        /// Matches connection strings that start with "Data Source=" followed by a drive letter and
        /// a backslash, such as "Data Source=C:\data\calls.db", which GetContext treats as SQLite
        /// files. A server name such as "Data Source=db1" does not match.
        /// </summary>
        static readonly Regex SqliteRegex = new Regex(@"^Data Source=[a-zA-Z]:\\");

        /// <summary>
        /// Reads server addresses from the connector's network elements and syncs them into the
        /// Servers table, returning the number of entries SaveChangesAsync wrote.
        /// </summary>
        public static async Task<int> UpdateMiVBServers(DatabaseHelper<SMDRDbContext> smdrDb, IMiVBConfigConnector configData)
        {
            return await UpdateMiVBServerRecords(GetMiVBServers(configData), smdrDb);
        }

        /// <summary>
        /// Scans the <see cref="IMiVBConfigConnector"/> data for MiVB servers
        /// </summary>
        /// <param name="configData"></param>
        /// <returns>The addresses (IP/DNS Name) of any detected MiVB Servers (as configured in MiVB)</returns>
        public static List<string> GetMiVBServers(IMiVBConfigConnector configData)
        {
            var servers = new List<string>();
            IEnumerable<NetworkElementConfig> mivbelements = GetMiVBServerElements(configData);

            if (mivbelements.Any())
            {
                foreach (var element in mivbelements)
                {
                    // Each element contributes its IPAddress as it stands, so duplicate or null
                    // addresses in the configuration reach the caller unchanged.
                    servers.Add(element.IPAddress);
                }
            }

            return servers;
        }

        /// <summary>
        /// Keeps only elements whose Type equals the literal string exactly, case included. The
        /// result is a deferred Where query over what Get returned, so it is filtered again each
        /// time it is enumerated.
        /// </summary>
        public static IEnumerable<NetworkElementConfig> GetMiVBServerElements(IConfigData<NetworkElementConfig> configData)
        {
            var allElements = configData.Get();
            if (allElements.Any())
            {
                // MiVB NetworkElements will have Type = "3300 ICP" and the named Element will 
                // contain the IP Address in its IPAddress property
                return allElements.Where(e => e.Type == "3300 ICP");
            }

            return new List<NetworkElementConfig>();
        }

        /// <summary>
        /// Updates the list of servers into the SMDR's Server Table
        /// </summary>
        /// <param name="newServers">The new list of server addresses</param>
        /// <param name="smdrDb">A database connection for the SMDR Context</param>
        public static async Task<int> UpdateMiVBServerRecords(List<string> newServers, DatabaseHelper<SMDRDbContext> smdrDb)
        {
            // Syncs the table to newServers. Addresses not yet stored are added, stored addresses
            // missing from newServers are removed, and one save commits everything. Blacklisted
            // addresses are dropped from newServers first, so a blacklisted server already in the
            // table gets removed. With stored {a, b}, new {b, c} and blacklist "c", newServers
            // becomes {b}, nothing is added and a is removed.
            using (var ctx = smdrDb.GetContext())
            {
                var systemConfig = smdrDb.GetRecord<SystemConfig>(ctx, SystemConfig.ConfigId);
                if (systemConfig != null && !string.IsNullOrEmpty(systemConfig.ServerBlacklist))
                {
                    // Except compares exactly and is case-sensitive, so blacklist entries must
                    // match the address spelling. Except also drops duplicates from newServers.
                    var blacklist = systemConfig.ServerBlacklist.Split(',').Select(s => s.Trim());
                    newServers = newServers.Except(blacklist).ToList();
                }

                // The stored addresses are materialized, so the deferred toAdd and toRemove
                // queries compare against the rows as they were before this method changed
                // anything.
                var allExisting = ctx.Servers.Select(s => s.ServerAddress).ToList();

                // Detect Added, add to Servers
                var toAdd = newServers.Except(allExisting);

                // Detect Removed, remove from Servers
                var toRemove = allExisting.Except(newServers);

                foreach (var server in toAdd)
                {
                    smdrDb.UpsertRecord(ctx, new Server(server));
                }

                foreach (var server in toRemove)
                {
                    var record = ctx.Servers.FirstOrDefault(c => c.ServerAddress == server);
                    smdrDb.RemoveRecord(ctx, record);
                }

                // Returns the count of state entries written, which is zero when the table already
                // matched.
                return await ctx.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Scans the <see cref="IMiVBConfigConnector"/> data for <see cref="ConfigData.DataObjects.NetworkElementConfig"/> containing MiCollab
        /// </summary>
        /// <param name="configData"></param>
        /// <returns>The addresses (IP/DNS Name) of any detected MiCollab Servers (as configured in MiVB)</returns>
        public static async Task<List<string>> GetMiCollabServers(HttpClient client, IMiVBConfigConnector configData)
        {
            // Returns the IPAddress of each MSL Server element that answered the HTTPS probe in
            // GetMiCollabServerElements, in configuration order.
            List<string> validServers = new List<string>();
            IEnumerable<NetworkElementConfig> mslServers = await GetMiCollabServerElements(client, configData).ConfigureAwait(false);

            foreach (var server in mslServers)
            {
                validServers.Add(server.IPAddress);
            }

            return validServers;
        }

        /// <summary>
        /// Probes each element of Type "MSL Server" in turn with an HTTPS GET to its admin login
        /// path, through the caller's client, so that client's timeout and certificate handling
        /// apply. Any response other than 404 counts as present, including 401 or 500. An
        /// exception, such as an unreachable host or a TLS failure, leaves the element out without
        /// logging. Requests run one after another, so the total time grows with the number of
        /// elements.
        /// </summary>
        public static async Task<IEnumerable<NetworkElementConfig>> GetMiCollabServerElements(HttpClient client, IConfigData<NetworkElementConfig> configData)
        {
            var foundServers = new List<NetworkElementConfig>();

            var mslservers = configData.Get().Where(e => e.Type == "MSL Server");
            if (mslservers.Any())
            {
                foreach (var mslServer in mslservers)
                {
                    try
                    {
                        // IPAddress goes straight into the URI, so it must already be valid host
                        // syntax. A malformed value throws UriFormatException, which the catch
                        // below swallows, and the element is skipped.
                        var mslUri = new Uri("https://" + mslServer.IPAddress + "/npm-admin/login.do");
                        using (var request = new HttpRequestMessage(HttpMethod.Get, mslUri))
                        {
                            var response = await client.SendAsync(request).ConfigureAwait(false);
                            if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
                            {
                                foundServers.Add(mslServer);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            return foundServers;
        }

        /// <summary>
        /// Builds one connector per MiVB credential and then one per MiCollab credential, in that
        /// order. The MiXML address stored in SystemConfig takes precedence, and
        /// mixmlServiceAddress is used only when the stored one is null or empty. Returns null
        /// rather than an empty array when both credential lists are empty, so callers must check
        /// for null.
        /// </summary>
        public static IConfigData[] GetConfigData(string mixmlServiceAddress, DatabaseHelper<SMDRDbContext> smdr, List<ServerCredentials> mivbServers,
                                                    List<ServerCredentials> micollabServers, ILog logger)
        {
            var configData = new List<IConfigData>();

            using (var context = smdr.GetContext())
            {
                var systemConfig = context.Set<SystemConfig>().Find(SystemConfig.ConfigId);
                var miVBMixmlAddress = systemConfig?.MiXmlServiceAddress;

                if (string.IsNullOrEmpty(miVBMixmlAddress))
                {
                    miVBMixmlAddress = mixmlServiceAddress;
                }

                List<IMiVBConfigConnector> mivbConfigConnectors = GetMiVBConfigConnectors(mivbServers, miVBMixmlAddress, logger);
                configData.AddRange(mivbConfigConnectors);
            }

            List<MiCollabConnector> micollabConfigConnectors = GetMiCollabConnectors(micollabServers, logger);
            configData.AddRange(micollabConfigConnectors);

            return configData.Any() ? configData.ToArray() : null;
        }

        /// <summary>
        /// Creates one connector per credential through ConfigConnectorFactory, keeping the order
        /// of serverCredentials. Every connector gets the same MiXML address and logger, and an
        /// empty list gives an empty result.
        /// </summary>
        public static List<IMiVBConfigConnector> GetMiVBConfigConnectors(List<ServerCredentials> serverCredentials, string mixmlServiceAddress, ILog logger)
        {
            var connectors = new List<IMiVBConfigConnector>();

            foreach (var serverCredential in serverCredentials)
            {
                connectors.Add(ConfigConnectorFactory.Create(serverCredential.Address, serverCredential.Username, serverCredential.Password, mixmlServiceAddress, logger));
            }

            return connectors;
        }

        /// <summary>
        /// Creates one MiCollabConnector per credential, in list order, each sharing the given
        /// logger.
        /// </summary>
        public static List<MiCollabConnector> GetMiCollabConnectors(List<ServerCredentials> serverCredentials, ILog logger)
        {
            var connectors = new List<MiCollabConnector>();

            foreach (var credential in serverCredentials)
            {
                connectors.Add(new MiCollabConnector(credential.Address, credential.Username, credential.Password, logger));
            }

            return connectors;
        }

        /// <summary>
        /// Chooses the provider from the connection string. A SQLite file path, as matched by
        /// SqliteRegex, gets a connection from the System.Data.SQLite.EF6 provider factory, and
        /// anything else is passed on as a string. TContext needs a constructor taking a
        /// DbConnection and two bools for the first case and a string and a bool for the second,
        /// otherwise Activator.CreateInstance throws MissingMethodException. GetFactory throws if
        /// that provider is not registered.
        /// </summary>
        public static TContext GetContext<TContext>(string connectionString, bool applyMigration) where TContext : DbContextBase<TContext>, new()
        {
            if (SqliteRegex.IsMatch(connectionString))
            {
                var conn = DbProviderFactories.GetFactory("System.Data.SQLite.EF6").CreateConnection();
                // Times are stored without their kind, as SQL Server's datetime does, so a value
                // read back matches the stored one when used as a key or compared.
                conn.ConnectionString = connectionString + ";DateTimeFormatString=yyyy-MM-dd HH:mm:ss.FFFFFFF";
                return (TContext)Activator.CreateInstance(typeof(TContext), conn, applyMigration, true);
            }

            return (TContext)Activator.CreateInstance(typeof(TContext), connectionString, applyMigration);
        }

        /// <summary>
        /// Tries Open up to three times, with a blocking two-second sleep between tries. retryCount
        /// 1 fails and sleeps, 2 fails and sleeps, 3 fails with the filter now false, so that third
        /// SqlException reaches the caller. Other exception types are not caught and leave the loop
        /// at once.
        /// </summary>
        public static void RetryOpenConnection(SqlConnection conn)
        {
            int retryCount = 1;
            while (true)
            {
                try
                {
                    conn.Open();
                    break;
                }
                catch (SqlException) when (retryCount < 3)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                    retryCount++;
                    continue;
                }
            }
        }

        /// <summary>
        /// Gets the certificate from a MiVB and returns the root certificate in the chain
        /// </summary>
        /// <returns>Root Certificate of MiVB</returns>
        public static X509Certificate2 GetMiVBCertificate()
        {
            // Uses the registry-or-default SMDR connection string, reads SystemConfig and connects
            // to its MiVBServerAddress on port 5320. A missing SystemConfig row returns null.
            // Connection and handshake failures from GetCertificateInfo propagate as exceptions.
            var localSMDR = new DatabaseHelper<SMDRDbContext>(GetConnectionString(Constants.SMDRLocalDBConnection, Constants.SMDRConnectionRegKey));
            using (var context = localSMDR.GetContext())
            {
                var systemConfig = localSMDR.GetRecord<SystemConfig>(context, SystemConfig.ConfigId);
                if (systemConfig != null)
                {
                    X509Certificate2 cert;
                    X509Chain chain;

                    GetCertificateInfo(systemConfig.MiVBServerAddress, 5320, out cert, out chain);
                    if (cert != null)
                    {
                        return GetRootCert(cert, chain);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens a TCP connection, runs a TLS 1.2 client handshake with no client certificates and
        /// no revocation check, and hands back the server's leaf certificate and the chain built
        /// for it. The validation callback always returns true, so the handshake finishes whatever
        /// the chain status is, and this method gives no verdict on validity. The TcpClient
        /// constructor throws on connection failure, and AuthenticateAsClient throws on handshake
        /// failure.
        /// </summary>
        public static void GetCertificateInfo(string address, int port, out X509Certificate2 cert, out X509Chain chain)
        {
            using (var tcpClient = new TcpClient(address, port))
            {
                byte[] mivbCert = null;
                X509Chain mivbChain = null;
                var sslStream = new SslStream(tcpClient.GetStream(), true, (s, c, cn, policy) =>
                {
                    // The certificate is copied out as DER bytes inside the callback and rebuilt
                    // as a new X509Certificate2 after the handshake, so the returned object is
                    // separate from the one the callback received.
                    mivbCert = c.Export(X509ContentType.Cert);
                    mivbChain = cn;
                    // Just grab what we need and return. Won't know the status until client has finished processing
                    return true;
                });
                // The address doubles as the target host name sent for SNI and checked against the
                // certificate. A mismatch only reaches the callback, which ignores it.
                sslStream.AuthenticateAsClient(address, null, System.Security.Authentication.SslProtocols.Tls12, false);

                cert = new X509Certificate2(mivbCert);
                chain = mivbChain;

                // The SslStream was created with leaveInnerStreamOpen set to true, so disposing it
                // leaves the network stream to the TcpClient's own disposal.
                sslStream.Dispose();
            }
        }

        /// <summary>
        /// Returns the certificate of the last chain element. When the chain has no elements, the
        /// input certificate is returned unchanged.
        /// </summary>
        public static X509Certificate2 GetRootCert(X509Certificate2 certificate, X509Chain chain)
        {
            var rootCert = certificate;

            foreach (var cert in chain.ChainElements)
            {
                // The last one is the root cert
                rootCert = cert.Certificate;
            }

            return rootCert;
        }

        /// <summary>
        /// Wraps the DER bytes in PEM armour. InsertLineBreaks splits the Base64 text into
        /// 76-character lines, and AppendLine ends the last one so that the END marker sits on its
        /// own line. A null certificate gives null, not an empty string.
        /// </summary>
        public static string CreateTrustBundle(X509Certificate certificate)
        {
            if (certificate == null)
            {
                return null;
            }

            var rawCert = certificate.Export(X509ContentType.Cert);

            var sb = new StringBuilder();
            sb.AppendLine("-----BEGIN CERTIFICATE-----");
            sb.AppendLine(Convert.ToBase64String(rawCert, Base64FormattingOptions.InsertLineBreaks));
            sb.AppendLine("-----END CERTIFICATE-----");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the trimmed slice of length characters starting at pos, or an empty string when
        /// line is null, pos is negative or line is too short. For "AB  CD", pos 2 and length 4
        /// give the slice "  CD", returned as "CD". Length 5 would need 7 characters, so it gives
        /// an empty string.
        /// </summary>
        public static string GetTruncatedString(string line, int pos, int length)
        {
            if (line != null && pos >= 0 && line.Length >= pos + length)
            {
                return line.Substring(pos, length).Trim();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// char.TryParse succeeds only for a string of exactly one character, so null, empty or
        /// longer strings give -1. A single character outside A to Z, such as "7", still reaches
        /// the char overload and throws.
        /// </summary>
        public static int GetIndexInAlphabet(string value)
        {
            if (char.TryParse(value, out char c))
            {
                return GetIndexInAlphabet(c);
            }

            return -1;
        }

        /// <summary>
        /// Gives a zero-based, case-insensitive index: 'a' and 'A' give 0 and 'z' gives 25.
        /// char.ToUpper uses the current culture, and the range check runs on its result.
        /// </summary>
        public static int GetIndexInAlphabet(char value)
        {
            var upper = char.ToUpper(value);

            if (upper < 'A' || upper > 'Z')
            {
                throw new ArgumentOutOfRangeException(nameof(value), "This method only accepts standard Latin characters.");
            }

            return upper - 'A';
        }

        /// <summary>
        /// Returns 0 for null, empty or unparseable text and for values beyond the int range, so
        /// callers see 0 both for a literal "0" and for bad input. TryParse uses the current
        /// culture.
        /// </summary>
        public static int ParseIntFromString(string toParse)
        {
            if (string.IsNullOrEmpty(toParse))
            {
                return 0;
            }
            if (int.TryParse(toParse, out int result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>
        /// Maps a one-letter transfer code to TransferType regardless of case, so "t" and "T" both
        /// give SupervisedTransfer. Null or blank input, longer strings such as "TX" and unknown
        /// letters give None.
        /// </summary>
        public static TransferType GetTransferType(this string transferCode)
        {
            if (string.IsNullOrWhiteSpace(transferCode))
            {
                return TransferType.None;
            }

            switch (transferCode.ToUpper())
            {
                case "T":
                    return TransferType.SupervisedTransfer;
                case "X":
                    return TransferType.UnsupervisedTransfer;
                case "C":
                    return TransferType.Conference;
                case "U":
                    return TransferType.PathUnavailable;
                case "I":
                    return TransferType.Interflow;
                case "R":
                    return TransferType.Requeue;
                default:
                    return TransferType.None;
            }
        }

        /// <summary>
        /// Only the first character decides, and case matters: "Axyz" gives Answered while "a"
        /// gives Unknown. Null or empty input becomes '?' and falls to Unknown, as do 'C', 'D' and
        /// every other letter.
        /// </summary>
        public static CallCompletionStatusType GetCallCompletionStatus(this string smdrCompletionStatus)
        {
            var completionStatus = !string.IsNullOrEmpty(smdrCompletionStatus) ? smdrCompletionStatus[0] : '?';

            switch (completionStatus)
            {
                case 'A':
                    return CallCompletionStatusType.Answered;
                case 'B':
                    return CallCompletionStatusType.Busy;
                case 'E':
                    return CallCompletionStatusType.Incomplete;
                case 'I':
                    return CallCompletionStatusType.Completed;
                case 'T':
                    return CallCompletionStatusType.TollReversal;
                case 'C':
                case 'D':
                default:
                    return CallCompletionStatusType.Unknown;
            }
        }

        /// <summary>
        /// Answering, answering from a path, making a call and retrieval from hold all map to Talk.
        /// ForcedWrap and any value not listed give Unknown.
        /// </summary>
        public static SegmentType ACDEventTypeToSegmentType(ACDEventType eventType)
        {
            switch (eventType)
            {
                case ACDEventType.Ringing:
                    return SegmentType.Ringing;
                case ACDEventType.AnsweredCall:
                case ACDEventType.AnsweredCallFromPath:
                case ACDEventType.MadeCall:
                    return SegmentType.Talk;
                case ACDEventType.WorkTimerStarted:
                    return SegmentType.WorkTimer;
                case ACDEventType.PlacedOnHold:
                    return SegmentType.Hold;
                case ACDEventType.RetreivedFromHold:
                    return SegmentType.Talk;
                case ACDEventType.ForcedWrap:
                default:
                    break;
            }

            return SegmentType.Unknown;
        }
        /// <summary>
        /// Returns true only for MadeCall, AnsweredCall, AnsweredCallFromPath, PlacedOnHold,
        /// RetreivedFromHold and WorkTimerStarted. Ringing maps to a segment in
        /// ACDEventTypeToSegmentType yet counts as false here, as do Busy, Flow, Clear and any
        /// other value.
        /// </summary>
        public static bool IsCallACDEvent(this ACDEventType eventType)
        {
            switch (eventType)
            {
                // Call Events
                case ACDEventType.MadeCall:
                case ACDEventType.AnsweredCall:
                case ACDEventType.AnsweredCallFromPath:
                case ACDEventType.PlacedOnHold:
                case ACDEventType.RetreivedFromHold:
                case ACDEventType.WorkTimerStarted:
                    return true;

                // ACD Events
                case ACDEventType.Ringing:
                case ACDEventType.Busy:
                case ACDEventType.Flow:
                case ACDEventType.Clear:
                default:
                    return false;
            }
        }

        public static bool IsUserParticipant(ParticipantType participantType)
        {
            return UserParticipantTypes().Contains(participantType);
        }

        /// <summary>
        /// Each call builds a new list, so a caller may change the returned list without affecting
        /// later calls. Station and Attendant count as users alongside User and Agent.
        /// </summary>
        public static List<ParticipantType> UserParticipantTypes()
        {
            return new List<ParticipantType>() { ParticipantType.User, ParticipantType.Agent, ParticipantType.Attendant,
                                    ParticipantType.Station };
        }

        public static bool IsPathParticipant(this ParticipantType participantType)
        {
            return PathParticipantTypes().Contains(participantType);
        }

        public static List<ParticipantType> PathParticipantTypes()
        {
            return new List<ParticipantType>() { ParticipantType.Path, ParticipantType.ExpressGroup };
        }

        public static bool IsGroupParticipant(this ParticipantType participantType)
        {
            return GroupParticipantTypes().Contains(participantType);
        }

        public static List<ParticipantType> GroupParticipantTypes()
        {
            return new List<ParticipantType>() { ParticipantType.SkillGroup, ParticipantType.HuntGroup, ParticipantType.RingGroup, ParticipantType.PickupGroup };
        }

        /// <summary>
        /// Gives "Name (Id)" when the name differs from the id, the bare name when the two are
        /// equal, and a type-based label when the name is blank. Name "Front Desk" with Id "201"
        /// gives "Front Desk (201)", and name "201" with Id "201" gives "201". A blank name on an
        /// Agent with Id "201" gives "Agent 201". A null participant gives null.
        /// </summary>
        public static string GetParticipantName(IParticipant participant)
        {
            string participantData = null;

            if (participant != null)
            {
                if (!string.IsNullOrWhiteSpace(participant.Name) && participant.Name != participant.Id)
                {
                    participantData = participant.Name + " (" + participant.Id + ")";
                }
                else if (!string.IsNullOrWhiteSpace(participant.Name))
                {
                    participantData = participant.Name;
                }
                else
                {
                    participantData = GetParticipantName(participant.Type, participant.Id);
                }
            }

            return participantData;
        }

        /// <summary>
        /// External participants are shown by their id alone. Every other type is prefixed with its
        /// label, so HuntGroup with "300" gives "Hunt Group 300".
        /// </summary>
        public static string GetParticipantName(ParticipantType participantType, string participantId)
        {
            if (participantType == ParticipantType.External)
            {
                return participantId;
            }
            else
            {
                return ParticipantTypeToName(participantType) + " " + participantId;
            }
        }

        /// <summary>
        /// Trunk types are checked first through CallHelper.IsTrunkParticipant, so any type it
        /// accepts returns "Trunk" before the switch runs. Types neither accepted there nor listed
        /// below fall to "Call".
        /// </summary>
        public static string ParticipantTypeToName(ParticipantType participantType)
        {
            if (CallHelper.IsTrunkParticipant(participantType))
                return "Trunk";

            switch (participantType)
            {
                case ParticipantType.Path: return "Path";
                case ParticipantType.Agent: return "Agent";
                case ParticipantType.User: return "User";
                case ParticipantType.ExpressGroup: return "Express Group";
                case ParticipantType.HuntGroup: return "Hunt Group";
                case ParticipantType.PickupGroup: return "Pickup Group";
                case ParticipantType.RingGroup: return "Ring Group";
                case ParticipantType.SkillGroup: return "Skill Group";
                case ParticipantType.LineGroup: return "Line Group";
                case ParticipantType.Mailbox: return "Mailbox";
                default:
                    return "Call";
            }
        }

        /// <summary>
        /// Removes every '#', so "*72#1234#" becomes "*721234". Null and empty strings are returned
        /// unchanged.
        /// </summary>
        public static string GetDigitsDialed(string digitsDialed)
        {
            if (string.IsNullOrEmpty(digitsDialed)) { return digitsDialed; }
            return digitsDialed.Replace("#", "");
        }

        /// <summary>
        /// Returns heartbeatTime minus the current UTC time, in minutes, rounded to a multiple of
        /// 30. A heartbeat 74 minutes ahead gives 74/30 = 2.47, which rounds to 2, so the result is
        /// 60. Math.Round sends halves to the even number: 45 minutes gives 1.5 and rounds to 2, so
        /// 60, while 15 minutes gives 0.5 and rounds to 0. The Kind of heartbeatTime is ignored, so
        /// it only lines up with UtcNow when it holds UTC time.
        /// </summary>
        public static long? GetTimeOffset(DateTime? heartbeatTime)
        {
            if (!heartbeatTime.HasValue) { return null; }

            // Round to the nearest half hour
            var timeOffset = heartbeatTime.Value - DateTimeProvider.UtcNow;
            return 30 * (long)Math.Round(timeOffset.TotalMinutes / 30);
        }

        /// <summary>
        /// Converts the date and time to what the capture point should see given the input offset. For MiVB, the offset
        /// should be the difference in server time vs agent time. To view agent time from server data, the server
        /// values need to be adjusted by the offset difference.
        /// </summary>
        /// <param name="createdDate"></param>
        /// <param name="serverOffset"></param>
        /// <returns></returns>
        public static DateTime AdjustDateTime(DateTime createdDate, TimeSpan serverOffset)
        {
            // The kind is cleared first because DateTimeOffset's constructor rejects a Utc or
            // Local DateTime whose offset does not match. The value is then read as wall time at
            // serverOffset and converted to this machine's local time: 10:00 at +02:00 is 08:00
            // UTC, which becomes 09:00 on a machine at UTC+1.
            var offset = new DateTimeOffset(DateTime.SpecifyKind(createdDate, DateTimeKind.Unspecified), serverOffset);
            return offset.LocalDateTime;
        }

        /// <summary>
        /// Flattens a list of dictionaries into 1 by combining their key/value pairs. Returns an empty
        /// object if the input list is null or empty. No error checking for duplicate keys
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="dictionaries"></param>
        /// <returns></returns>
        public static Dictionary<TKey, TValue> MergeDictionaries<TKey, TValue>(params Dictionary<TKey, TValue>[] dictionaries)
        {
            // Null dictionaries are skipped. On a duplicate key the value from the earliest
            // dictionary wins, because the lookup keeps values in input order and First picks the
            // first one. Merging {a:1} with {a:2, b:3} gives {a:1, b:3}.
            return dictionaries.Where(d => d != null)
                               .SelectMany(a => a)
                               .ToLookup(pair => pair.Key, pair => pair.Value)
                               .ToDictionary(group => group.Key, group => group.First());
        }

        public static DateTime SanitizeDateTime(DateTime? input, DateTime defaultDateTime)
        {
            // Null or out-of-range values give defaultDateTime. Both bounds are inclusive, and the
            // Kind of the value plays no part in the check.
            return (input.HasValue && input.Value >= MinAllowedDate && input.Value <= MaxAllowedDate) ? input.Value : defaultDateTime;
        }

        /// <summary>
        /// The selector picks which DateTime of source to wrap, and the result is built through the
        /// DateTime overload below.
        /// </summary>
        public static UtcDateTime Universalize<T>(this T source, Func<T, DateTime> selector)
        {
            return Universalize(selector.Invoke(source));
        }

        public static UtcDateTime Universalize(this DateTime source)
        {
            return new UtcDateTime(source.AsUtcKind());
        }

        /// <summary>
        /// Has the same shape as Universalize but wraps the value in LocalDateTime. Unlike
        /// Universalize, neither overload is an extension method.
        /// </summary>
        public static LocalDateTime Localize<T>(T source, Func<T, DateTime> selector)
        {
            return Localize(selector.Invoke(source));
        }

        public static LocalDateTime Localize(DateTime source)
        {
            return new LocalDateTime(source.AsLocalKind());
        }

        /// <summary>
        /// A missing start falls back to MinAllowedDate, and a missing end to the UTC midnight that
        /// begins tomorrow, so an open range covers all of today in UTC. Supplied values are passed
        /// through unchecked, so from may lie after to.
        /// </summary>
        public static DateTimeRange ToDateRange(DateTime? from, DateTime? to)
        {
            DateTime start = from ?? MinAllowedDate;
            DateTime end = to ?? DateTimeProvider.UtcNow.Date.AddDays(1);
            return new DateTimeRange(start, end);
        }
    }
}
