#!/usr/bin/env python3
# Stand-in for the agent service and its blob storage, which can't be had here: an HTTP server on
# this machine that keeps what the agent sends in a folder.
#   agentservice.py <folder> [port] [refused puts]
# Default port 10000. It serves
#   PUT  /<account>/<container>/<path>?<signature>    Put Blob, Put Block (comp=block) and Put Block
#        List (comp=blocklist): written to <folder>/blobs/<container>/<path>; refused (403) without
#        a signature that is unexpired, and the first [refused puts] puts are refused (503);
#   POST /REST/Agents/<agent>/StorageAccessTokens     a signature for the container, valid an hour;
#   POST /REST/DataSourceInstance/<id>?<parameters>   a summary post: its query parameters and its
#        body, gunzipped, written to <folder>/summaries/<id>-<n>.json.
# Point the agent at it with AzureRestBlobEndpoint=http://127.0.0.1:<port> and
# RESTEndpoint=http://127.0.0.1:<port>/REST (environment).
import base64, datetime, gzip, json, os, re, sys, threading, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FOLDER = os.path.abspath(sys.argv[1])
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 10000
refusals = [int(sys.argv[3]) if len(sys.argv) > 3 else 0]
blocks, lock, posts = {}, threading.Lock(), [0]


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data)


def signed(query):
    expiry = query.get("se", [""])[0]
    try:
        return "sig" in query and datetime.datetime.fromisoformat(expiry.replace("Z", "+00:00")) > datetime.datetime.now(datetime.timezone.utc)
    except ValueError:
        return False


class Service(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body=b"", kind="text/plain", headers=()):
        self.send_response(status)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def do_PUT(self):
        url = urllib.parse.urlparse(self.path)
        query, data = urllib.parse.parse_qs(url.query), self.body()
        with lock:
            if refusals[0] > 0:
                refusals[0] -= 1
                return self.reply(503, b"Server busy")
        if not signed(query):
            return self.reply(403, b"Signature missing or expired")
        container_path = url.path.split("/", 2)[2]
        target = os.path.join(FOLDER, "blobs", *container_path.split("/"))
        comp = query.get("comp", [""])[0]
        if comp == "block":
            blocks[(container_path, query["blockid"][0])] = data
        elif comp == "blocklist":
            ids = re.findall(r"<Latest>([^<]+)</Latest>", data.decode())
            write(target, b"".join(blocks.pop((container_path, i)) for i in ids))
        else:
            write(target, data)
        self.reply(201, headers=[("ETag", '"%d"' % len(data))])

    def do_POST(self):
        url = urllib.parse.urlparse(self.path)
        data = self.body()
        if re.fullmatch(r"/REST/Agents/[^/]+/StorageAccessTokens", url.path):
            container = urllib.parse.parse_qs(data.decode()).get("container", [""])[0]
            expiry = (datetime.datetime.now(datetime.timezone.utc) + datetime.timedelta(hours=1)).strftime("%Y-%m-%dT%H:%M:%SZ")
            signature = "?sv=2019-12-12&sr=c&sp=w&se=%s&sig=%s" % (urllib.parse.quote(expiry), base64.b64encode(container.encode()).decode())
            xml = ("<StorageAccessTokenResponse><success>true</success><signature>%s</signature><duration>3600</duration>"
                   "</StorageAccessTokenResponse>" % signature.replace("&", "&amp;"))
            return self.reply(200, xml.encode(), "application/xml")
        match = re.fullmatch(r"/REST/DataSourceInstance/(\d+)", url.path)
        if match:
            with lock:
                posts[0] += 1
                name = "%s-%d.json" % (match.group(1), posts[0])
            record = {"query": dict(urllib.parse.parse_qsl(url.query)), "credentials": self.headers.get("X-Cydetro-Credentials"),
                      "body": json.loads(gzip.decompress(data)) if data else None}
            write(os.path.join(FOLDER, "summaries", name), json.dumps(record, indent=1).encode())
            return self.reply(200, b'{"success": true}', "application/json")
        self.reply(404, b"Not found")

    def log_message(self, format, *args):
        sys.stderr.write("%s %s %s\n" % (self.command, self.path, args[1] if len(args) > 1 else ""))


print("Keeping what is sent in %s; http://127.0.0.1:%d/" % (FOLDER, PORT), flush=True)
ThreadingHTTPServer(("127.0.0.1", PORT), Service).serve_forever()
