#!/usr/bin/env python3
"""Stand-in for the update web service (UpdateServices2) that the updater (RENVATRA.Update) asks for updates.

It is not the real update server, which these machines lack. It answers the SOAP call
TryRequestingUpdates2 from the list in updates.json and serves the listed files from files/.
An application update is offered when its packed version (major*1000000 + minor*10000 + build,
as AppUtilities.TryParsingVersion packs it) is above the request's and its path is at or above
the request's path (0 internal, 1 beta, 2 release); a data migration when its state is above the
database's state.

Run:   python3 update_server.py [port]          (default 8731, this machine only)
Point the updater at it in cphupdate.exe.config (RENVATRA.Update/App.config):
    http://localhost:8731/services/2.0/update.asmx   (the update service)
    http://localhost:8731/                           (the internet connection test)
"""
import json, os, sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from xml.sax.saxutils import escape

NS = "http://203.0.113.10/services/2.0"
HERE = os.path.dirname(os.path.abspath(__file__))
FIELDS = ("type", "application", "customerNumber", "path", "version", "database", "state")


def read_requests(body):
    root = ET.fromstring(body)
    for r in root.iter("{%s}UpdateRequest2" % NS):
        yield {f: (r.findtext("{%s}%s" % (NS, f)) or "") for f in FIELDS}


def matches(entry, req):
    if entry.get("type", "ApplicationUpdate") != req["type"] or entry["application"] != req["application"]:
        return False
    if req["type"] == "DataMigration":
        return entry["database"] == req["database"] and int(entry["state"]) > int(req["state"] or 0)
    return int(entry["version"]) > int(req["version"] or 0) and int(entry.get("path", 2)) >= int(req["path"] or 2)


def update_xml(entry, req, base):
    request = "".join("<%s>%s</%s>" % (f, escape(req[f]), f) for f in FIELDS if req[f] != "")
    size = os.path.getsize(os.path.join(HERE, "files", entry["file"]))
    return ("<Update2><request>%s</request><version>%d</version><state>%d</state><size>%d</size>"
            "<notes>%s</notes><url>%s/files/%s</url></Update2>" % (
                request, int(entry.get("version", 0)), int(entry.get("state", 0)), size,
                escape(entry.get("notes", "")), base, escape(entry["file"])))


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with open(os.path.join(HERE, "updates.json")) as f:
            entries = json.load(f)
        base = "http://%s" % self.headers.get("Host", "localhost")
        found = [update_xml(e, r, base) for r in read_requests(body) for e in entries if matches(e, r)]
        reply = ('<?xml version="1.0" encoding="utf-8"?>'
                 '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
                 '<TryRequestingUpdates2Response xmlns="%s"><TryRequestingUpdates2Result>true'
                 '</TryRequestingUpdates2Result><errorMessage /><updates>%s</updates>'
                 '</TryRequestingUpdates2Response></soap:Body></soap:Envelope>' % (NS, "".join(found)))
        self.send(200, "text/xml; charset=utf-8", reply.encode("utf-8"))

    def do_GET(self):
        if self.path == "/":  # the updater's internet connection test
            return self.send(200, "text/plain", b"update server stand-in")
        name = os.path.basename(self.path)
        path = os.path.join(HERE, "files", name)
        if not self.path.startswith("/files/") or not os.path.isfile(path):
            return self.send(404, "text/plain", b"not found")
        with open(path, "rb") as f:
            self.send(200, "application/octet-stream", f.read())

    def send(self, code, ctype, data):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8731
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
