#!/usr/bin/env python3
"""Stand-in for the print service's NPS API that 004_PrintTool calls.

Not the real service (it serves printers elsewhere): a small HTTP server on 127.0.0.1.
  python3 stubs/nps_server.py PORT DATA_FILE STORAGE_DIR
Users and group policies come from DATA_FILE (stubs/nps_data.json). Every call must carry
X-NPS-Authorization = base64("user%password%11") of a user in it, else 401.
GET  /usr/webservice/api/core/user/{id}                      -> groupId of that user
GET  /usr/webservice/api/core/group/{groupId}/policy?dataset=file -> the group's policy
POST /usr/webservice/api/core/registrationFileTask (multipart) -> stores STORAGE_DIR/<fileName>
     and its fields in <fileName>.json; answers a sessionId
GET  /usr/webservice/api/core/fileStatus/{sessionId}         -> printID and accessKey (the first
     call after the upload answers without them, as while the file is processed)
"""
import base64
import json
import os
import random
import sys
import uuid
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlparse

PORT, DATA, STORAGE = int(sys.argv[1]), sys.argv[2], sys.argv[3]
API = "/usr/webservice/api/core/"
sessions = {}  # sessionId -> {"user", "polled", "printID", "accessKey"}


def answer(body):
    return {"resultHeader": {"resultCode": "0"}, "resultBody": body}


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json;charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def user(self):
        with open(DATA, encoding="utf-8") as f:
            self.data = json.load(f)
        try:
            name, password, _ = base64.b64decode(self.headers.get("X-NPS-Authorization", "")).decode().rsplit("%", 2)
        except ValueError:
            return None
        user = self.data["users"].get(name)
        return name if user and user["password"] == password else None

    def do_GET(self):
        name = self.user()
        if name is None:
            return self.send(401, {"resultHeader": {"resultCode": "40100"}})
        path = urlparse(self.path).path
        parts = path[len(API):].split("/") if path.startswith(API) else []
        if len(parts) == 2 and parts[0] == "user":
            if unquote(parts[1]) != name:
                return self.send(403, {"resultHeader": {"resultCode": "40300"}})
            return self.send(200, answer({"groupId": self.data["users"][name]["groupId"]}))
        if len(parts) == 3 and parts[0] == "group" and parts[2] == "policy":
            if parts[1] != self.data["users"][name]["groupId"] or parts[1] not in self.data["groups"]:
                return self.send(403, {"resultHeader": {"resultCode": "40300"}})
            return self.send(200, answer(dict(self.data["groups"][parts[1]], groupId=parts[1])))
        if len(parts) == 2 and parts[0] == "fileStatus":
            session = sessions.get(parts[1])
            if session is None or session["user"] != name:
                return self.send(404, {"resultHeader": {"resultCode": "40400"}})
            if not session["polled"]:
                session["polled"] = True
                return self.send(200, answer({"sessionId": parts[1]}))
            return self.send(200, answer({"sessionId": parts[1], "printID": session["printID"], "accessKey": session["accessKey"]}))
        self.send(404, {"resultHeader": {"resultCode": "40400"}})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        name = self.user()
        if name is None:
            return self.send(401, {"resultHeader": {"resultCode": "40100"}})
        if urlparse(self.path).path != API + "registrationFileTask":
            return self.send(404, {"resultHeader": {"resultCode": "40400"}})
        head = b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n"
        fields, content = {}, None
        for part in BytesParser(policy=HTTP).parsebytes(head + body).iter_parts():
            field = part.get_param("name", header="content-disposition")
            if field == "fileBody":
                content = part.get_payload(decode=True)
            else:
                fields[field] = part.get_payload(decode=True).decode("utf-8")
        title = os.path.basename(fields.get("fileName", ""))
        if content is None or not title:
            return self.send(400, {"resultHeader": {"resultCode": "40000"}})
        os.makedirs(STORAGE, exist_ok=True)
        with open(os.path.join(STORAGE, title), "wb") as out:
            out.write(content)
        with open(os.path.join(STORAGE, title + ".json"), "w", encoding="utf-8") as out:
            json.dump(fields, out, ensure_ascii=False, indent=1)
        session = uuid.uuid4().hex
        sessions[session] = {"user": name, "polled": False,
                             "printID": "%08d" % random.randrange(10 ** 8), "accessKey": uuid.uuid4().hex[:8]}
        self.send(200, answer({"sessionId": session}))

    def log_message(self, fmt, *args):
        sys.stderr.write("nps_server: " + fmt % args + "\n")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
