#!/usr/bin/env python3
"""Stand-in for the CCR crash-report server (crashreports.example), which can't be had here.

Usage: ccr_server.py PORT FOLDER
Listens on 127.0.0.1:PORT and takes the multipart POSTs that FileUploadManager.SendToCCRServer writes to
/crashLog/upload/crashdata/ (reached through the http_proxy setting, so the request line holds the whole URL).
Keeps each uploaded file (the upload_crash[] part, its content as sent) in FOLDER, and the form fields that came
with it as name=value lines in FILE.fields; answers 200 with a line naming what it kept, 400 to a post with no file.
"""
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

FOLDER = sys.argv[2]


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def do_POST(self):
        body = self.rfile.read(int(self.headers['Content-Length']))
        if urlsplit(self.path).path != '/crashLog/upload/crashdata/':
            return self.answer(404, 'no such path: ' + self.path)
        boundary = self.headers.get_param('boundary') or ''
        fields, files = {}, {}
        for part in body.split(b'--' + boundary.encode()):
            head, sep, content = part.partition(b'\r\n\r\n')
            name = re.search(rb'name="([^"]*)"', head)
            if not sep or not name:
                continue
            content = content[:-2] if content.endswith(b'\r\n') else content
            filename = re.search(rb'filename="([^"]*)"', head)
            if filename:
                files[os.path.basename(filename.group(1).decode())] = content
            else:
                fields[name.group(1).decode()] = content.decode()
        if not files:
            return self.answer(400, 'no file part')
        for filename, content in files.items():
            with open(os.path.join(FOLDER, filename), 'wb') as kept:
                kept.write(content)
            with open(os.path.join(FOLDER, filename + '.fields'), 'w') as kept:
                kept.writelines('%s=%s\n' % field for field in fields.items())
        self.answer(200, 'kept %s with %s' % (', '.join(files), ', '.join('%s=%s' % f for f in fields.items())))

    def answer(self, code, text):
        data = (text + '\n').encode()
        self.send_response(code)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    os.makedirs(FOLDER, exist_ok=True)
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
