#!/usr/bin/env python3
# Stand-in for the collaboration server's admin pages, which can't be had here: an HTTPS server that
# checks the login (a session cookie, then a redirect; a refused login gets the login page again with
# no session), lists the mailboxes and shows one mailbox's edit page, answers the system configuration
# page and its remote call with the report text (CR LF line ends, escaped into a script string), and
# serves the call flow page with its two helper scripts (jsHashtable.js and ivr_xml_defaults.js beside
# this file). Without a session a page redirects to the login page and the remote call answers an
# error. Everything comes from a JSON data file, read again on every request.
#   collab.py <data file> [address] [port]
# Defaults: 127.0.0.1, port 443. Uses the certificate of stubs/WebAdmin (run its make-cert.sh first):
# it is made for localhost, so address the stand-in as localhost (localhost:<port> off 443).
import html, json, os, secrets, ssl, sys, threading, urllib.parse
from collections import OrderedDict
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
CERTS = os.path.join(HERE, "..", "WebAdmin")
DATA = sys.argv[1]
ADDRESS = sys.argv[2] if len(sys.argv) > 2 else "127.0.0.1"
PORT = int(sys.argv[3]) if len(sys.argv) > 3 else 443
COOKIE = "SESSIONID"
SCRIPTS = {"/npm-pwg/js/jsHashtable.js": "jsHashtable.js", "/npm-pwg/js/ivr_xml_defaults.js": "ivr_xml_defaults.js"}
CRLF = "\r\n"

# The connector logs in again before every action, so only the newest sessions are kept.
sessions, lock = OrderedDict(), threading.Lock()


def load():
    with open(DATA, encoding="utf-8") as f:
        return json.load(f)


def page(title, body):
    return "<html><head><title>%s</title></head><body>\n%s\n</body></html>" % (html.escape(title), body)


def cell(text):
    """A table cell's content: escaped text, or a non-breaking space when empty."""
    return html.escape(str(text)) if str(text) else "&nbsp;"


def login_page(message=""):
    error = '<p class="error">%s</p>\n' % html.escape(message) if message else ""
    return page("Login", error +
                '<form name="loginForm" method="post" action="/npm-admin/login.do">\n'
                '<input type="hidden" name="subAction" value="basicLogin">\n'
                'User name: <input type="text" name="username" value="">\n'
                'Password: <input type="password" name="password" value="">\n'
                '<input type="submit" value="Log in">\n</form>')


def mailbox_list(mailboxes, per_page):
    rows = ['<tr><th>&nbsp;</th><th>Mailbox</th><th>Name</th><th>Extension</th></tr>']
    for i, box in enumerate(mailboxes[:per_page]):
        rows.append('<tr><td><input type="checkbox" name="mailbox_%d" value="%s"></td><td id="number">%s</td>'
                    '<td id="name">%s</td><td id="extension">%s</td></tr>'
                    % (i, html.escape(box["number"], True), cell(box["number"]), cell(box.get("name", "")),
                       cell(box.get("extension", ""))))
    return page("Mailboxes", '<p>%d mailbox(es) found</p>\n<table id="mailboxList">\n%s\n</table>'
                % (len(mailboxes), "\n".join(rows)))


def mailbox_edit(box):
    fields = [("mailboxNumber", box["number"]), ("name", box.get("name", "")), ("extension", box.get("extension", "")),
              ("attendantExtension", box.get("attendantExtension", ""))]
    return page("Edit mailbox %s" % box["number"], '<form name="mailboxForm" method="post" action="/npm-admin/editMailbox.do">\n%s\n</form>'
                % "\n".join('%s: <input type="text" name="%s" value="%s">' % (n, n, html.escape(str(v), True)) for n, v in fields))


def report(data):
    """The system configuration report: ICPs with their extensions up to END, then the line groups,
    each group's lines together and groups apart by a blank line. Lines are written as
    (ICP id - 1):channel under their module."""
    out = ["System Configuration Report", "Report type: active", "", "ICP List", ""]
    for icp in data.get("icps", []):
        out += ["ICP # %s" % icp["id"], "ICP Name: %s" % icp["name"], "IP Address: %s" % icp["address"],
                "Module  Channel  Extension"]
        out += ["   %s       %s       %s" % (e["module"], e["channel"], e["extension"]) for e in icp.get("extensions", [])]
        out.append("")
    out += ["END OF ICP LIST", "", "Line Groups", ""]
    for group in data.get("lineGroups", []):
        out += ['Group #%s: "%s"' % (group["id"], group["name"]), "Name = [%s]" % group["name"],
                "Administrator mbox # = [%s]" % group.get("administratorMailbox", ""),
                "Attendant mbox # = [%s]" % group.get("attendantMailbox", ""),
                "Attendant extension = [%s]" % group.get("attendantExtension", "")]
        out += ["Module %s: Lines %s" % (m["module"], " ".join("%d:%s" % (int(l["icp"]) - 1, l["channel"]) for l in m["lines"]))
                for m in group.get("modules", [])]
        out.append("")
    out.append("END OF REPORT")
    return CRLF.join(out) + CRLF


def js_string(text):
    """Text as the inside of a double-quoted script string, all on one line."""
    escapes = {"\\": "\\\\", '"': '\\"', "'": "\\'", "\t": "\\t", "\r": "\\r", "\n": "\\n"}
    return "".join(escapes.get(c, c if c >= " " else "\\u%04x" % ord(c)) for c in text)


def js(value):
    """A value as a script literal, safe inside a <script> element."""
    return json.dumps(value).replace("</", "<\\/")


def call_flow_page(flow):
    """The call flow page: the helper scripts, then the page's own script that builds the nodes
    between the //startNode marker and the assignment of gConfiguredNodesArray."""
    lines = ["var gConfiguredNodesArray = [];", "//startNode", "var gStartNode = %s;" % js(str(flow["startNode"])),
             "var gNodesHashtable = new Hashtable();", "var node;"]
    for node in flow.get("nodes", []):
        lines.append("node = newIvrNode(%s, %s, %s);" % (js(node["type"]), js(str(node["id"])), js(node.get("name", ""))))
        lines += ["setNodeProp(node, %s, %s);" % (js(k), js(v)) for k, v in node.get("props", {}).items()]
        lines += ["setNodeExit(node, %s, %s);" % (js(k), js(str(v))) for k, v in node.get("exits", {}).items()]
        lines.append("gNodesHashtable.put(node.nodeID, node);")
    lines.append("gConfiguredNodesArray = gNodesHashtable.keys();")
    scripts = "".join('<script type="text/javascript" src="%s"></script>\n' % s for s in SCRIPTS)
    return page("Call flow %s" % flow["number"], scripts + '<script type="text/javascript">\n%s\n</script>\n<div id="callFlow"></div>'
                % "\n".join(lines))


class Pages(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, body, status=200, kind="text/html; charset=utf-8", headers=()):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def redirect(self, location, headers=()):
        self.reply(page("Moved", '<a href="%s">here</a>' % location), 302, headers=[("Location", location)] + list(headers))

    def cookie(self):
        pairs = (c.split("=", 1) for c in self.headers.get("Cookie", "").split(";") if "=" in c)
        return {k.strip(): v.strip() for k, v in pairs}.get(COOKIE)

    def logged_in(self):
        with lock:
            return self.cookie() in sessions

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")

    def do_POST(self):
        path, body = urllib.parse.urlparse(self.path).path, self.body()
        if path == "/npm-admin/login.do":
            form = {k: v[0] for k, v in urllib.parse.parse_qs(body, keep_blank_values=True).items()}
            data = load()
            if form.get("username") != data["username"] or form.get("password") != data["password"]:
                with lock:  # a refused login also ends the session it came with
                    sessions.pop(self.cookie(), None)
                return self.reply(login_page("Invalid user name or password"))
            session = secrets.token_hex(16)
            with lock:
                sessions[session] = True
                while len(sessions) > 200:
                    sessions.popitem(last=False)
            return self.redirect("/npm-admin/home.do", [("Set-Cookie", "%s=%s; Path=/; Secure; HttpOnly" % (COOKIE, session))])
        if path == "/npm-admin/dwr/exec/ConfigUtils.GetSystemConfigReportData.dwr":
            call = dict(line.split("=", 1) for line in body.splitlines() if "=" in line)
            call_id = call.get("c0-id", "")
            if not self.logged_in():
                return self.reply("//reply\nhandleError('%s', 'Not logged in');\n" % js_string(call_id), kind="text/javascript")
            return self.reply('//reply\nvar s0="%s";\nhandleResponse(\'%s\', s0);\n' % (js_string(report(load())), js_string(call_id)),
                              kind="text/javascript")
        self.reply("Not found", 404, kind="text/plain")

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        query = {k: v[0] for k, v in urllib.parse.parse_qs(url.query, keep_blank_values=True).items()}
        if url.path == "/npm-admin/login.do":
            return self.reply(login_page())
        if url.path in SCRIPTS:
            with open(os.path.join(HERE, SCRIPTS[url.path]), encoding="utf-8") as f:
                return self.reply(f.read(), kind="text/javascript")
        pages = {"/npm-admin/home.do", "/npm-admin/searchMailboxes.do", "/npm-admin/editMailbox.do",
                 "/npm-admin/viewSystemConfiguration.do", "/npm-admin/gotoCallDirectorCallFlow.do"}
        if url.path not in pages:
            return self.reply("Not found", 404, kind="text/plain")
        if not self.logged_in():
            return self.redirect("/npm-admin/login.do")
        data = load()
        if url.path == "/npm-admin/home.do":
            return self.reply(page("Administration", "<p>Logged in.</p>"))
        if url.path == "/npm-admin/searchMailboxes.do":
            try:
                per_page = max(1, int(query.get("basicNumberOfItemsPerPage", "25")))
            except ValueError:
                per_page = 25
            return self.reply(mailbox_list(data.get("mailboxes", []), per_page))
        if url.path == "/npm-admin/editMailbox.do":
            box = next((b for b in data.get("mailboxes", []) if b["number"] == query.get("mailboxNumber")), None)
            if box is None:
                return self.reply(page("Edit mailbox", '<p class="error">Mailbox %s does not exist</p>' % html.escape(query.get("mailboxNumber", ""))))
            return self.reply(mailbox_edit(box))
        if url.path == "/npm-admin/viewSystemConfiguration.do":
            return self.reply(page("System configuration", '<div id="report">Loading the %s report...</div>'
                                   % html.escape(query.get("reportType", "active"))))
        number, mode = query.get("callFlowNumber", ""), query.get("mode", "")
        flow = next((f for f in data.get("callFlows", []) if str(f["number"]) == number and f.get("mode", "mailbox") == mode), None)
        if flow is None:
            return self.reply(page("Call flow", '<p class="error">No call flow for %s %s</p>' % (html.escape(mode), html.escape(number))))
        self.reply(call_flow_page(flow))

    def log_message(self, format, *args):
        sys.stderr.write("%s %s\n" % (self.command, self.path))


server = ThreadingHTTPServer((ADDRESS, PORT), Pages)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(os.path.join(CERTS, "cert.pem"), os.path.join(CERTS, "key.pem"))
server.socket = context.wrap_socket(server.socket, server_side=True)
print("Serving %s on https://%s:%d/" % (DATA, ADDRESS, PORT), flush=True)
server.serve_forever()
