#!/usr/bin/env python3
"""Stand-in for outside HTTP services ChronoBackup talks to, which can't be had here.

Vatan messaging service (used by 007 VatanNotificationClient): POST api/sms/send and
api/whatsapp/send (JSON) and api/whatsapp/send-file (multipart). A missing or blank apiKey gets
401; otherwise each message is recorded (a JSON line appended to --record, and a log line on
stderr) and answered 200.

The product's SaaS API (used by AgentIdentityService, the start-up device checks,
NotificationPublisher and SaaSClient): an agent registers with one of the --api-key keys and gets
its tenant (derived from the key, so stable), a new agent token for its device (kept in memory),
the S3 server's address and keys (the tenant's bucket, named by its identifier, is created there),
and the tenant's settings (--setting NAME=VALUE overrides the defaults in SETTINGS). Device status
answers by the Bearer token; --revoked and --force-upgrade mark devices. check-hash and quota look
at the tenant's objects (TENANT/...) in the S3 server. Published results are recorded like the
messages. GET /ip answers the caller's address as plain text, as api.ipify.org does.

Updates (used by the UI's UpdateService at the registration's applicationUpdateUrl, /updates):
--updates DIR holds one folder per version with that version's program files. GET /updates/latest
answers the highest version name as text; GET /updates/{version} answers that folder as a zip.

Routes are added with the @route(method, path) decorator ({name} in the path matches one segment);
a handler takes the request's form (JSON object or multipart fields), the request and the path's
names, and returns (status, answer object, text, or bytes sent as a zip).

    python3 stubs/saas_standin.py --port 5070 --record /tmp/vatan.jsonl \
        --api-key 11111111-1111-1111-1111-111111111111 --s3-endpoint http://127.0.0.1:5055
"""
import argparse
import base64
import email
import email.policy
import hashlib
import io
import json
import os
import re
import secrets
import sys
import threading
import urllib.parse
import uuid
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

import boto3

ROUTES = []
TOKENS = {}  # device id -> its current agent token
_lock = threading.Lock()
_args = None

NOTIFICATION = ("SmsActiveProvider SmsVatanApiKey SmsVatanSender SmsTwilioAccountSid SmsTwilioAuthToken "
                "SmsTwilioFromNumber WhatsAppActiveProvider WhatsAppVatanApiKey WhatsAppVatanRegisteredPhone "
                "WhatsAppVatanPassword WhatsAppVatanRegId WhatsAppTwilioSid WhatsAppTwilioToken "
                "WhatsAppTwilioFromNumber")
SETTINGS = {"applicationVersion": "1.0.0", "defaultDatabaseRetentionDays": 30, "defaultFileRetentionDays": 30,
            "enforceStrongPassword": True, "minPasswordLength": 8, "passwordExpiryDays": 90,
            **{"notification" + n: "" for n in NOTIFICATION.split()},
            "notificationTimeoutSeconds": 30, "notificationAddCancelLink": False}


def route(method, path):
    pattern = re.compile(re.sub(r"\{(\w+)\}", r"(?P<\1>[^/]+)", path) + "$", re.IGNORECASE)

    def add(handler):
        ROUTES.append((method, pattern, handler))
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
    def handle(form, req):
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


def tenant_of(api_key):
    """The tenant of a known api key, None for any other."""
    key = str(api_key or "").lower()
    return str(uuid.uuid5(uuid.NAMESPACE_URL, "chrono-tenant:" + key)) if key in _args.api_key else None


@route("POST", "/api/tenants/register-agent")
def register(form, req):
    key = str(form.get("apiKey") or "").lower()
    tenant = tenant_of(key)
    if tenant is None:
        return 401, "Geçersiz API anahtarı."
    TOKENS[form.get("deviceId")] = token = secrets.token_urlsafe(32)
    record({"route": "register-agent", **{k: v for k, v in form.items() if k != "apiKey"}})
    derive = lambda what: hashlib.sha256(f"{what}:{key}".encode()).hexdigest()
    s3().create_bucket(Bucket="tenant-" + tenant[:8])
    return 200, {**SETTINGS, "tenantId": tenant, "tenantIdentifier": "tenant-" + tenant[:8], "agentToken": token,
                 "message": None, "cloudEndpoint": _args.s3_endpoint, "accessKey": _args.s3_access_key,
                 "secretKey": _args.s3_secret_key, "applicationUpdateUrl": f"http://{req.headers['Host']}/updates",
                 "masterPassword": derive("master"), "salt": derive("salt")}


def device_status(req, device_id=None):
    auth = req.headers.get("Authorization") or ""
    device = next((d for d, t in TOKENS.items() if auth == "Bearer " + t), None)
    if device is None:
        return 401, "Geçersiz veya süresi dolmuş agent token."
    if device_id not in (None, device):
        return 403, "Token bu cihaza ait değil."
    revoked = device in _args.revoked
    return 200, {"isRevoked": revoked, "reason": "Cihaz yönetici tarafından iptal edildi." if revoked else None,
                 "isAuthorized": not revoked, "securityMessage": None, "forceUpgrade": device in _args.force_upgrade}


route("GET", "/api/devices/status/{deviceId}")(lambda form, req, deviceId: device_status(req, deviceId))
route("GET", "/api/agent/status")(lambda form, req: device_status(req))


def publish(kind):
    def handle(form, req):
        if form.get("pdfContent"):
            form["pdfContent"] = {"size": len(base64.b64decode(form["pdfContent"]))}
        record({"route": kind, **form})
        return 200, {"status": "ok"}
    return handle


route("POST", "/api/v1/Messaging/publish-backup-result")(publish("publish-backup-result"))
route("POST", "/api/v1/Messaging/publish-threat-result")(publish("publish-threat-result"))


def s3():
    return boto3.client("s3", endpoint_url=_args.s3_endpoint, region_name="us-east-1",
                        aws_access_key_id=_args.s3_access_key, aws_secret_access_key=_args.s3_secret_key)


def tenant_objects(tenant):
    """Every object under TENANT/ in every bucket of the S3 server."""
    client = s3()
    for bucket in client.list_buckets()["Buckets"]:
        for page in client.get_paginator("list_objects_v2").paginate(Bucket=bucket["Name"], Prefix=tenant + "/"):
            yield from page.get("Contents", [])


def agent_key(handler):
    def handle(form, req, **names):
        tenant = tenant_of(req.headers.get("X-Agent-Key"))
        return (401, "Geçersiz X-Agent-Key.") if tenant is None else handler(tenant, **names)
    return handle


@route("GET", "/api/v1/storage/check-hash/{hash}")
@agent_key
def check_hash(tenant, hash):
    found = any(o["Key"].endswith("/chunks/" + hash) for o in tenant_objects(tenant))
    return (200, {"exists": True}) if found else (404, {"exists": False})


@route("GET", "/api/v1/tenant/quota")
@agent_key
def quota(tenant):
    return 200, {"availableBytes": max(0, _args.quota_bytes - sum(o["Size"] for o in tenant_objects(tenant)))}


route("GET", "/ip")(lambda form, req: (200, req.client_address[0]))


def versions():
    root = _args.updates
    return [v for v in os.listdir(root) if os.path.isdir(os.path.join(root, v))] if root and os.path.isdir(root) else []


@route("GET", "/updates/latest")
def latest(form, req):
    found = versions()
    return (200, max(found, key=lambda v: tuple(map(int, v.split("."))))) if found else (404, "Sürüm yok.")


@route("GET", "/updates/{version}")
def package(form, req, version):
    if version not in versions():
        return 404, "Sürüm yok."
    folder, data = os.path.join(_args.updates, version), io.BytesIO()
    with zipfile.ZipFile(data, "w") as z:
        for root, _, files in os.walk(folder):
            for f in files:
                z.write(os.path.join(root, f), os.path.relpath(os.path.join(root, f), folder))
    return 200, data.getvalue()


class Handler(BaseHTTPRequestHandler):
    def _serve(self):
        path = urllib.parse.unquote(self.path.split("?")[0])
        for method, pattern, handler in ROUTES:
            match = pattern.match(path)
            if method == self.command and match:
                break
        else:
            return self._answer(404, {"error": "not found"})
        body = self._body()
        try:
            form = parse_form(self.headers.get("Content-Type") or "", body)
        except ValueError as e:
            return self._answer(400, {"error": str(e)})
        self._answer(*handler(form, self, **match.groupdict()))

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
        text, raw = isinstance(obj, str), isinstance(obj, bytes)
        data = obj if raw else (obj if text else json.dumps(obj, ensure_ascii=False)).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/zip" if raw else
                         ("text/plain" if text else "application/json") + "; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = _serve


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--record", help="file that each received message is appended to (JSON lines)")
    parser.add_argument("--api-key", action="append", default=[], type=lambda k: str(uuid.UUID(k)),
                        help="a tenant's api key (GUID) that registration accepts; repeatable")
    parser.add_argument("--s3-endpoint", default="http://127.0.0.1:5055")
    parser.add_argument("--s3-access-key", default="test")
    parser.add_argument("--s3-secret-key", default="test")
    parser.add_argument("--revoked", action="append", default=[], help="device id answered as revoked; repeatable")
    parser.add_argument("--force-upgrade", action="append", default=[], help="device id that must upgrade; repeatable")
    parser.add_argument("--quota-bytes", type=int, default=10 * 2**30, help="each tenant's storage quota")
    parser.add_argument("--setting", action="append", default=[], metavar="NAME=VALUE",
                        help="overrides one of SETTINGS in the registration answer; repeatable")
    parser.add_argument("--updates", help="folder of update packages, one folder per version")
    _args = parser.parse_args()
    for name, value in (s.split("=", 1) for s in _args.setting):
        kind = type(SETTINGS[name])
        SETTINGS[name] = value.lower() == "true" if kind is bool else kind(value)
    ThreadingHTTPServer(("127.0.0.1", _args.port), Handler).serve_forever()
