#!/usr/bin/env python3
"""Stand-in for the update feed server at feeds.example that ProductUpdateWatcher reads.

GET /products/paidupdates and /products/freeupdates?msiUpgradeCode=&productVersion=&productLanguage=
answer, over https alone, with RSS holding the newest release in that feed, for that upgrade code
and language, whose version is above productVersion, or a channel with no item. Releases come from
releases.txt beside this file (or the file named by FEEDS_RELEASES). The program reaches it as an
HTTP proxy (http_proxy=http://127.0.0.1:PORT): an https request comes as CONNECT feeds.example:443,
and the tunnel then carries TLS with the self-signed certificate feeds.example.pem beside this file,
which the client must trust (stubs/run.sh adds it to Mono's trust store).

Usage: server.py [port]   (default 8765)
"""
import os
import ssl
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
FEEDS = {"/products/paidupdates": "paid", "/products/freeupdates": "free"}


def version_key(version):
    return tuple(int(part) for part in version.split("."))


def releases():
    path = os.environ.get("FEEDS_RELEASES", os.path.join(HERE, "releases.txt"))
    with open(path, encoding="utf-8") as lines:
        for line in lines:
            line = line.rstrip("\r\n")
            if line and not line.startswith("#"):
                yield line.split("\t")


def newest_release(feed, upgrade_code, version, language):
    newer = [r for r in releases()
             if r[0].lower() == upgrade_code.lower() and r[1] == feed and r[3] == language
             and version_key(r[2]) > version_key(version)]
    return max(newer, key=lambda r: version_key(r[2]), default=None)


class FeedHandler(BaseHTTPRequestHandler):
    def do_CONNECT(self):
        # The requests that follow in the tunnel are read from the TLS connection.
        self.send_response(200, "Connection established")
        self.end_headers()
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(os.path.join(HERE, "feeds.example.pem"), os.path.join(HERE, "feeds.example.key"))
        self.connection = context.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)
        self.close_connection = False

    def do_GET(self):
        if not isinstance(self.connection, ssl.SSLSocket):
            self.send_error(403, "The feeds are served over https alone")
            return
        url = urlsplit(self.path)
        feed = FEEDS.get(url.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        try:
            release = newest_release(feed, query["msiUpgradeCode"], query["productVersion"], query["productLanguage"])
        except (KeyError, ValueError):
            feed = None
        if feed is None:
            self.send_error(404 if url.path not in FEEDS else 400)
            return
        item = ""
        if release:
            item = "<item><title>%s</title><link>%s</link></item>" % (escape(release[4]), escape(release[5]))
        body = ('<?xml version="1.0" encoding="utf-8"?>\n<rss version="2.0"><channel><title>%s updates</title>%s</channel></rss>\n'
                % (feed, item)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/rss+xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    ThreadingHTTPServer(("127.0.0.1", port), FeedHandler).serve_forever()
