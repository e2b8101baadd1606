#!/usr/bin/env python3
"""Stand-in for the licence (unlock) web service (UnlockServices2) that LANROTOR asks when the
user activates or refreshes subscriptions (Tools > Activate, Tools > Subscriptions).

It is not the real licence server, which these machines lack, and it ALWAYS REFUSES:
CheckEdition answers with an error message, the edition Unknown and no licence numbers;
GetProductKey answers with an error message and no key. So activation against it leaves the
program unactivated.

Run:   python3 licence_server.py [port]          (default 8732, this machine only)
Point the program at it with the setting lanrotor_system_UnlockWebServices_UnlockServices2
(lanrotor.system, Properties/Settings; its default is http://localhost/services/2.0/unlock.asmx),
e.g.  http://localhost:8732/services/2.0/unlock.asmx
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

NS = "http://203.0.113.10/services/2.0"
REFUSAL = "This licence server stand-in refuses every activation."


def reply(body):
    if b"GetProductKey" in body:
        inner = ("<GetProductKeyResponse xmlns=\"%s\"><GetProductKeyResult>%s</GetProductKeyResult>"
                 "<code /></GetProductKeyResponse>" % (NS, REFUSAL))
    else:
        inner = ("<CheckEditionResponse xmlns=\"%s\"><CheckEditionResult>%s</CheckEditionResult>"
                 "<edition>Unknown</edition><liturgyLicense /><hymnLicense /></CheckEditionResponse>"
                 % (NS, REFUSAL))
    return ('<?xml version="1.0" encoding="utf-8"?>'
            '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>%s'
            '</soap:Body></soap:Envelope>' % inner).encode("utf-8")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        self.send(200, "text/xml; charset=utf-8", reply(body))

    def do_GET(self):  # an internet connection test
        self.send(200, "text/plain", b"licence server stand-in")

    def send(self, code, ctype, data):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8732
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
