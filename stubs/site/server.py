#!/usr/bin/env python3
"""Stand-in for the audio site that MainForm's feed links name (not the real site).

A small HTTP server on this machine, reached as an HTTP proxy (http_proxy=http://127.0.0.1:PORT):
it serves the files of a data folder by the path of the requested URL, answers 404 for what the
folder lacks, and 403 for an audio file requested without non-empty email and pwd cookies (the
site's login). Usage: server.py PORT [DATA_FOLDER]
"""
import os
import sys
from http.cookies import SimpleCookie
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote, urlsplit

DATA = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), "data"))


class SiteHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = os.path.normpath(os.path.join(DATA, unquote(urlsplit(self.path).path).lstrip("/")))
        if not path.startswith(DATA + os.sep) or not os.path.isfile(path):
            return self.send_error(404)
        if path.endswith(".mp3"):
            cookies = SimpleCookie(self.headers.get("Cookie", ""))
            if not all(name in cookies and cookies[name].value for name in ("email", "pwd")):
                return self.send_error(403)
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "audio/mpeg" if path.endswith(".mp3") else "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), SiteHandler).serve_forever()
