#!/usr/bin/env python3
"""Stand-in for the log server that 002_DWLogUpload uploads to.

Not the real service: a small HTTP server on 127.0.0.1 for trying the program here.
  python3 stubs/log_server.py PORT STORAGE_DIR
POST /register   id           -> {"key", "next"} issued for that client
POST /uploadurl  id key next  -> {"url"}; 401 for a key it did not issue
POST /upload/T   multipart date + file -> stores STORAGE_DIR/<id>/<date>.zip
"""
import json
import os
import sys
import uuid
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

PORT, STORAGE = int(sys.argv[1]), sys.argv[2]
clients = {}   # id -> (key, next)
uploads = {}   # token -> id


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body=None):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        path = urlparse(self.path).path
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if path.startswith("/upload/"):
            return self.upload(path[len("/upload/"):], body)
        form = {k: v[0] for k, v in parse_qs(body.decode()).items()}
        client = form.get("id", "")
        if path == "/register" and client:
            clients[client] = (uuid.uuid4().hex, uuid.uuid4().hex)
            key, nxt = clients[client]
            return self.send(200, {"key": key, "next": nxt})
        if path == "/uploadurl":
            if client not in clients or clients[client] != (form.get("key"), form.get("next")):
                return self.send(401, {"error": "unknown key"})
            token = uuid.uuid4().hex
            uploads[token] = client
            return self.send(200, {"url": "http://127.0.0.1:%d/upload/%s" % (PORT, token)})
        self.send(404, {"error": "not found"})

    def upload(self, token, body):
        client = uploads.pop(token, None)
        if client is None:
            return self.send(403, {"error": "unknown upload url"})
        head = b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n"
        fields = {}
        for part in BytesParser(policy=HTTP).parsebytes(head + body).iter_parts():
            fields[part.get_param("name", header="content-disposition")] = part.get_payload(decode=True)
        date = fields.get("date", b"").decode()
        if not date.isdigit() or "file" not in fields:
            return self.send(400, {"error": "date and file are required"})
        folder = os.path.join(STORAGE, client)
        os.makedirs(folder, exist_ok=True)
        with open(os.path.join(folder, date + ".zip"), "wb") as out:
            out.write(fields["file"])
        self.send(200)

    def log_message(self, fmt, *args):
        sys.stderr.write("log_server: " + fmt % args + "\n")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
