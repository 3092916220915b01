#!/usr/bin/env python3
"""Stand-in for the photo album web sites, which are gone.

Usage: python3 stubs/photo_sites.py FOLDER PORT

Listens on 127.0.0.1:PORT as an HTTP proxy: point the program at it with
http_proxy=http://127.0.0.1:PORT. A GET for http://HOST/PATH?QUERY is answered with the file
FOLDER/HOST/PATH?QUERY (the ?QUERY part only when there is one), or with index.htm inside it
when that name is a folder, else with 404. Each answer carries Content-Length and a new
session cookie, as the sites' pages did. Each request line is printed.
"""
import os
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

folder = sys.argv[1]


class handler(BaseHTTPRequestHandler):
    def do_GET(self):
        print(self.requestline, flush=True)
        url = urlsplit(self.path)
        path = os.path.join(folder, url.hostname or '', url.path.lstrip('/'))
        if url.query:
            path += '?' + url.query
        if os.path.isdir(path):
            path = os.path.join(path, 'index.htm')
        if os.path.isfile(path):
            with open(path, 'rb') as f:
                body = f.read()
            self.send_response(200)
        else:
            body = b'not found'
            self.send_response(404)
        self.send_header('Content-Length', str(len(body)))
        self.send_header('Set-Cookie', 'PHPSESSID=%s; path=/' % secrets.token_hex(16))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[2])), handler).serve_forever()
