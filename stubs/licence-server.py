# Stand-in for the vendor's registration server: python3 standard library only, bound to 127.0.0.1 on the
# port its one argument names. It refuses every activation request, always: no answer starts with "SUC-".
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Refusing(BaseHTTPRequestHandler):
    def do_GET(self):
        body = b"ERR-not-activated"
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Refusing)
print("listening on 127.0.0.1:%d" % server.server_port, flush=True)
server.serve_forever()
