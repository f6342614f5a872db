#!/usr/bin/env python3
"""Stand-in for the OpenID provider (a sign-in service) that 005_DravoNorFBSpfOAuth2 talks to.

Not the real service: a small HTTP server on 127.0.0.1 for trying the library here.
  python3 stubs/openid_provider.py PORT CLIENT_ID SECRET [REFRESH_TOKEN ...]
GET  /authorize  redirects to redirect_uri with a new code and the state.
POST /token      grant_type authorization_code or refresh_token; the client proves itself with
                 client_secret, or with a client_assertion of three parts whose sub is CLIENT_ID.
                 An unknown code, refresh token or client gets 400 with an OAuth error.
"""
import base64
import json
import sys
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlparse

PORT, CLIENT_ID, SECRET = int(sys.argv[1]), sys.argv[2], sys.argv[3]
codes = {}
refresh_tokens = set(sys.argv[4:])


def b64url(data):
    return base64.urlsafe_b64encode(data).rstrip(b"=").decode()


def claims_of(assertion):
    parts = assertion.split(".")
    if len(parts) != 3:
        return None
    try:
        return json.loads(base64.urlsafe_b64decode(parts[1] + "=" * (-len(parts[1]) % 4)))
    except ValueError:
        return None


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body=None, location=None):
        data = json.dumps(body).encode() if body is not None else b""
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
        if url.path != "/authorize" or "redirect_uri" not in query:
            return self.send(404, {"error": "not_found"})
        if query.get("client_id") != CLIENT_ID:
            result = {"error": "unauthorized_client"}
        else:
            code = uuid.uuid4().hex
            codes[code] = query["redirect_uri"]
            result = {"code": code}
        result["state"] = query.get("state", "")
        self.send(302, location=query["redirect_uri"] + "?" + urlencode(result))

    def do_POST(self):
        if urlparse(self.path).path != "/token":
            return self.send(404, {"error": "not_found"})
        length = int(self.headers.get("Content-Length", 0))
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode()).items()}
        if "client_assertion" in form:
            claims = claims_of(form["client_assertion"])
            client_ok = claims is not None and claims.get("sub") == CLIENT_ID
        else:
            client_ok = form.get("client_id") == CLIENT_ID and form.get("client_secret") == SECRET
        if not client_ok:
            return self.send(400, {"error": "invalid_client", "error_description": "unknown client"})
        grant = form.get("grant_type")
        if grant == "authorization_code":
            if codes.pop(form.get("code"), None) != form.get("redirect_uri"):
                return self.send(400, {"error": "invalid_grant", "error_description": "unknown code"})
        elif grant == "refresh_token":
            if form.get("refresh_token") not in refresh_tokens:
                return self.send(400, {"error": "invalid_grant", "error_description": "unknown refresh token"})
            refresh_tokens.discard(form["refresh_token"])
        else:
            return self.send(400, {"error": "unsupported_grant_type"})
        refresh = "rt-" + uuid.uuid4().hex
        refresh_tokens.add(refresh)
        id_claims = json.dumps({"sub": CLIENT_ID, "aud": CLIENT_ID, "grant": grant}).encode()
        self.send(200, {
            "access_token": "at-" + grant + "-" + uuid.uuid4().hex,
            "refresh_token": refresh,
            "id_token": b64url(b'{"alg":"none"}') + "." + b64url(id_claims) + ".",
            "token_type": "Bearer",
            "expires_in": 3600,
        })

    def log_message(self, fmt, *args):
        sys.stderr.write("openid_provider: " + fmt % args + "\n")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
