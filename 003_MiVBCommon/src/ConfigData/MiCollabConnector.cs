/*
 * Pulls phone-system configuration from a web administration server over HTTPS and turns its HTML
 * pages, JavaScript and text reports into config objects. Every public fetch goes through
 * LoginSession: it takes a one-slot lock, posts the login form, and then runs the request. Cookies
 * from the login are kept in a container shared by all later requests. The ICP, ICP extension,
 * line group and line lists each fetch the same system configuration report afresh and parse it
 * with regular expressions. Call flows are rebuilt by running the server's own scripts in an
 * embedded JavaScript engine.
 */
using AgentCommon;
using MiVBCommon.ConfigData.DataObjects;
using MiVBCommon.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AgentPluginCommon;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using HtmlAgilityPack;
using Jint;

namespace MiVBCommon.ConfigData
{
    /// <summary>
    /// One instance stands for one server address, which also serves as the node id stamped on
    /// every config object it returns; the interface Get methods block on the async fetches.
    /// </summary>
    public class MiCollabConnector : IConfigData, IConfigData<NodeConfig>, IConfigData<MailboxConfig>, IConfigData<ICPConfig>, IConfigMemberData<ICPExtensionConfig>, IConfigData<LineGroupConfig>, IConfigMemberData<LineConfig>
    {
        private readonly ILog logger;
        private readonly string serverAddress;
        private readonly string username;
        private readonly string password;
        /// <summary>
        /// Keeps the session cookies that the login response sets, so later requests on the same
        /// client are sent as the logged-in user.
        /// </summary>
        private readonly CookieContainer cookieContainer;
        private readonly WebRequestHandler handler;
        private readonly HttpClient client;
        /// <summary>
        /// Holds a single slot, so only one login-plus-request sequence runs at a time per
        /// connector. It is not re-entrant: calling LoginSession from inside an action passed to
        /// LoginSession would wait forever.
        /// </summary>
        private readonly SemaphoreSlim loginLock = new SemaphoreSlim(1);
        private string sessionId;

        public string NodeId { get => serverAddress; }


        /// <summary>
        /// Group 1 captures the script text between the "//startNode" marker and
        /// "gConfiguredNodesArray", with both markers left out; Singleline lets it span many lines.
        /// </summary>
        private Regex CallFlowJSRegex = new Regex("//startNode(.*)gConfiguredNodesArray", RegexOptions.Singleline);
        /// <summary>
        /// Group 1 captures the still-escaped string literal assigned to s0 in the report call's
        /// JavaScript response.
        /// </summary>
        private Regex SystemConfigJSRegex = new Regex("var s0=\"(.*)\";");

        public MiCollabConnector(string address, string username, string password, ILog logger)
        {
            serverAddress = address;
            this.username = username;
            this.password = password;
            this.logger = logger;

            // The handler, cookie container and client are built once and reused, so every request
            // shares one connection pool and one cookie jar.
            cookieContainer = new CookieContainer();
            handler = new WebRequestHandler();
            handler.CookieContainer = cookieContainer;
            client = new HttpClient(handler);
        }

        public void Prepare()
        {
        }
        public void Cleanup()
        {
        }

        public string ServerAddress { get => serverAddress; }

        public string GetBaseAddressString()
        {
            return "https://" + serverAddress + "/";
        }

        public Uri GetBaseAddress()
        {
            return new Uri(GetBaseAddressString());
        }

        private async Task<string> PostRequestAsync(string path)
        {
            return await RequestAsync(path, HttpMethod.Post, null).ConfigureAwait(false);
        }

        private async Task<string> PostRequestAsync(string path, Dictionary<string, string> values)
        {
            return await RequestAsync(path, HttpMethod.Post, new FormUrlEncodedContent(values)).ConfigureAwait(false);
        }

        /// <summary>
        /// Values are form-url-encoded into the query string. For example, {"mode","a b"} becomes
        /// "?mode=a+b".
        /// </summary>
        private async Task<string> GetRequestAsync(string path, Dictionary<string, string> values)
        {
            var paramString = await ParamsToStringAsync(values).ConfigureAwait(false);
            return await RequestAsync(path + "?" + paramString, HttpMethod.Get, null).ConfigureAwait(false);
        }

        /// <summary>
        /// The body is returned whatever the HTTP status is. Any exception, whether from building
        /// the Uri, sending or reading, is logged with the method and path, and null is returned in
        /// place of a result. Callers must therefore treat null as a failed request.
        /// </summary>
        private async Task<string> RequestAsync(string path, HttpMethod method, HttpContent content)
        {
            try
            {
                var uri = new Uri(GetBaseAddress(), path);
                using (HttpRequestMessage request = new HttpRequestMessage(method, uri))
                {
                    if (content != null)
                    {
                        request.Content = content;
                    }
                    var response = await client.SendAsync(request).ConfigureAwait(false);
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Exception during http request: [{0}]{1} {2}", method.Method, path, e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Reuses the form encoder only to produce the encoded "key=value&amp;..." string, then
        /// disposes of it.
        /// </summary>
        private static async Task<string> ParamsToStringAsync(Dictionary<string, string> urlParams)
        {
            using (var content = new FormUrlEncodedContent(urlParams))
            {
                return await content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the basic login form. A successful login is judged only by the absence of a thrown
        /// exception. The response body is not inspected.
        /// </summary>
        private async Task LoginAsync()
        {
            var loginData = new Dictionary<string, string>()
            {
                { "subAction", "basicLogin" },
                { "username", username },
                { "password", password },
            };

            try
            {
                await PostRequestAsync("/npm-admin/login.do", loginData).ConfigureAwait(false);
            }
            catch (System.Net.WebException e) //note this exception indicates that were authenticated.
            {
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    return;
                }
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Logs in again before every action instead of reusing an earlier session, which costs one
        /// extra round trip per call. The lock is released in finally, so a throwing login or
        /// action does not leave later callers blocked.
        /// </summary>
        public async Task<T> LoginSession<T>(Func<Task<T>> action)
        {
            await loginLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await LoginAsync().ConfigureAwait(false);
                return await action.Invoke().ConfigureAwait(false);
            }
            finally
            {
                loginLock.Release();
            }
        }

        #region IConfigData
        /// <summary>
        /// Always returns exactly one node, whose NodeId and Id are both the server address.
        /// </summary>
        List<NodeConfig> IConfigData<NodeConfig>.Get()
        {
            var nodes = new List<NodeConfig>();
            var node = new NodeConfig
            {
                NodeId = NodeId,
                Id = NodeId
            };
            if (node != null)
            {
                nodes.Add(node);
            }
            return nodes;
        }
        #endregion

        #region Callflows
        /// <summary>
        /// Returns null when the call flow page can't be fetched or lacks the start-node script
        /// block. Otherwise it returns a Callflow whose Nodes map is keyed by each node's nodeID.
        /// </summary>
        public async Task<Callflow> GetCallFlow(string id, CallflowType type)
        {
            return await LoginSession(async () =>
            {
                Callflow callFlow = null;
                var callFlowData = new Dictionary<string, string>()
                {
                    { "callFlowNumber", id },
                    { "mode", Callflow.TypeToString(type)}
                };
                var response = await GetRequestAsync("/npm-admin/gotoCallDirectorCallFlow.do", callFlowData).ConfigureAwait(false);

                // A failed request gives null, which matches nothing.
                var match = CallFlowJSRegex.Match(response ?? string.Empty);
                if (match != null && match.Success)
                {
                    // The two helper scripts are fetched with the same query values as the call
                    // flow page.
                    var hashScript = await GetRequestAsync("/npm-pwg/js/jsHashtable.js", callFlowData).ConfigureAwait(false);
                    var configDefaults = await GetRequestAsync("/npm-pwg/js/ivr_xml_defaults.js", callFlowData).ConfigureAwait(false);
                    var configScript = match.Groups[1].Value;
                    var engine = new Engine();
                    // Execution order matters. The helper scripts run first, so that the extracted
                    // script and the final values() call run against what they define. If
                    // gNodesHashtable is still undefined at that point, the engine throws.
                    engine.Execute(hashScript);
                    engine.Execute(configDefaults);
                    engine.Execute(configScript);
                    engine.Execute("var gNodesValues = gNodesHashtable.values()");

                    dynamic nodesValues = engine.GetValue("gNodesValues").ToObject();
                    string firstNode = engine.GetValue("gStartNode").AsString();

                    callFlow = new Callflow();
                    callFlow.Id = id;
                    callFlow.NodeId = NodeId;
                    callFlow.Type = type;
                    callFlow.FirstNode = firstNode;
                    callFlow.Nodes = new Dictionary<string, Node>();

                    // A later node with a nodeID already seen replaces the earlier entry.
                    foreach (dynamic node in nodesValues)
                    {
                        callFlow.Nodes[node.nodeID] = new Node(node);
                    }
                }

                return callFlow;
            }).ConfigureAwait(false);
        }
        #endregion

        #region Mailboxes
        /// <summary>
        /// Blocks on the async fetch and skips the per-mailbox detail requests.
        /// </summary>
        List<MailboxConfig> IConfigData<MailboxConfig>.Get()
        {
            return GetMailboxes(false).Result;
        }

        public async Task<List<MailboxConfig>> GetMailboxes(bool getAdditional)
        {
            var mailboxes = await LoginSession(async () =>
            {
                // Asks for up to 1000 items on one page. Only that single page is read, so
                // mailboxes beyond it are not returned.
                var mailboxData = new Dictionary<string, string>()
                {
                    { "subAction", "basicSearch" },
                    { "searchMode", "basic" },
                    { "basicNumberOfItemsPerPage", "1000" },
                };
                var searchMailboxes = await GetRequestAsync("/npm-admin/searchMailboxes.do", mailboxData).ConfigureAwait(false);
                return GetMailboxes(NodeId, searchMailboxes);
            }).ConfigureAwait(false);
            // Additional details cost one more login and request per mailbox, done one after
            // another, each in its own session once the search's has ended.
            if (getAdditional)
            {
                foreach (var mailbox in mailboxes)
                {
                    await GetMailboxInfo(mailbox);
                }
            }

            return mailboxes;

        }

        private static Regex nameRegex = new Regex(@"(\S+)[\s]+[<]");

        /// <summary>
        /// Each table row holding an input named "mailbox_..." yields one mailbox. The input's
        /// value becomes the Id, and the row's cells with id "name" and "extension" supply the
        /// text. Both cells must be present in each matched row, because their text is read
        /// directly. Null or markup without such rows gives an empty list.
        /// </summary>
        public static List<MailboxConfig> GetMailboxes(string nodeId, string data)
        {
            List<MailboxConfig> mailboxes = new List<MailboxConfig>();

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(data);
            var mailboxItems = doc.DocumentNode.SelectNodes("//tr/td/input[starts-with(@name, 'mailbox_')]"); //any row with a checkbox
            if (mailboxItems != null)
            {
                foreach (var mailboxItem in mailboxItems)
                {
                    var id = mailboxItem.Attributes["value"]?.Value;
                    // Input to td to tr: the checkbox sits directly inside a cell of the row.
                    var tr = mailboxItem.ParentNode.ParentNode;
                    var name = tr.SelectSingleNode("td[@id='name']");
                    var extension = tr.SelectSingleNode("td[@id='extension']");

                    string mailboxName = name.InnerText.Trim();
                    // A literal &nbsp; left in the text after trimming is removed from the name.
                    mailboxName = mailboxName.Replace("&nbsp;", string.Empty);
                    string extensionString = extension.InnerText.Trim();

                    mailboxes.Add(new MailboxConfig()
                    {
                        NodeId = nodeId,
                        LocalOnly = true,
                        Id = id,
                        Name = mailboxName,
                        Extension = extensionString,
                    });
                }
            }

            return mailboxes;
        }

        /// <summary>
        /// Fills AttendantExtension in place on the given object and returns that same object. If
        /// the page fails to load or has no attendantExtension input, the field is set to null.
        /// </summary>
        public async Task<MailboxConfig> GetMailboxInfo(MailboxConfig mailbox)
        {
            return await LoginSession(async () =>
            {
                var mailboxData = new Dictionary<string, string>()
                {
                    { "subAction", "load" },
                    { "mode", "edit" },
                    { "multipleMode", "single" },
                    { "advancedMode", "basic" },
                    { "mailboxNumber", mailbox.Id },
                };
                var editMailbox = await GetRequestAsync("/npm-admin/editMailbox.do", mailboxData).ConfigureAwait(false);
                HtmlDocument doc = new HtmlDocument();
                doc.LoadHtml(editMailbox ?? string.Empty);
                var attendantExtension = doc.DocumentNode.SelectSingleNode("//input[@name='attendantExtension']");
                mailbox.AttendantExtension = attendantExtension?.GetAttributeValue("value", null);

                return mailbox;
            }).ConfigureAwait(false);
        }
        #endregion

        #region ICPs
        /// <summary>
        /// Blocks on the async fetch, which logs in and downloads the whole report.
        /// </summary>
        List<ICPConfig> IConfigData<ICPConfig>.Get()
        {
            return GetICPList().Result;
        }

        public async Task<List<ICPConfig>> GetICPList()
        {
            var report = await GetSystemConfigReport().ConfigureAwait(false);
            return ParseICPList(NodeId, report);
        }

        /// <summary>
        /// Each match runs from "ICP # " up to, but not including, the next "ICP #" or "END", so
        /// every ICP's section is parsed on its own.
        /// </summary>
        private static Regex ICPListRegex = new Regex(@"(ICP # ((?!ICP\s#|END).)+)", RegexOptions.Singleline);
        /// <summary>
        /// Matches a single digit followed by a line end, so a section headed "ICP # 12" gives no
        /// id and is skipped.
        /// </summary>
        private static Regex ICPIdRegex = new Regex(@"ICP # (?<id>\d)\r?\n");
        private static Regex ICPNameRegex = new Regex(@"ICP Name: (?<name>[^\r\n]+)\r?\n");
        private static Regex ICPAddressRegex = new Regex(@"IP Address: (?<address>[^\r\n]+)\r?\n");

        public static List<ICPConfig> ParseICPList(string nodeId, string report)
        {
            List<ICPConfig> icps = new List<ICPConfig>();
            if (report == null)
            {
                return icps;
            }

            var icpMatches = ICPListRegex.Matches(report);
            for (int i = 0; i < icpMatches.Count; i++)
            {
                var idMatch = ICPIdRegex.Match(icpMatches[i].Value);
                if (idMatch.Success)
                {
                    ICPConfig icp = new ICPConfig();
                    icp.NodeId = nodeId;
                    icp.LocalOnly = true;
                    icp.Id = idMatch.Groups["id"]?.Value;

                    var nameMatch = ICPNameRegex.Match(icpMatches[i].Value);
                    if (nameMatch.Success)
                    {
                        icp.Name = nameMatch.Groups["name"]?.Value;
                    }

                    var addressMatch = ICPAddressRegex.Match(icpMatches[i].Value);
                    if (addressMatch.Success)
                    {
                        icp.Address = addressMatch.Groups["address"]?.Value;
                    }

                    icps.Add(icp);
                }
            }
            return icps;
        }

        List<ICPExtensionConfig> IConfigMemberData<ICPExtensionConfig>.Get(string id)
        {
            return GetICPExtensions(id).Result;
        }

        /// <summary>
        /// Parses every ICP's extensions and then keeps those whose ICPId equals id exactly, so
        /// "02" would match nothing.
        /// </summary>
        public async Task<List<ICPExtensionConfig>> GetICPExtensions(string id)
        {
            var report = await GetSystemConfigReport().ConfigureAwait(false);
            return ParseICPExtensions(NodeId, report).Where(e => e.ICPId == id).ToList();
        }

        /// <summary>
        /// Matches any three whitespace-separated numbers after leading whitespace. For example, "
        /// 1   3   2001" gives module 1, channel 3 and ext 2001.
        /// </summary>
        private static Regex ICPExtensionListRegex = new Regex(@"[\s]+(?<module>[\d]+)[\s]+(?<channel>[\d]+)[\s]+(?<ext>[\d]+)");


        public static List<ICPExtensionConfig> ParseICPExtensions(string nodeId, string report)
        {
            List<ICPExtensionConfig> extensions = new List<ICPExtensionConfig>();
            if (report == null)
            {
                return extensions;
            }

            var icpMatches = ICPListRegex.Matches(report);
            for (int i = 0; i < icpMatches.Count; i++)
            {
                var idMatch = ICPIdRegex.Match(icpMatches[i].Value);
                if (idMatch.Success)
                {
                    string id = idMatch.Groups["id"]?.Value;

                    var extensionMatches = ICPExtensionListRegex.Matches(icpMatches[i].Value);
                    for (int j = 0; j < extensionMatches.Count; j++)
                    {
                        ICPExtensionConfig extension = new ICPExtensionConfig();
                        extension.NodeId = nodeId;
                        extension.LocalOnly = true;
                        extension.ICPId = id;
                        extension.Module = extensionMatches[j].Groups["module"]?.Value;
                        extension.Channel = extensionMatches[j].Groups["channel"]?.Value;
                        extension.Extension = extensionMatches[j].Groups["ext"]?.Value;
                        // Id is ICP:module:channel, so the example row under ICP 2 becomes
                        // "2:1:3". ParseLines builds ICPExtensionId in the same three-part shape.
                        extension.Id = id + ":" + extension.Module + ":" + extension.Channel;

                        extensions.Add(extension);
                    }
                }
            }
            return extensions;
        }
        #endregion

        List<LineGroupConfig> IConfigData<LineGroupConfig>.Get()
        {
            return GetLineGroups().Result;
        }

        public async Task<List<LineGroupConfig>> GetLineGroups()
        {
            var report = await GetSystemConfigReport().ConfigureAwait(false);
            return ParseLineGroups(NodeId, report);
        }

        /// <summary>
        /// Each match runs from "Group #" up to the first blank line (two line ends in a row), so
        /// one group's block ends at an empty line.
        /// </summary>
        static Regex GroupListRegex = new Regex(@"(Group\s#((?!\r?\n\r?\n).)+)", RegexOptions.Singleline);
        /// <summary>
        /// Takes the numeric id and the quoted name from a header such as Group #4: "Sales", giving
        /// id "4" and name "Sales".
        /// </summary>
        static Regex GroupInfoRegex = new Regex(@"Group #(?<id>\d+): ""(?<name>[^""]*)""");

        /// <summary>
        /// Null gives an empty list. Blocks whose header doesn't match are dropped. The three
        /// mailbox and extension fields are null when their "= [...]" entries are absent.
        /// </summary>
        public static List<LineGroupConfig> ParseLineGroups(string nodeId, string report)
        {
            List<LineGroupConfig> groups = new List<LineGroupConfig>();
            if (report == null)
            {
                return groups;
            }

            var groupMatches = GroupListRegex.Matches(report);
            for (int i = 0; i < groupMatches.Count; i++)
            {
                var groupMatch = GroupInfoRegex.Match(groupMatches[i].Value);
                if (groupMatch.Success)
                {
                    LineGroupConfig groupConfig = new LineGroupConfig();
                    groupConfig.NodeId = nodeId;
                    groupConfig.LocalOnly = true;
                    groupConfig.Id = groupMatch.Groups["id"]?.Value;
                    groupConfig.Name = groupMatch.Groups["name"]?.Value;

                    groupConfig.AdministratorMailbox = GetGroupProp(groupMatches[i].Value, "Administrator mbox #");
                    groupConfig.AttendentMailbox = GetGroupProp(groupMatches[i].Value, "Attendant mbox #");
                    groupConfig.SystemAttendantExtension = GetGroupProp(groupMatches[i].Value, "Attendant extension");
                    groups.Add(groupConfig);
                }
            }
            return groups;
        }

        /// <summary>
        /// propName is placed into the pattern unescaped, so its characters act as regex syntax.
        /// The value is whatever lies inside the first pair of square brackets: "Attendant
        /// extension = [1000]" gives "1000", and "[]" gives an empty string.
        /// </summary>
        public static string GetGroupProp(string groupString, string propName)
        {
            Regex groupPropRegex = new Regex(propName + " = \\[(?<value>[^\\]]*)\\]");
            var propMatch = groupPropRegex.Match(groupString);
            if (propMatch.Success)
            {
                return propMatch.Groups["value"]?.Value;
            }
            return null;
        }

        List<LineConfig> IConfigMemberData<LineConfig>.Get(string id)
        {
            return GetLines(id).Result;
        }

        /// <summary>
        /// Downloads and parses the full report, then keeps the lines whose LineGroupId equals id.
        /// </summary>
        public async Task<List<LineConfig>> GetLines(string id)
        {
            var report = await GetSystemConfigReport().ConfigureAwait(false);
            return ParseLines(NodeId, report).Where(l => l.LineGroupId == id).ToList();
        }

        static Regex ModuleInfoRegex = new Regex(@"Module (?<id>\d+): Lines ((?<line>\d+:\d+)[\s]?)+");

        public static List<LineConfig> ParseLines(string nodeId, string report)
        {
            List<LineConfig> lines = new List<LineConfig>();
            if (report == null)
            {
                return lines;
            }

            var groupMatches = GroupListRegex.Matches(report);
            for (int i = 0; i < groupMatches.Count; i++)
            {
                var groupMatch = GroupInfoRegex.Match(groupMatches[i].Value);
                if (groupMatch.Success)
                {
                    string id = groupMatch.Groups["id"]?.Value;

                    // Match returns only the first hit, so only the first Module line in each
                    // group block is turned into lines.
                    var moduleInfoMatch = ModuleInfoRegex.Match(groupMatches[i].Value);
                    if (moduleInfoMatch.Success)
                    {
                        string module = moduleInfoMatch.Groups["id"]?.Value;
                        var lineCaptures = moduleInfoMatch.Groups["line"]?.Captures;

                        for (int l = 0; l < lineCaptures.Count; l++)
                        {
                            var lineString = lineCaptures[l].Value;
                            var split = lineString.Split(':');
                            if (split.Length > 1)
                            {
                                // The first number is shifted up by one to give the ICP id.
                                // Continuing the example, "0:5" under module 2 gives ICPId "1", Id
                                // "2:0:5" and ICPExtensionId "1:2:5". int.Parse throws if that
                                // part is not numeric.
                                var icp = (int.Parse(split[0]) + 1).ToString();
                                var extension = split[1];

                                var lineConfig = new LineConfig();
                                lineConfig.Id = module + ":" + lineString;
                                lineConfig.NodeId = nodeId;
                                lineConfig.LocalOnly = true;
                                lineConfig.ICPId = icp;
                                lineConfig.LineGroupId = id;
                                lineConfig.Module = module;
                                lineConfig.ICPExtensionId = icp + ":" + module + ":" + extension;
                                lines.Add(lineConfig);
                            }
                        }
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// Returns the unescaped report text, or null if the report call fails or its response
        /// lacks the s0 literal. The parsers turn that null into empty lists.
        /// </summary>
        public async Task<string> GetSystemConfigReport()
        {
            return await LoginSession(async () =>
            {
                var reportParams = new Dictionary<string, string>()
                {
                { "subAction", "load" },
                { "reportType", "active" },
                };
                var viewsystemconfiguration = await GetRequestAsync("/npm-admin/viewSystemConfiguration.do", reportParams).ConfigureAwait(false);

                // The call id joins a random number below 10000 with the whole milliseconds since
                // the Unix epoch. For example, 42 and 1234567 give "42_1234567".
                var randomNumber = new Random().Next(10000);
                var currentTime = DateTimeProvider.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                var id = randomNumber.ToString() + "_" + Math.Floor(currentTime.TotalSeconds * 1000.0).ToString();

                // A newline-separated plain-text body naming the script, the method, the call id
                // and two string parameters for the remote method call.
                var body = "callCount=1\n" +
                            "c0-scriptName=ConfigUtils\n" +
                            "c0-methodName=GetSystemConfigReportData\n" +
                            $"c0-id={id}\n" +
                            "c0-param0=string:all\n" +
                            "c0-param1=string:active\n" +
                            "xml=true\n";
                StringContent content = new StringContent(body, Encoding.UTF8, "text/plain");
                var reportResult = await RequestAsync("/npm-admin/dwr/exec/ConfigUtils.GetSystemConfigReportData.dwr", HttpMethod.Post, content).ConfigureAwait(false);
                // A null result is replaced by an empty string, which fails the match and leads to
                // the null return.
                var match = SystemConfigJSRegex.Match(reportResult ?? string.Empty);
                if (match != null && match.Success)
                {
                    string report = match.Groups[1].Value;
                    if (!string.IsNullOrEmpty(report))
                    {
                        // Turns the escape sequences left in the captured JavaScript literal back
                        // into the characters they stand for: line ends, quotes, apostrophes and
                        // tabs. The report regexes depend on these real line ends.
                        report = report.Replace(@"\r\n", "\r\n");
                        report = report.Replace("\\\"", "\"");
                        report = report.Replace("\\\'", "\'");
                        report = report.Replace("\\t", "\t");
                    }
                    return report;
                }
                return null;
            }).ConfigureAwait(false);
        }
    }
}
