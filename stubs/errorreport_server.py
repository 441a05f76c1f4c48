#!/usr/bin/env python3
"""Stand-in for the error-report server, which is not to be had here.

Listens on 127.0.0.1 (port from the first argument, 8099 by default) and keeps every report it
receives, with its "application" header, in the file named by the second argument
(errorreports.txt by default). It answers with no suggested solutions (an empty body).
The program reaches it as an HTTP proxy: start it with http_proxy=http://127.0.0.1:PORT.
"""
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, HTTPServer

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 8099
REPORTS = sys.argv[2] if len(sys.argv) > 2 else "errorreports.txt"


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with open(REPORTS, "a", encoding="utf-8") as f:
            f.write("=== %s %s application=%s\n%s\n" % (
                datetime.now(timezone.utc).isoformat(), self.path,
                self.headers.get("application", ""), body.decode("utf-8", "replace")))
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
