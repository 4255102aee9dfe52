#!/usr/bin/env python3
# Stand-in for the maker's update and product servers, on 127.0.0.1:8899: it serves this folder's
# files (the relay's versions file and its setup), and answers /Products/LatestVersion?pc=<code>
# with that product's latest version, read from products.json beside it; an unknown code gets 404.
import http.server
import json
import os
import urllib.parse

here = os.path.dirname(os.path.abspath(__file__))


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=here, **kwargs)

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path != "/Products/LatestVersion":
            return super().do_GET()
        code = urllib.parse.parse_qs(url.query).get("pc", [""])[0]
        with open(os.path.join(here, "products.json")) as products:
            version = json.load(products).get(code)
        if version is None:
            return self.send_error(404, "Unknown product code")
        body = version.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.ThreadingHTTPServer(("127.0.0.1", 8899), Handler).serve_forever()
