#!/usr/bin/env python3
"""Stand-in for TicketCreator's support server: POST /ticket stores tickets in stubs/tickets/;
GET /update.json answers a manifest for /TicketCreatorUpdate.exe, built from Installer.cs."""
import argparse, base64, hashlib, json, pathlib, subprocess, tempfile, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

parser = argparse.ArgumentParser()
parser.add_argument("--port", type=int, default=8080)
parser.add_argument("--token")
parser.add_argument("--version", default="0.0.0")
parser.add_argument("--mandatory", action="store_true")
args = parser.parse_args()
stubs = pathlib.Path(__file__).resolve().parent
installer = pathlib.Path(tempfile.mkdtemp(), "TicketCreatorUpdate.exe")
subprocess.run(["mcs", f"-out:{installer}", str(stubs / "Installer.cs")], check=True)


class Handler(BaseHTTPRequestHandler):
    def answer(self, body):
        self.send_response(200)
        self.end_headers()
        self.wfile.write(body)

    def allowed(self):
        return not args.token or self.headers["Authorization"] == "Bearer " + args.token

    def do_GET(self):
        exe = installer.read_bytes()
        if self.path == "/TicketCreatorUpdate.exe":
            return self.answer(exe)
        if not self.allowed():
            return self.send_error(401)
        self.answer(json.dumps({"Version": args.version, "Url": f"http://{self.headers['Host']}/TicketCreatorUpdate.exe",
                                "Mandatory": args.mandatory, "Sha256": hashlib.sha256(exe).hexdigest()}).encode())

    def do_POST(self):
        if not self.allowed():
            return self.send_error(401)
        data = self.rfile.read(int(self.headers["Content-Length"]))
        folder = stubs / "tickets" / str(time.time_ns())
        folder.mkdir(parents=True)
        (folder / "ticket.json").write_bytes(data)
        results = []
        for attachment in json.loads(data)["Attachments"]:
            path = folder / attachment["FileName"]
            path.write_bytes(base64.b64decode(attachment["Base64Content"]))
            results.append({"fileName": path.name, "driveUrl": path.as_uri()})
        self.answer(json.dumps(results).encode())


server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
print(f"http://127.0.0.1:{server.server_port}", flush=True)
server.serve_forever()
