#!/usr/bin/env python3
# Stand-in for the phone system's web admin pages, which can't be had here: an HTTPS server that
# checks the login, hands out the session cookies in the page body as the pages do, answers the
# session poll, exports each form as CSV (from the same JSON data as the gateway stand-in; a form
# whose views the data lacks is not exported), and answers the About page and logout.
#   webadmin.py <data file> [address] [port] [session seconds]
# Defaults: 127.0.0.1, port 8443 (address it as localhost:8443), sessions that never expire. Run
# make-cert.sh first.
import csv, io, json, os, secrets, ssl, sys, time, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = sys.argv[1]
ADDRESS = sys.argv[2] if len(sys.argv) > 2 else "127.0.0.1"
PORT = int(sys.argv[3]) if len(sys.argv) > 3 else 8443
LIFETIME = float(sys.argv[4]) if len(sys.argv) > 4 else 0

# Each form the connector exports: its tables as (title, view of the data file).
FORMS = {
    "Network Element Assignment": [("Network Elements", "SUPER_CUS_NETWORK_ELEMENT")],
    "System Options Assignment": [("System Options", "CUS_SYSTEM_OPTIONS")],
    "SMDR Options Assignment": [("SMDR Options", "SX2K_SMDR_OPTION_ASSIGNMENT")],
    "License and Option Selection": [("License and Option Selection", "CUS_LICENSE_AND_OPTIONS_SELECT")],
    "User Configuration~GDM": [("User and Services Configuration", "CUS_GDM_USER_CONFIGURATION")],
    "Telephone Directory Assignment~GDM": [("Telephone Directory", "CUS_SX2K_CORP_DIR")],
    "Direct Inward Dialing Service": [("Direct Inward Dialing Service", "CUS_DID_SERVER")],
    "Call Forwarding Profile": [("Call Forwarding Profile", "SX2K_FWDING")],
    "Agent ID Assignment~GDM": [("ACD Agent IDs", "CUS_AGENT_ID")],
    "Trunk Service Assignment": [("Trunk Attributes", "SX2K_TRUNK_ANS")],
    "IP/XNET Trunk Group Assignment": [("IP/XNET Trunk Groups", "SX2K_XNET_TRUNK_GROUP")],
    "IP/XNET Trunk Profile Assignment": [("IP/XNET Trunk Profiles", "SX2K_XNET_TRUNK_PROFILE")],
    "Path Assignment~GDM": [("ACD Paths", "CUS_ACD2_PATH_INFO"), ("Path Options", "CUS_ACD2_PATH_DATA")],
    "Agent Skill Group Assignment~GDM": [("ACD Agent Skill Groups", "CUS_AGENT_GROUP_INFO"), ("ACD Agent Skill Group Members", "CUS_AGENT_GROUP_MEMBERS")],
    "ACD Express Group Assignment~GDM": [("ACD Express Groups", "CUS_ACDX_GP_INFO"), ("ACD Express Group Members", "CUS_ACDX_GP_MEMBERS")],
    "Hunt Group Assignment~GDM": [("Hunt Groups", "CUS_HUNT_GROUP_INFO"), ("Hunt Group Members", "CUS_HUNT_GROUP_DATA")],
    "Ring Group Assignment~GDM": [("Ring Groups", "CUS_RING_GROUP_INFO"), ("Ring Group Members", "CUS_RING_GROUP_DATA")],
    "Pickup Group Assignment": [("Pickup Groups", "CUS_PICKUP_GROUP_INFO"), ("Pickup Group Members", "CUS_PICKUP_GROUP_DATA")],
    "IP Console Configuration~GDM": [("IP Consoles", "CUS_SX2K_IP_CONSOLE")],
    "Attendant Softkey Assignment~GDM": [("Console Softkeys", "SX2K_ATTENDANT_LINE_INFO"), ("Softkeys", "CUS_ATTENDANT_LINE_DATA")],
    "Call Rerouting Assignment": [("Call Rerouting", "SX2K_CALL_REROUTING")],
    "Call Rerouting Always Alternative Assignment": [("Call Rerouting Always Alternatives", "SX2K_CALL_REROUTING_ALWAYS")],
    "Call Rerouting First Alternative Assignment": [("Call Rerouting First Alternatives", "SX2K_CALL_REROUTING_1")],
    "Call Rerouting Second Alternative Assignment": [("Call Rerouting Second Alternatives", "SX2K_CALL_REROUTING_2")],
    "User Roles": [("User Roles", "CUS_GDM_USER_ROLES")],
    "Zone Assignment": [("Network Zones", "CUS_COMPRESSION_ZONE")],
    "Class of Service Options Assignment": [("Class of Service Options", "SX2K_COS")],
}

parents, sessions, exports = {}, {}, {}


def load():
    with open(DATA) as f:
        return json.load(f)


def alive(table, key):
    started = table.get(key)
    return started is not None and (LIFETIME <= 0 or time.time() - started < LIFETIME)


def export(form):
    """The form's tables as the pages export them: title, a blank line, header, rows; CR LF ends."""
    views, out = load()["views"], io.StringIO()
    writer = csv.writer(out, quoting=csv.QUOTE_ALL, lineterminator="\r\n")
    for title, view in FORMS[form]:
        rows, enums = views[view]["rows"], views[view].get("enums", {})
        columns = list(dict.fromkeys([c for row in rows for c in row] + list(enums)))
        out.write(title + "\r\n\r\n")
        writer.writerow(columns)
        for row in rows:
            writer.writerow([enums.get(c, {}).get(str(row.get(c, "")), row.get(c, "")) for c in columns])
        out.write("\r\n")
    return out.getvalue()


class Pages(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, body, status=200, kind="text/html"):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def cookies(self):
        pairs = (c.split("=", 1) for c in self.headers.get("Cookie", "").split(";") if "=" in c)
        return {k.strip(): v for k, v in pairs}

    def form(self):
        length = int(self.headers.get("Content-Length", 0))
        return {k: v[0] for k, v in urllib.parse.parse_qs(self.rfile.read(length).decode()).items()}

    def do_POST(self):
        path, form = urllib.parse.urlparse(self.path).path, self.form()
        if path == "/esm_validate.asp":
            data = load()
            if form.get("hiddenUid") != data["username"] or form.get("hiddenPwd") != data["password"]:
                return self.reply('<script>cs_HandleLoginError("Invalid user name or password")</script>')
            parent = secrets.token_hex(8)
            parents[parent] = time.time()
            return self.reply('<script>document.cookie="parentsessionid=%s; path=/";</script>' % parent)
        if path == "/uwi/uwi_SysToolPoller.asp":
            valid = alive(sessions, form.get("SessionID")) and alive(parents, form.get("ParentSessionID"))
            return self.reply(json.dumps({"Session": {"ParentSessionValid": valid, "RedirectToLogin": not valid, "SessionValid": valid}}), kind="application/json")
        if path == "/uwi/pe/uwi_DoPEAction.asp":
            if not alive(sessions, form.get("SessionID")):
                return self.reply("<script>top.location='/esm_login.asp';</script>")
            name, views = form.get("FunctionArgs"), load()["views"]
            if name not in FORMS or any(view not in views for _, view in FORMS[name]):
                return self.reply('<script>alert("The form %s cannot be exported");</script>' % name)
            file = "/exports/%s.csv" % secrets.token_hex(8)
            exports[file] = name
            return self.reply('<script>HiddenController.cs_PostPEAction("","","Action_ID_Export_Exec","%s");</script>' % file)
        self.reply("Not found", 404)

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        if url.path == "/esm_startTools.asp":
            if not alive(parents, self.cookies().get("parentsessionid")):
                return self.reply("<script>top.location='/esm_login.asp';</script>")
            session = secrets.token_hex(8)
            sessions[session] = time.time()
            return self.reply('<script>document.cookie="sessionid=%s; path=/";</script>' % session)
        if url.path in exports and alive(sessions, self.cookies().get("sessionid")):
            return self.reply(export(exports.pop(url.path)), kind="text/csv")
        if url.path == "/uwi/uwi_AboutESM.asp":
            platform, version = load()["versions"].split("\n")[0].split(":")
            return self.reply(json.dumps({"SoftwareVersion": version.strip(), "SoftwareVersionInactive": "", "ReleaseLevel": "1",
                                          "platformType": platform.strip(), "PlatformDetails": ""}), kind="application/json")
        if url.path == "/uwi/uwi_LogOut.asp":
            parents.pop(urllib.parse.parse_qs(url.query).get("logoutParentSessionId", [""])[0], None)
            return self.reply("Logged out")
        self.reply("Not found", 404)

    def log_message(self, format, *args):
        sys.stderr.write("%s %s\n" % (self.command, self.path))


server = ThreadingHTTPServer((ADDRESS, PORT), Pages)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(os.path.join(HERE, "cert.pem"), os.path.join(HERE, "key.pem"))
server.socket = context.wrap_socket(server.socket, server_side=True)
print("Serving %s on https://%s:%d/" % (DATA, ADDRESS, PORT), flush=True)
server.serve_forever()
