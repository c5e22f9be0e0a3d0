#!/usr/bin/env python3
"""Stand-in for outside HTTP services ChronoBackup talks to, which can't be had here.

Vatan messaging service (used by 007 VatanNotificationClient): POST api/sms/send and
api/whatsapp/send (JSON) and api/whatsapp/send-file (multipart). A missing or blank apiKey gets
401; otherwise each message is recorded (a JSON line appended to --record, and a log line on
stderr) and answered 200.

Routes are added with the @route(method, path) decorator; a handler takes the request's form
(JSON object or multipart fields) and returns (status, answer object).

    python3 stubs/saas_standin.py --port 5070 --record /tmp/vatan.jsonl
"""
import argparse
import email
import email.policy
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

ROUTES = {}
_lock = threading.Lock()
_args = None


def route(method, path):
    def add(handler):
        ROUTES[(method, path)] = handler
        return handler
    return add


def record(entry):
    line = json.dumps(entry, ensure_ascii=False)
    print(line, file=sys.stderr, flush=True)
    if _args.record:
        with _lock, open(_args.record, "a", encoding="utf-8") as f:
            f.write(line + "\n")


def parse_form(content_type, body):
    if content_type.startswith("multipart/form-data"):
        msg = email.message_from_bytes(
            b"Content-Type: " + content_type.encode() + b"\r\n\r\n" + body, policy=email.policy.default)
        form = {}
        for part in msg.iter_parts():
            name = part.get_param("name", header="content-disposition")
            data = part.get_payload(decode=True) or b""
            filename = part.get_filename()
            form[name] = {"filename": filename, "size": len(data)} if filename else data.decode("utf-8")
        return form
    return json.loads(body or b"{}")


def vatan(kind):
    def handle(form):
        if not str(form.get("apiKey") or "").strip():
            return 401, {"error": "apiKey eksik"}
        phones = form.get("phones") or []
        if isinstance(phones, str):
            phones = phones.split(",")
        entry = {"route": kind, "phones": phones, "message": form.get("message")}
        for key in ("sender", "phone", "regId", "file"):
            if key in form:
                entry[key] = form[key]
        record(entry)
        return 200, {"status": "ok"}
    return handle


route("POST", "/api/sms/send")(vatan("sms"))
route("POST", "/api/whatsapp/send")(vatan("whatsapp"))
route("POST", "/api/whatsapp/send-file")(vatan("whatsapp-file"))


class Handler(BaseHTTPRequestHandler):
    def _serve(self):
        handler = ROUTES.get((self.command, self.path.split("?")[0]))
        if handler is None:
            return self._answer(404, {"error": "not found"})
        body = self._body()
        try:
            form = parse_form(self.headers.get("Content-Type") or "", body)
        except ValueError as e:
            return self._answer(400, {"error": str(e)})
        self._answer(*handler(form))

    def _body(self):
        if self.headers.get("Transfer-Encoding", "").lower() != "chunked":
            return self.rfile.read(int(self.headers.get("Content-Length") or 0))
        body = b""
        while size := int(self.rfile.readline().split(b";")[0], 16):
            body += self.rfile.read(size)
            self.rfile.readline()
        self.rfile.readline()
        return body

    def _answer(self, status, obj):
        data = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = do_PUT = do_DELETE = _serve


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--record", help="file that each received message is appended to (JSON lines)")
    _args = parser.parse_args()
    ThreadingHTTPServer(("127.0.0.1", _args.port), Handler).serve_forever()
