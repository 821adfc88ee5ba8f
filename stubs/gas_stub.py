"""Stand-in for the Google Apps Script web app (Drive files and logs) and the Firebase
Realtime Database REST endpoint that PELBETOR talks to. Google's services cannot be had here.
DIR mirrors the Drive: one folder per v_GasFolder name, plus whatever paths get written.
Start: python3 stubs/gas_stub.py --port P --root DIR   (binds 127.0.0.1)
"""
import argparse
import gzip
import hashlib
import json
import os
import uuid
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs, unquote, quote

ROOT = "."
FIREBASE = {}


def safe_path(*parts):
    path = os.path.realpath(os.path.join(ROOT, *[p.strip("/\\") for p in parts]))
    if path != os.path.realpath(ROOT) and not path.startswith(os.path.realpath(ROOT) + os.sep):
        return None
    return path


def gas_file(base, rel):
    with open(os.path.join(base, rel), "rb") as f:
        md5 = hashlib.md5(f.read()).hexdigest()
    return {"name": os.path.basename(rel), "md5Checksum": md5, "downloadUrl": base_url + "/file/" + quote(rel)}


def as_version(text):
    try:
        return tuple(int(x) for x in text.split("."))
    except ValueError:
        return ()


class Handler(BaseHTTPRequestHandler):
    def answer(self, body, code=200, kind="application/json"):
        data = body if isinstance(body, bytes) else body.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")

    def file_json(self, rel):
        path = safe_path(rel)
        if path is None or not os.path.isfile(path):
            return self.answer("")
        self.answer(json.dumps(gas_file(ROOT, os.path.relpath(path, ROOT))))

    def do_GET(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/.json":
            return self.answer(json.dumps(FIREBASE))
        if url.path.startswith("/file/"):
            path = safe_path(unquote(url.path[len("/file/"):]))
            if path is None or not os.path.isfile(path):
                return self.answer("", 404)
            with open(path, "rb") as f:
                return self.answer(gzip.compress(f.read()), kind="application/octet-stream")
        method = q.get("method")
        if method == "CreateTextFileInFolder":
            return self.answer("{}")
        if method == "GetFileInFolder":
            return self.file_json(os.path.join(q.get("folder", ""), q.get("name", "")))
        if "name" in q:
            return self.file_json(os.path.join("ApplicationExe", q["name"]))
        if "nameExe" in q:
            return self.update_info(q["nameExe"], q.get("version", ""))
        self.answer("", 404)

    def update_info(self, name_exe, asked):
        folder = safe_path("HosApplication", name_exe)
        info = {"version": "0.0.0.0", "changelog": "", "mandatory": False, "url": ""}
        if folder and os.path.isdir(folder):
            with open(os.path.join(folder, "version.txt"), encoding="utf-8") as f:
                info["version"] = f.read().strip()
            files = [gas_file(ROOT, os.path.relpath(os.path.join(folder, n), ROOT))
                     for n in sorted(os.listdir(folder)) if n != "version.txt"]
            if as_version(info["version"]) > as_version(asked):
                info["url"] = json.dumps(files)
        self.answer(json.dumps(info))

    def do_POST(self):
        url = urlsplit(self.path)
        if url.path == "/.json":
            key = "-" + uuid.uuid4().hex[:19]
            FIREBASE[key] = json.loads(self.body())
            return self.answer(json.dumps({"name": key}))
        if parse_qs(url.query).get("method") == ["CreateTextFileInFolder"]:
            data = json.loads(self.body())
            path = safe_path(data.get("path") or "", data.get("name") or "")
            if path is None:
                return self.answer("", 400)
            os.makedirs(os.path.dirname(path), exist_ok=True)
            with open(path, "w", encoding="utf-8") as f:
                f.write(data.get("content") or "")
            return self.answer(json.dumps(gas_file(ROOT, os.path.relpath(path, ROOT))))
        self.answer("", 404)

    def do_PATCH(self):
        fields = json.loads(self.body())
        FIREBASE.update(fields)
        self.answer(json.dumps(fields))

    def do_DELETE(self):
        FIREBASE.clear()
        self.answer("null")


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--root", default=".")
    a = parser.parse_args()
    ROOT = os.path.abspath(a.root)
    base_url = "http://127.0.0.1:%d" % a.port
    ThreadingHTTPServer(("127.0.0.1", a.port), Handler).serve_forever()
