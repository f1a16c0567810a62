/*
 * Reads phone-system configuration from a remote server's HTTPS management pages and turns it into
 * rows for the ConfigConnector base class. Prepare logs in by posting credentials and collecting
 * session cookies from script text in the replies. Each export first re-checks the session through
 * CheckLogin, then asks the server to build an export, downloads the resulting file and caches its
 * text by view name. The Load overrides pass that text to ParseTable, which picks one titled CSV
 * table and returns the requested columns. Cleanup clears both caches, logs the timings and logs
 * out.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AgentCommon;
using MiVBCommon.ConfigData.DataObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace MiVBCommon.ConfigData
{
    public class MiVBConfigConnector : ConfigConnector
    {
        /// <summary>
        /// Captures a cookie name (group 1) and value (group 2) from script text such as
        /// document.cookie = "name=value; stopping the value at the first ';' or quote.
        /// </summary>
        private static readonly Regex cookieRegexp = new Regex("document\\.cookie\\s*=\\s*\"([^=]+)=([^;\"]+)");
        /// <summary>
        /// Matches a cs_HandleLoginError(...) call in a reply; the whole match, parentheses
        /// included, goes into the logged error text.
        /// </summary>
        private static readonly Regex loginErrorRegexp = new Regex("cs_HandleLoginError\\(([^)]+)\\)");
        /// <summary>
        /// Group 1 is the fourth quoted argument of the export call in the reply, which ExportData
        /// uses as the relative path of the file to download.
        /// </summary>
        private static readonly Regex exportPathRegex = new Regex(@"HiddenController\.cs_PostPEAction\("""","""",""Action_ID_Export_Exec"",""([^""]+)""\);", RegexOptions.Multiline);

        //wait time before a login retry, multiplied by the retry count.
        const int retryWaitLengthMS = 300000;

        /// <summary>
        /// Created by Prepare before Login, so the session time includes login; it is stopped in
        /// Cleanup before the timing results are logged.
        /// </summary>
        IDisposable sessionTiming;

        readonly ILog logger;
        readonly Uri baseAddress;
        readonly int maxRetries;
        /// <summary>
        /// Cookie name to value, filled by ParseCookies and sent on every request by AddCookies;
        /// guarded by cookieLock because export threads read it while a re-login writes it.
        /// </summary>
        readonly Dictionary<string, string> cookieContainer;
        /// <summary>
        /// Concurrent, since exports on several threads ask for trackers at once.
        /// </summary>
        private readonly ConcurrentDictionary<string, TimingTracker> timingTrackers = new ConcurrentDictionary<string, TimingTracker>();
        /// <summary>
        /// Serializes CheckLogin, so only one thread at a time polls the session and logs in again
        /// while the others wait.
        /// </summary>
        private readonly object sessionLock = new object();
        private readonly object cookieLock = new object();

        string sessionId;
        string parentSessionId;

        /// <summary>
        /// Export text keyed by the view name passed to ExportData. Several Load overrides read
        /// different tables from one export, so the file is downloaded once until Cleanup clears
        /// it.
        /// </summary>
        readonly ConcurrentDictionary<string, string> exportCache = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Parsed tables keyed by table title plus column names; the instance ParseTable overload
        /// uses it and Cleanup clears it.
        /// </summary>
        readonly ConcurrentDictionary<string, List<string[]>> parseCache = new ConcurrentDictionary<string, List<string[]>>();


        /// <summary>
        /// Makes GetAboutInfo callers run one at a time.
        /// </summary>
        private readonly object aboutLock = new object();

        public override bool Connected
        {
            get
            {
                // Looks only at sessionId; IsValidSessionIds, used by Cleanup and SysToolPoll,
                // also needs parentSessionId.
                return !String.IsNullOrEmpty(sessionId);
            }
        }

        /// <summary>
        /// Static, so the switch applies to every connector in the process.
        /// </summary>
        public static bool LogTimings { get; set; }

        /// <summary>
        /// Uses a maxRetries of 1: a failed session poll is retried once before CheckLogin gives
        /// up.
        /// </summary>
        public MiVBConfigConnector(string serverAddress, string userName, string password, ILog logger)
            : this(serverAddress, userName, password, 1, logger)
        {

        }


        public MiVBConfigConnector(string serverAddress, string userName, string password, int maxRetries, ILog logger)
            : base(serverAddress, userName, password)
        {
            this.logger = logger;
            // Relative paths passed to the request helpers resolve against this root; a leading
            // '/' in a path replaces any path part of the root.
            this.baseAddress = new Uri(@"https://" + serverAddress + @"/");
            this.cookieContainer = new Dictionary<string, string>();
            // This setting is process-wide, so every connection opened through ServicePointManager
            // afterwards, not only this connector's, is limited to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            this.maxRetries = maxRetries;
        }

        public override void Prepare()
        {
            sessionTiming = GetTimingTracker("ConfigSession").Track();
            Login();
        }

        public override void Cleanup()
        {
            if (sessionTiming != null)
            {
                sessionTiming.Dispose();
            }
            // Both caches are emptied so a later Prepare on this instance reads fresh data instead
            // of the previous session's exports.
            exportCache.Clear();
            parseCache.Clear();
            // Runs before the trackers are cleared, since LogTimingResults reads them.
            LogTimingResults();
            timingTrackers.Clear();
            // Logs out only when both ids are set; Logout itself needs only parentSessionId.
            if (IsValidSessionIds())
            {
                Logout();
            }
        }

        private TimingTracker GetTimingTracker(string name)
        {
            // One tracker per name, created on first use; concurrent callers with the same name
            // get the same tracker.
            return timingTrackers.GetOrAdd(name, _ => new TimingTracker());
        }

        public void Login()
        {
            // Order matters: Validate posts the credentials and stores the cookies that StartTools
            // then sends. Each step can set sessionId or parentSessionId, whichever reply carries
            // them.
            Validate();
            StartTools();
        }

        public void Logout()
        {
            if (!String.IsNullOrEmpty(parentSessionId))
            {
                // The ids are cleared before the request, so the connector counts as logged out
                // even if the call fails. Cookies stay in cookieContainer and are still sent. An
                // HTTP error status is ignored; any other WebException propagates.
                try
                {
                    logger.InfoFormat("Logging out of session {0} for server {1}", parentSessionId, ServerAddress);
                    var uri = new Uri(baseAddress, "/uwi/uwi_LogOut.asp?logoutParentSessionId=" + Uri.EscapeDataString(parentSessionId));
                    parentSessionId = null;
                    sessionId = null;
                    using (var wc = new WebClient())
                    {
                        AddCookies(wc);
                        wc.DownloadString(uri);
                    }
                }
                catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError)
                {

                }
            }
        }

        public SysToolResult SysToolPoll()
        {
            // Returns null when either id is missing or the server answers with an HTTP error
            // status; CheckLogin treats null as an invalid session.
            if (!IsValidSessionIds()) return null;
            //Note: NameValueCollection as the parameter and return uses the setter UploadValues, which URL encodes the params and values instead of just appending a string. 
            NameValueCollection p = new NameValueCollection { { "SessionID", sessionId }, { "ParentSessionID", parentSessionId } };
            try
            {
                var result = PostForm("/uwi/uwi_SysToolPoller.asp", p);
                // The reply is parsed as JSON; a body that is not JSON throws here and is not
                // caught.
                return JObject.Parse(result).ToObject<SysToolResult>();
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError)
            {
                return null;
            }
        }

        void AddCookies(WebClient wc)
        {
            var cookieBuilder = new StringBuilder();

            // Locked against ParseCookies, which can replace values while a request is being
            // built.
            lock (cookieLock)
            {
                foreach (var c in cookieContainer)
                {
                    // Values are appended unencoded; cookies a=1 and b=2 give the header a=1;b=2;.
                    cookieBuilder.Append(c.Key + @"=" + c.Value + @";");
                }
            }

            wc.Headers.Add(HttpRequestHeader.Cookie, cookieBuilder.ToString());
        }

        bool IsValidSessionIds()
        {
            return !String.IsNullOrEmpty(sessionId) && !String.IsNullOrEmpty(parentSessionId);
        }

        public override bool TestConnection()
        {
            // Returns true or throws; CheckLogin raises TimeoutException once retries run out, and
            // login requests can throw WebException.
            CheckLogin();
            return true;
        }

        public void CheckLogin()
        {
            lock (sessionLock)
            {
                using (GetTimingTracker("Login Check").Track())
                {
                    var connected = true;
                    int retriesMade = 0;
                    while (connected)
                    {
                        // Example with maxRetries 1: the first bad poll sleeps 300 s and logs in
                        // again (retriesMade becomes 1), a second bad poll sleeps 600 s
                        // (retriesMade becomes 2), and the next pass throws.
                        if (retriesMade > maxRetries)
                        {
                            throw new TimeoutException("Too many retries for login check to server " + ServerAddress);
                        }
                        if (!IsValidSessionIds())
                        {
                            Login();
                        }
                        SysToolResult poll = SysToolPoll();
                        // A reply without a Session object counts as valid; only a null poll or a
                        // session reporting either id invalid triggers a retry.
                        if (poll == null || (poll.Session != null && (!poll.Session.ParentSessionValid || !poll.Session.SessionValid)))
                        {
                            logger.WarnFormat("Session invalid, retrying login in {0} seconds.  Retry Count {1}", ((retriesMade + 1) * Math.Round((double)retryWaitLengthMS / 1000)).ToString(), retriesMade.ToString());
                            Logout();
                            // Blocks while holding sessionLock, so other threads calling
                            // CheckLogin wait out the whole delay as well.
                            Thread.Sleep((retriesMade + 1) * retryWaitLengthMS);
                            Login();
                            retriesMade++;
                        }
                        else
                        {
                            connected = false;
                        }
                    }
                }
            }
        }

        private void Validate()
        {
            // Posts the user name and password as form fields and reads the cookies from the
            // reply.
            var pData = new NameValueCollection { { "hiddenUid", Username }, { "hiddenPwd", Password } };
            var content = PostForm("esm_validate.asp", pData);
            ParseCookies(content);
        }

        private void StartTools()
        {
            using (var wc = new WebClient())
            {
                AddCookies(wc);
                // Needs the cookies from Validate; its reply may set further cookies, including
                // the session ids.
                var content = wc.DownloadString(new Uri(baseAddress, @"esm_startTools.asp?roleId=2&sessionMd=0"));
                ParseCookies(content);
            }
        }

        void ParseCookies(string content)
        {
            lock (cookieLock)
            {
                // A login error is only logged; no exception is thrown, so a failed login shows up
                // later as missing session ids.
                if (loginErrorRegexp.IsMatch(content))
                {
                    var error = @"[" + ServerAddress + @"] Login Error: " + loginErrorRegexp.Match(content).ToString();
                    logger.Error(error);
                }
                // Replace serves only as a match iterator: the callback stores every cookie
                // assignment found and the rewritten string is thrown away.
                cookieRegexp.Replace(content, m =>
                {
                    var key = m.Groups[1].Value;
                    var value = m.Groups[2].Value;

                    if (!cookieContainer.ContainsKey(key))
                    {
                        cookieContainer.Add(key, value);
                    }
                    else
                    {
                        cookieContainer[key] = value;
                    }

                    // Compared case-sensitively, so only these exact lowercase names update the
                    // session ids; all names are still kept in cookieContainer.
                    if (key == "parentsessionid")
                    {
                        parentSessionId = value;
                    }
                    else if (key == "sessionid")
                    {
                        sessionId = value;
                    }

                    return "";
                });
            }
        }

        private string PostForm(string path, NameValueCollection values)
        {
            var responseString = "";
            using (var wc = new WebClientEx())
            {
                AddCookies(wc);
                var uri = new Uri(baseAddress, path);
                // The server builds exports during the POST, so posts get a 5-minute limit instead
                // of the default request timeout.
                wc.Timeout = TimeSpan.FromMinutes(5);
                wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                var response = wc.UploadValues(uri, "POST", values);
                // The reply bytes are always decoded as UTF-8, whatever charset the server
                // declares.
                responseString = Encoding.UTF8.GetString(response);
            }
            return responseString;

        }

        private string GetForm(string path)
        {
            var responseString = "";
            using (var wc = new WebClient())
            {
                AddCookies(wc);
                var uri = new Uri(baseAddress, path);
                // Uses a plain WebClient, so the default request timeout applies rather than
                // PostForm's five minutes.
                var response = wc.DownloadData(uri);
                responseString = Encoding.UTF8.GetString(response);
            }
            return responseString;
        }

        public string GetAboutConfig()
        {
            using (GetTimingTracker("About").Track())
            {
                // Not cached: each call reads the about page again.
                return ExportAboutData();
            }
        }

        public string GetNetworkElementConfig()
        {
            using (GetTimingTracker("Network Elements").Track())
            {
                // Every getter below follows this pattern: a tracker named for the data, then
                // ExportData with a fixed view name passed to the server unchanged. A cached
                // export returns at once but is still timed.
                return ExportData("Network Element Assignment");
            }
        }
        public string GetSystemOptionsConfig()
        {
            using (GetTimingTracker("System Options").Track())
            {
                return ExportData("System Options Assignment");
            }
        }
        public string GetSMDROptionsConfig()
        {
            using (GetTimingTracker("SMDR Options").Track())
            {
                return ExportData("SMDR Options Assignment");
            }
        }

        public string GetLicenseConfig()
        {
            using (GetTimingTracker("Licenses").Track())
            {
                return ExportData("License and Option Selection");
            }
        }

        public string GetAcdPaths()
        {
            using (GetTimingTracker("ACD Paths").Track())
            {
                // This one export serves both LoadAcdPaths and LoadPathOptions.
                return ExportData("Path Assignment~GDM");
            }
        }

        public string GetUserConfig()
        {
            using (GetTimingTracker("Users").Track())
            {
                return ExportData("User Configuration~GDM");
            }
        }

        public string GetAgentIds()
        {
            using (GetTimingTracker("Agent ID").Track())
            {
                return ExportData("Agent ID Assignment~GDM");
            }
        }

        public string GetIPConsoles()
        {
            using (GetTimingTracker("IP Console").Track())
            {
                return ExportData("IP Console Configuration~GDM");
            }
        }

        public string GetConsoleSoftkeys()
        {
            using (GetTimingTracker("Attendant Softkey").Track())
            {
                return ExportData("Attendant Softkey Assignment~GDM");
            }
        }


        public string GetSkillGroups()
        {
            using (GetTimingTracker("Agent Skill Group").Track())
            {
                return ExportData("Agent Skill Group Assignment~GDM");
            }
        }

        public string GetExpressGroups()
        {
            using (GetTimingTracker("ACD Express Group").Track())
            {
                return ExportData("ACD Express Group Assignment~GDM");
            }
        }

        public string GetHuntGroups()
        {
            using (GetTimingTracker("Hunt Group").Track())
            {
                return ExportData("Hunt Group Assignment~GDM");
            }
        }

        public string GetRingGroups()
        {
            using (GetTimingTracker("Ring Group").Track())
            {
                return ExportData("Ring Group Assignment~GDM");
            }
        }

        public string GetPickupGroups()
        {
            using (GetTimingTracker("Pickup Group").Track())
            {
                return ExportData("Pickup Group Assignment");
            }
        }

        public string GetTrunks()
        {
            using (GetTimingTracker("Trunk Service").Track())
            {
                return ExportData("Trunk Service Assignment");
            }
        }

        public string GetTrunkGroups()
        {
            using (GetTimingTracker("Trunk Group").Track())
            {
                return ExportData("IP/XNET Trunk Group Assignment");
            }
        }

        public string GetTrunkProfiles()
        {
            using (GetTimingTracker("Trunk Profile").Track())
            {
                return ExportData("IP/XNET Trunk Profile Assignment");
            }
        }

        public string GetDirectoryAssignment()
        {
            using (GetTimingTracker("Telephone Directory").Track())
            {
                return ExportData("Telephone Directory Assignment~GDM");
            }
        }

        public string GetDIDs()
        {
            using (GetTimingTracker("DID Service").Track())
            {
                return ExportData("Direct Inward Dialing Service");
            }
        }

        public string GetCallFowardingProfiles()
        {
            using (GetTimingTracker("Call Forwarding Profile").Track())
            {
                return ExportData("Call Forwarding Profile");
            }
        }

        public string GetCallReroutingEntries()
        {
            using (GetTimingTracker("Call Rerouting").Track())
            {
                return ExportData("Call Rerouting Assignment");
            }
        }

        public string GetCallReroutingAlwaysAltsEntries()
        {
            using (GetTimingTracker("Call Rerouting Always Alt").Track())
            {
                return ExportData("Call Rerouting Always Alternative Assignment");
            }
        }

        public string GetCallReroutingFirstAltsEntries()
        {
            using (GetTimingTracker("Call Rerouting First Alt").Track())
            {
                return ExportData("Call Rerouting First Alternative Assignment");
            }
        }

        public string GetCallReroutingSecondAltsEntries()
        {
            using (GetTimingTracker("Call Rerouting Second Alt").Track())
            {
                return ExportData("Call Rerouting Second Alternative Assignment");
            }
        }

        public string GetUserRoles()
        {
            using (GetTimingTracker("User Roles").Track())
            {
                return ExportData("User Roles");
            }
        }

        public string GetZones()
        {
            using (GetTimingTracker("Zone").Track())
            {
                return ExportData("Zone Assignment");
            }
        }

        public string GetClassOfService()
        {
            using (GetTimingTracker("COS Options").Track())
            {
                return ExportData("Class of Service Options Assignment");
            }
        }

        private string ExportData(string dataView)
        {
            // A cached or preloaded entry returns without checking the login.
            if (exportCache.ContainsKey(dataView))
            {
                return exportCache[dataView];
            }
            // Called outside the try block, so a login TimeoutException reaches the caller
            // unwrapped.
            CheckLogin();

            // The view name goes in FunctionArgs; the other fields are fixed values sent on every
            // export request.
            var data = new NameValueCollection
            {
                { "SessionID", sessionId },
                { "ApplicationID", @"GenericForms" },
                { "FunctionID", @"FI_Read" },
                { "FunctionArgs", dataView },
                { "ActionID", @"Action_ID_Export_Exec" },
                { "ActionArgs", @"range=0|pagesVal=undefined|type=0" },
                { "ActionKey", @"" }
            };

            var uri = @"/uwi/pe/uwi_DoPEAction.asp";

            try
            {
                var result = PostForm(uri, data);

                // The server replies with script that names the export file instead of the file
                // itself, so a reply without that call means the export failed.
                var match = exportPathRegex.Match(result);
                if (!match.Success)
                {
                    throw new InvalidOperationException("Export path not in result body");
                }
                var exportPath = match.Groups[1].Value;
                // The downloaded file, not the script reply, is what gets cached and returned.
                exportCache[dataView] = DownloadFile(exportPath);
                
            }
            catch (Exception e)
            {
                // Every failure inside the try, including the missing-path case and WebExceptions,
                // is rethrown as a TimeoutException carrying the server address and the original
                // as InnerException.
                throw new TimeoutException("Exception in ExportData(). Server Address is: <"+ ServerAddress +">", e);
            }
            
            return exportCache[dataView];
        }
        private string ExportAboutData()
        {
            // Checks the login first, then returns the page body as text; GetAboutInfo parses it
            // as JSON.
            CheckLogin();
            return GetForm("/uwi/uwi_AboutESM.asp");
        }

        private string DownloadFile(string exportPath)
        {
            // Sends the session cookies and returns the whole file as a string; exceptions from
            // the download reach ExportData.
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            WebClient wc = new WebClient();
            AddCookies(wc);
            wc.DownloadStringCompleted += (sender, ev) =>
            {
                try
                {
                    tcs.SetResult(ev.Result);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
                finally
                {
                    wc.Dispose();
                }
            };
            // The completion handler fires only for asynchronous downloads, so the client is
            // disposed here.
            using (wc) return wc.DownloadString(new Uri(baseAddress, exportPath));
        }

        private static string[] ParseCSV(string csv)
        {
            // Splits only on commas followed by an even number of quotes before the end of the
            // line, so commas inside quoted fields stay: a,"b,c",d gives a, "b,c" and d.
            var r = new Regex(@",(?=(?:[^""]*""[^""]*"")*(?![^""]*""))");
            var fields = r.Split(csv);
            for (var i = 0; i < fields.Length; i++)
            {
                // Only leading and trailing spaces and quotes are removed; quotes inside a field
                // stay as they are.
                fields[i] = fields[i].Trim(new[] { ' ', '"' });
            }
            return fields;
        }

        public List<string[]> ParseTable(string parseData, string tableTitle, List<string> columnNames)
        {
            // Uses this instance's parseCache, which Cleanup clears.
            return ParseTable(parseData, tableTitle, columnNames, parseCache);
        }

        public static List<string[]> ParseTable(string parseData, string tableTitle, List<string> columnNames, ConcurrentDictionary<string,List<string[]>> parseCache)
        {
            // The key leaves out parseData, so a second call with the same title and columns
            // returns the first result even for different text. Tables Users with columns Name,
            // Ext give the key Users_NameExt.
            var cacheTitle = tableTitle + "_" + string.Join(String.Empty, columnNames);
            if (parseCache.TryGetValue(cacheTitle, out List<string[]> cachedResult))
            {
                return cachedResult;
            }
            // The list is cached only once the whole table is parsed, so no caller gets it partly
            // filled, and nothing is cached when parsing throws.
            cachedResult = new List<string[]>();

            var columnCount = columnNames.Count;
            // CR LF line ends are taken as LF, so no '\r' stays on a line's last field.
            var lines = parseData.Replace("\r\n", "\n").Split(new[] { '\n' });
            var parsed = 0;

            foreach (var l in lines)
            {
                // The first line that, after leading white space, starts with the title wins; it
                // is a prefix match and case-sensitive.
                if (l.TrimStart(new char[] { }).StartsWith(tableTitle)) break;
                parsed++;
            }

            // The header row is two lines after the title, so the line between is skipped: a title
            // at index 3 gives a header at index 5. If the title is missing, parsed becomes
            // lines.Length + 2 and the check below throws.
            parsed += 2;
            // The exception message includes the whole input text.
            if (parsed >= lines.Length)
            {
                throw new FormatException(@"Invalid table document for " + tableTitle + @": " + parseData);
            }

            var columnIndicies = new int[columnCount];
            var headerValues = ParseCSV(lines[parsed]).ToList();
            for (var col = 0; col < columnCount; col++)
            {
                // Column names must match a header field exactly; a missing name gets index -1,
                // leaving that position null in every row.
                columnIndicies[col] = headerValues.IndexOf(columnNames[col]);
            }

            parsed++;
            if (parsed < lines.Length)
            {
                for (; parsed < lines.Length; parsed++)
                {
                    // An empty line ends the table.
                    if (string.IsNullOrEmpty(lines[parsed]) || lines[parsed] == "\n") break;
                    // Reached only after the header, so a title line with nothing after it returns
                    // an empty list.
                    var row = ParseCSV(lines[parsed]);
                    // A row with fewer fields than the header ends the table; rows with more
                    // fields are kept.
                    if (row.Count() < headerValues.Count) break;
                    var vals = new string[columnCount];
                    for (var col = 0; col < columnCount; col++)
                    {
                        var index = columnIndicies[col];
                        // Example: header Name,Number,Type with columns Type, Name gives indices
                        // 2, 0, so the row x,100,y becomes y, x.
                        if (index >= 0 && index < row.Length)
                        {
                            vals[col] = row[index];
                        }
                    }
                    cachedResult.Add(vals);
                } 
            }
            // Stored only after a full parse; a racing thread may parse the same table and
            // overwrite the entry with an equal list.
            parseCache[cacheTitle] = cachedResult;
            return cachedResult;
        }

        public static List<string[]> ParseXML(string parseData, List<string> fieldNames)
        {
            var pool = new List<string[]>();

            // With no resolver, no external resources are fetched while the document loads.
            var doc = new XmlDocument() { XmlResolver = null };
            doc.LoadXml(parseData);

            // Without this node the method returns an empty list.
            var fd = doc.SelectSingleNode("/MDML/MetaData/ViewDesc/FieldDescList");
            if (fd != null)
            {
                var fieldIds = new int[fieldNames.Count];

                foreach (XmlNode n in fd.ChildNodes)
                {
                    var nameAttribute = n.Attributes["fieldName"];
                    if (nameAttribute != null)
                    {
                        var fieldIndex = fieldNames.IndexOf(nameAttribute.Value);

                        if (fieldIndex != -1)
                        {
                            // int.Parse throws on a non-numeric fieldId. Names with no matching
                            // descriptor keep id 0 and are looked up with that id below.
                            fieldIds[fieldIndex] = int.Parse(n.Attributes["fieldId"].Value);
                        }
                    }
                }

                if (String.IsNullOrEmpty(doc.SelectSingleNode("/MDML/DBData").InnerXml))
                {//we have a meta data request.
                    var vals = new string[fieldNames.Count];
                    for (var i = 0; i < fieldIds.Length; i++)
                    {
                        var id = fieldIds[i];
                        // Searches the whole document and takes the first Field with that id; with
                        // no match the value stays null.
                        var qs = String.Format("//Field[@fieldId='{0}']", id);
                        var node = doc.SelectSingleNode(qs);
                        if (node != null)
                        {
                            vals[i] = node.InnerText;
                        }
                    }
                    pool.Add(vals);
                }
            }
            return pool;   
        }

        public void AddToExportCache(string formName, string formContent)
        {
            // Overwrites any entry; ExportData then returns this content for that view name
            // without logging in or downloading.
            exportCache[formName] = formContent;
        }

        protected override AboutConfig GetAboutInfo()
        {
            // Reads and deserializes the about page inside the lock; missing JSON properties leave
            // their AboutConfig values at their defaults.
            lock (aboutLock)
            {
                var aboutData = JsonConvert.DeserializeObject<AboutModel>(GetAboutConfig());
                return new AboutConfig
                {
                    NodeId = NodeId,
                    Id = ServerAddress,
                    SoftwareVersion = aboutData.SoftwareVersion,
                    InactiveSoftwareVersion = aboutData.SoftwareVersionInactive,
                    ReleaseLevel = aboutData.ReleaseLevel,
                    PlatformType = aboutData.platformType,
                    PlatformDetails = aboutData.PlatformDetails
                };
            }
        }

        protected override List<string[]> LoadNetworkElementConfig(List<string> columnNames)
        {
            var rawData = GetNetworkElementConfig();
            // Every Load override follows this pattern: fetch the export, which may come from
            // exportCache, then parse the named table from it. The table title often differs from
            // the view name.
            return this.ParseTable(rawData, "Network Elements", columnNames);
        }

        protected override List<string[]> LoadSystemOptions(List<string> columnNames)
        {
            var rawData = GetSystemOptionsConfig();
            return this.ParseTable(rawData, "System Options", columnNames);
        }

        protected override List<string[]> LoadSmdrOptions(List<string> columnNames)
        {
            var rawData = GetSMDROptionsConfig();
            return this.ParseTable(rawData, "SMDR Options", columnNames);
        }

        protected override List<string[]> LoadLicenseInfo(List<string> columnNames)
        {
            var rawData = GetLicenseConfig();
            var parsed = this.ParseTable(rawData, "License and Option Selection", columnNames);
            return parsed;
        }

        protected override List<string[]> LoadUserConfig(List<string> columnNames)
        {
            var rawData = GetUserConfig();
            // The export is requested as User Configuration but the table inside is titled User
            // and Services Configuration.
            return this.ParseTable(rawData, "User and Services Configuration", columnNames);
        }

        protected override List<string[]> LoadDirectoryAssignment(List<string> columnNames)
        {
            var rawData = GetDirectoryAssignment();
            return this.ParseTable(rawData, "Telephone Directory", columnNames);
        }

        protected override List<string[]> LoadDIDs(List<string> columnNames)
        {
            var rawData = GetDIDs();
            return this.ParseTable(rawData, "Direct Inward Dialing Service", columnNames);
        }

        protected override List<string[]> LoadCallForwardingProfiles(List<string> columnNames)
        {
            var rawData = GetCallFowardingProfiles();
            return this.ParseTable(rawData, "Call Forwarding Profile", columnNames);
        }

        protected override List<string[]> LoadAgentList(List<string> columnNames)
        {
            var rawData = GetAgentIds();
            return this.ParseTable(rawData, "ACD Agent IDs", columnNames);
        }

        protected override List<string[]> LoadTrunks(List<string> columnNames)
        {
            var rawData = GetTrunks();
            return this.ParseTable(rawData, "Trunk Attributes", columnNames);
        }

        protected override List<string[]> LoadTrunkGroups(List<string> columnNames)
        {
            var rawData = GetTrunkGroups();
            return this.ParseTable(rawData, "IP/XNET Trunk Groups", columnNames);
        }

        protected override List<string[]> LoadTrunkProfiles(List<string> columnNames)
        {
            var rawData = GetTrunkProfiles();
            return this.ParseTable(rawData, "IP/XNET Trunk Profiles", columnNames);
        }

        protected override List<string[]> LoadAcdPaths(List<string> columnNames)
        {
            var rawData = GetAcdPaths();
            return this.ParseTable(rawData, "ACD Paths", columnNames);
        }

        protected override List<string[]> LoadPathOptions(List<string> columnNames)
        {
            var rawData = GetAcdPaths();
            // Reads a second table from the same ACD paths export as LoadAcdPaths, so only one
            // download is made.
            return this.ParseTable(rawData, "Path Options", columnNames);
        }

        protected override List<string[]> LoadSkillGroups(List<string> columnNames)
        {
            var rawData = GetSkillGroups();
            return this.ParseTable(rawData, "ACD Agent Skill Groups", columnNames);
        }

        protected override List<string[]> LoadExpressGroups(List<string> columnNames)
        {
            var rawData = GetExpressGroups();
            return this.ParseTable(rawData, "ACD Express Groups", columnNames);
        }

        protected override List<string[]> LoadHuntGroups(List<string> columnNames)
        {
            var rawData = GetHuntGroups();
            return this.ParseTable(rawData, "Hunt Groups", columnNames);
        }

        protected override List<string[]> LoadRingGroups(List<string> columnNames)
        {
            var rawData = GetRingGroups();
            return this.ParseTable(rawData, "Ring Groups", columnNames);
        }

        protected override List<string[]> LoadPickupGroups(List<string> columnNames)
        {
            var rawData = GetPickupGroups();
            return this.ParseTable(rawData, "Pickup Groups", columnNames);
        }

        protected override List<string[]> LoadIPConsoles(List<string> columnNames)
        {
            var rawData = GetIPConsoles();
            return this.ParseTable(rawData, "IP Consoles", columnNames);
        }

        protected override List<string[]> LoadConsoleSoftkeys(List<string> columnNames)
        {
            var rawData = GetConsoleSoftkeys();
            return this.ParseTable(rawData, "Console Softkeys", columnNames);
        }

        protected override List<string[]> LoadSoftkeys(List<string> columnNames)
        {
            var rawData = GetConsoleSoftkeys();
            // Shares the console softkey export with LoadConsoleSoftkeys; a line starting with
            // Console Softkeys does not start with Softkeys, so the two find different tables.
            return this.ParseTable(rawData, "Softkeys", columnNames);
        }

        protected override List<string[]> LoadSkillGroupMembers(List<string> columnNames)
        {
            var rawData = GetSkillGroups();
            // Group and member tables, here and for the express, hunt, ring and pickup groups,
            // come from the same export.
            return this.ParseTable(rawData, "ACD Agent Skill Group Members", columnNames);
        }

        protected override List<string[]> LoadExpressGroupMembers(List<string> columnNames)
        {
            var rawData = GetExpressGroups();
            return this.ParseTable(rawData, "ACD Express Group Members", columnNames);
        }

        protected override List<string[]> LoadHuntGroupMembers(List<string> columnNames)
        {
            var rawData = GetHuntGroups();
            return this.ParseTable(rawData, "Hunt Group Members", columnNames);
        }

        protected override List<string[]> LoadRingGroupMembers(List<string> columnNames)
        {
            var rawData = GetRingGroups();
            return this.ParseTable(rawData, "Ring Group Members", columnNames);
        }

        protected override List<string[]> LoadPickupGroupMembers(List<string> columnNames)
        {
            var rawData = GetPickupGroups();
            return this.ParseTable(rawData, "Pickup Group Members", columnNames);
        }

        protected override List<string[]> LoadCallReroutingEntries(List<string> columnNames)
        {
            var rawData = GetCallReroutingEntries();
            // This title is also a prefix of the alternative-table titles, but each of those is
            // read from its own export.
            return this.ParseTable(rawData, "Call Rerouting", columnNames);
        }

        protected override List<string[]> LoadCallReroutingAlwaysAltsEntries(List<string> columnNames)
        {
            var rawData = GetCallReroutingAlwaysAltsEntries();
            return this.ParseTable(rawData, "Call Rerouting Always Alternatives", columnNames);
        }

        protected override List<string[]> LoadCallReroutingFirstAltsEntries(List<string> columnNames)
        {
            var rawData = GetCallReroutingFirstAltsEntries();
            return this.ParseTable(rawData, "Call Rerouting First Alternatives", columnNames);
        }

        protected override List<string[]> LoadCallReroutingSecondAltsEntries(List<string> columnNames)
        {
            var rawData = GetCallReroutingSecondAltsEntries();
            return this.ParseTable(rawData, "Call Rerouting Second Alternatives", columnNames);
        }

        protected override List<string[]> LoadUserRoles(List<string> columnNames)
        {
            var rawData = GetUserRoles();
            return this.ParseTable(rawData, "User Roles", columnNames);
        }

        protected override List<string[]> LoadZones(List<string> columnNames)
        {
            var rawData = GetZones();
            return this.ParseTable(rawData, "Network Zones", columnNames);
        }

        protected override List<string[]> LoadClassOfService(List<string> columnNames)
        {
            var rawData = GetClassOfService();
            return this.ParseTable(rawData, "Class of Service Options", columnNames);
        }

        public void LogTimingResults()
        {
            var builder = new StringBuilder();
            // The text is built even when logging is off; each line shows the server address,
            // tracker name and the tracker's ToString value.
            foreach (var timing in timingTrackers)
            {
                builder.AppendLine($"[{ServerAddress}] {timing.Key} time: {timing.Value}");
            }
            // Written only when the static LogTimings is on and a logger was supplied.
            if (LogTimings && logger != null)
            {
                logger.Info(builder.ToString());
            }
        }
    }
}
