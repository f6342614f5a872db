#!/usr/bin/env python3
"""Stand-in for the sign-in server of 003_TalviTec's subscription check.

Not the real service: it always refuses. A small HTTP server on 127.0.0.1:
  python3 stubs/signin_server.py PORT
token endpoint (any POST)          -> 400 {"error": "invalid_client"}
authorization endpoint (.../authorize, .../auth) -> redirect to redirect_uri with error=access_denied
key set (.../jwk_uri, .../certs)   -> {"keys": []}
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlparse

PORT = int(sys.argv[1])


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body, location=None):
        data = json.dumps(body).encode()
        self.send_response(status)
        if location:
            self.send_header("Location", location)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path.endswith(("/jwk_uri", "/certs")):
            return self.send(200, {"keys": []})
        if url.path.endswith(("/authorize", "/auth")) and "redirect_uri" in query:
            return self.send(302, {}, query["redirect_uri"] + "?" + urlencode({"error": "access_denied"}))
        self.send(404, {"error": "not_found"})

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length", 0)))
        self.send(400, {"error": "invalid_client", "error_description": "subscription check refused"})

    def log_message(self, fmt, *args):
        sys.stderr.write("signin_server: " + fmt % args + "\n")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
