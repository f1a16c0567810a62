// Stand-in for the phone system's SOAP configuration gateway, which can't be had here: an HTTP
// server on 127.0.0.1 that answers SOAP 1.1 rpc/encoded calls the way the project's generated
// client proxies (ss = session service, ma = management access) send and expect them.
//   ConfigGateway <data file> [port]      (port 18000 by default)
// The data file is JSON and is read again on every request:
//   { "username": "...", "password": "...", "versions": "...",
//     "views": { "<VIEW_ID>": { "enums": { "<column>": { "<id>": "<name>" } },
//                               "rows": [ { "<column>": "<value>" } ] } } }
// Columns not in "enums" are string fields. A view's fields are the row keys in first-seen order
// plus the enum columns. Enum cells hold the enum id as text (a name from the list is turned into
// its id). getNextTuple finds the sent row among the view's rows and answers the one after it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace ConfigGateway
{
    public static class Program
    {
        const string SsNs = "https://www.mitel.com/MiXML/ss";
        const string MaNs = "https://www.mitel.com/MiXML/ma";
        const string EnvNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string EncNs = "http://schemas.xmlsoap.org/soap/encoding/";
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        const string Envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + EnvNs + "\" xmlns:enc=\"" + EncNs
            + "\" xmlns:xsi=\"" + XsiNs + "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:ss=\"" + SsNs + "\" xmlns:ma=\"" + MaNs
            + "\"><soap:Body soap:encodingStyle=\"" + EncNs + "\">{0}</soap:Body></soap:Envelope>";

        static string dataPath;
        static int lastSessionId = 1000;
        static readonly ConcurrentDictionary<int, bool> sessions = new ConcurrentDictionary<int, bool>();

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "gateway.json", args.Length > 1 ? int.Parse(args[1]) : 18000);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts serving the data file in the background.</summary>
        public static void Start(string dataFile, int port)
        {
            dataPath = Path.GetFullPath(dataFile);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", dataPath, port);
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        static void Handle(HttpListenerContext context)
        {
            string body;
            try
            {
                var doc = XDocument.Load(context.Request.InputStream);
                var call = doc.Root.Element(XName.Get("Body", EnvNs)).Elements().First();
                var args = call.Elements().ToDictionary(e => e.Name.LocalName, Deref);
                body = Dispatch(call.Name.LocalName, args);
                context.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                Console.WriteLine("Fault: " + e.Message);
                body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(e.Message)
                    + "</faultstring></soap:Fault>";
                context.Response.StatusCode = 500;
            }
            var bytes = Encoding.UTF8.GetBytes(string.Format(Envelope, body));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Dispatch(string method, Dictionary<string, XElement> args)
        {
            var data = JObject.Parse(File.ReadAllText(dataPath));
            string Arg(string name) => args.TryGetValue(name, out var e) ? Text(e) : null;
            int session = method == "Login" ? 0 : int.Parse(Arg("sessionId") ?? "0");
            bool known = sessions.ContainsKey(session);
            Console.WriteLine("{0} session={1} {2}", method, session, Arg("viewId") ?? Arg("user") ?? "");
            switch (method)
            {
                case "Login":
                    if (Arg("user") != (string)data["username"])
                    {
                        return SsResponse(method, "MissRC-Invalid-Username", "Unknown user name", 0, "serverCertificate", null);
                    }
                    if (Arg("password") != (string)data["password"])
                    {
                        return SsResponse(method, "MissRC-Invalid-Password", "Wrong password", 0, "serverCertificate", null);
                    }
                    int id = Interlocked.Increment(ref lastSessionId);
                    sessions[id] = true;
                    string certificate = Convert.ToBase64String(Encoding.ASCII.GetBytes("config gateway stand-in"));
                    return SsResponse(method, "MissRC-Success", null, id, "serverCertificate", certificate);
                case "Versions":
                case "Tickle":
                case "Logout":
                    string outName = method == "Versions" ? "versions" : null;
                    if (!known)
                    {
                        return SsResponse(method, "MissRC-Invalid-Session-Id", "Unknown session " + session, session, outName, null);
                    }
                    if (method == "Logout")
                    {
                        sessions.TryRemove(session, out _);
                    }
                    return SsResponse(method, "MissRC-Success", null, session, outName, (string)data["versions"]);
                case "getMetaData":
                case "getFirstTuple":
                case "getNextTuple":
                    string viewId = Arg("viewId");
                    if (!known)
                    {
                        return MaResponse(method, "MimaRC-Invalid-Session-ID", "Unknown session " + session, viewId, "");
                    }
                    var view = data["views"]?[viewId ?? ""] as JObject;
                    if (view == null)
                    {
                        return MaResponse(method, "MimaRC-Invalid-ViewId", "Unknown view " + viewId, viewId, "");
                    }
                    var enums = (view["enums"] as JObject ?? new JObject()).Properties().ToDictionary(p => p.Name,
                        p => ((JObject)p.Value).Properties().ToDictionary(e => int.Parse(e.Name), e => (string)e.Value));
                    var rows = (view["rows"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                    var columns = rows.SelectMany(r => r.Properties().Select(p => p.Name))
                        .Concat(enums.Keys).Distinct().ToList();
                    if (method == "getMetaData")
                    {
                        return MaResponse(method, "MimaRC-Success", null, viewId, ViewDesc(columns, enums));
                    }
                    int next = 0;
                    if (method == "getNextTuple")
                    {
                        var sent = Deref(args["tuple"]).Elements().Select(Deref).Select(f => new
                        {
                            Name = Text(Deref(f.Element("fName"))),
                            Value = Text(Deref(f.Element("fVal")))
                        }).ToList();
                        // The last matching row is taken, so identical rows can never make the client
                        // loop (they come back once).
                        int current = rows.FindLastIndex(r => sent.All(f => Cell(r, f.Name, enums) == f.Value));
                        if (current < 0)
                        {
                            string error = "The sent tuple matches no row of " + viewId;
                            return MaResponse(method, "MimaRC-Record-Not-Found", error, viewId, "");
                        }
                        next = current + 1;
                    }
                    if (next >= rows.Count)
                    {
                        string error = (next == 0 ? "No rows in " : "No more rows in ") + viewId;
                        return MaResponse(method, "MimaRC-Record-Not-Found", error, viewId, "");
                    }
                    return MaResponse(method, "MimaRC-Success", null, viewId, TupleOf(columns, rows[next], enums));
                default:
                    throw new NotSupportedException("Operation not supported: " + method);
            }
        }

        // An rpc/encoded value may be sent as a reference to a multi-ref element elsewhere in the body.
        static XElement Deref(XElement e)
        {
            string href = (string)e?.Attribute("href");
            return href == null ? e : e.Document.Descendants().First(d => (string)d.Attribute("id") == href.TrimStart('#'));
        }

        static string Text(XElement e) => e == null || (string)e.Attribute(XName.Get("nil", XsiNs)) == "true" ? null : e.Value;

        static string Cell(JObject row, string column, Dictionary<string, Dictionary<int, string>> enums)
        {
            var token = row[column];
            string value = token == null || token.Type == JTokenType.Null ? null : (string)token;
            if (value != null && enums.TryGetValue(column, out var list) && list.ContainsValue(value))
            {
                return list.First(e => e.Value == value).Key.ToString();
            }
            return value;
        }

        static string Str(string name, string value) => value == null
            ? "<" + name + " xsi:nil=\"true\"/>"
            : "<" + name + " xsi:type=\"xsd:string\">" + SecurityElement.Escape(value) + "</" + name + ">";

        static string ArrayOf(string name, string type, IEnumerable<string> items)
        {
            var list = items.ToList();
            return "<" + name + " xsi:type=\"enc:Array\" enc:arrayType=\"ma:" + type + "[" + list.Count + "]\">"
                + string.Concat(list.Select(i => "<item xsi:type=\"ma:" + type + "\">" + i + "</item>")) + "</" + name + ">";
        }

        static string SsResponse(string method, string result, string error, int session, string outName, string outValue)
        {
            Console.WriteLine("  -> {0}{1}", result, error == null ? "" : ": " + error);
            return "<ss:" + method + "Response><" + method + "Result xsi:type=\"ss:CmdResponse\">"
                + "<result xsi:type=\"ss:Result\">" + result + "</result>" + Str("errorString", error)
                + "<sessionId xsi:type=\"xsd:int\">" + session + "</sessionId></" + method + "Result>"
                + (outName == null ? "" : Str(outName, outValue)) + "</ss:" + method + "Response>";
        }

        static string MaResponse(string method, string result, string error, string viewId, string content)
        {
            Console.WriteLine("  -> {0}{1}", result, error == null ? "" : ": " + error);
            return "<ma:" + method + "Response><" + method + "Result xsi:type=\"ma:CmdResponse\">"
                + "<result xsi:type=\"ma:Result\">" + result + "</result>" + Str("errorString", error) + Str("operation", method)
                + Str("viewId", viewId) + content + "</" + method + "Result></ma:" + method + "Response>";
        }

        static string ViewDesc(List<string> columns, Dictionary<string, Dictionary<int, string>> enums)
        {
            var descs = columns.Select(c => enums.TryGetValue(c, out var list)
                ? "<enumFieldDesc xsi:type=\"ma:EnumFieldDesc\">" + Str("fieldName", c) + ArrayOf("enumList", "EnumItem",
                    list.Select(e => "<enumId xsi:type=\"xsd:int\">" + e.Key + "</enumId>" + Str("value", e.Value))) + "</enumFieldDesc>"
                : "<stringFieldDesc xsi:type=\"ma:StringFieldDesc\">" + Str("fieldName", c) + "</stringFieldDesc>");
            return "<viewDesc xsi:type=\"ma:ViewDesc\">" + ArrayOf("fieldDescList", "FieldDesc", descs) + "</viewDesc>";
        }

        static string TupleOf(List<string> columns, JObject row, Dictionary<string, Dictionary<int, string>> enums)
        {
            return ArrayOf("tuple", "Field", columns.Select(c => Str("fieldName", c) + Str("value", Cell(row, c, enums))));
        }
    }
}
