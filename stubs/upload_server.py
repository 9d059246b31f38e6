#!/usr/bin/env python3
"""Stand-in for the recordings' upload server, which can't be had here.

Listens on 127.0.0.1 and takes the multipart POST that ServerAPI.SendData sends: id, pass (the
SHA-256 of the password in uppercase hex, as the settings store it), patient_id, patient_name,
start_date and file. It checks the account, stores the file byte for byte with its patient data
beside it (NNN_<name> and NNN_<name>.json) and answers {"error": bool, "message": str}.

    python3 stubs/upload_server.py PORT ID PASSWORD FOLDER

PORT 0 takes a free port; the first line printed names the port it listens on.
"""
import hashlib
import json
import os
import sys
from email import message_from_bytes
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, HTTPServer

port, login_id, password, folder = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
pass_hash = hashlib.sha256(password.encode("utf-8")).hexdigest().upper()


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        head = "Content-Type: " + self.headers.get("Content-Type", "") + "\r\n\r\n"
        form = message_from_bytes(head.encode() + body, policy=HTTP)
        fields, upload = {}, None
        if form.is_multipart():
            for part in form.iter_parts():
                name = part.get_param("name", header="content-disposition")
                if part.get_filename():
                    upload = (os.path.basename(part.get_filename()), part.get_payload(decode=True))
                else:
                    fields[name] = part.get_payload(decode=True).decode(part.get_content_charset() or "utf-8")
        if fields.get("id") != login_id or fields.get("pass") != pass_hash:
            return self.answer(403, True, "IDまたはパスワードが違います。")
        if upload is None:
            return self.answer(400, True, "ファイルがありません。")
        stored = "%03d_%s" % (len(os.listdir(folder)) // 2 + 1, upload[0])
        with open(os.path.join(folder, stored), "wb") as f:
            f.write(upload[1])
        data = {k: fields.get(k, "") for k in ("patient_id", "patient_name", "start_date")}
        with open(os.path.join(folder, stored + ".json"), "w", encoding="utf-8") as f:
            json.dump(data, f, ensure_ascii=False)
        self.answer(200, False, "受信しました。")

    def answer(self, status, error, message):
        out = json.dumps({"error": error, "message": message}).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)


os.makedirs(folder, exist_ok=True)
server = HTTPServer(("127.0.0.1", port), Handler)
print("listening on 127.0.0.1:%d" % server.server_port, flush=True)
server.serve_forever()
