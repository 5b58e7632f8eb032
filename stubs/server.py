#!/usr/bin/env python3
"""Stand-in for TicketCreator's support server, standard library only. POST /ticket stores the ticket's JSON
and its decoded attachments in a new folder under stubs/tickets/ and answers [{"fileName", "driveUrl"}]."""
import argparse, base64, json, os, pathlib, tempfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8080)
parser.add_argument("--token")
args = parser.parse_args()
tickets = pathlib.Path(__file__).resolve().parent / "tickets"


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body=b""):
        self.send_response(code)
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        if args.token and self.headers["Authorization"] != "Bearer " + args.token:
            return self.answer(401)
        data = self.rfile.read(int(self.headers["Content-Length"]))
        tickets.mkdir(exist_ok=True)
        folder = pathlib.Path(tempfile.mkdtemp(dir=tickets))
        (folder / "ticket.json").write_bytes(data)
        results = []
        for attachment in json.loads(data)["Attachments"]:
            path = folder / os.path.basename(attachment["FileName"])
            path.write_bytes(base64.b64decode(attachment["Base64Content"]))
            results.append({"fileName": path.name, "driveUrl": path.as_uri()})
        self.answer(200, json.dumps(results).encode())


server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
print(f"http://127.0.0.1:{server.server_port}", flush=True)
server.serve_forever()
