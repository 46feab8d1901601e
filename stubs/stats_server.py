#!/usr/bin/env python3
"""Stand-in for the stats server and the analytics service, which can't be reached here.

It keeps sensors, their reports and the analytics events in memory and prints each request.
Start it, then the sensor with SENSOR_SERVER=http://127.0.0.1:PORT/ (the port is the first
argument, 8765 by default). POST /activate?code=C&uid=U does what the user does on the website;
GET /state shows all that it keeps.
"""
import email.parser
import json
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

sensors = {}  # token -> {"code", "token", "activated", "uid", "live", "spawns", "replays"}
events = []


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def parts(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        print(self.command, self.path, body[:200], flush=True)
        return url.path.rstrip("/"), query, body

    def activated_sensor(self, query):
        sensor = sensors.get(query.get("sensor_id"))
        return sensor if sensor and sensor["activated"] else None

    def do_GET(self):
        path, query, _ = self.parts()
        if path == "/api/sensor":
            sensor = sensors.get(query.get("sensor_id"))
            if not sensor:
                return self.reply(401, {"error": {"status": 401}})
            answer = {"token": sensor["token"], "activated": sensor["activated"]}
            if sensor["activated"]:
                answer["user"] = {"uid": sensor["uid"]}
            return self.reply(200, {"sensor": answer})
        if path == "/state":
            return self.reply(200, {"sensors": list(sensors.values()), "events": events})
        self.reply(404, {"error": {"status": 404}})

    def do_POST(self):
        path, query, body = self.parts()
        if path == "/api/sensor":
            code = "%06d" % secrets.randbelow(1000000)
            while any(s["code"] == code for s in sensors.values()):
                code = "%06d" % secrets.randbelow(1000000)
            token = secrets.token_hex(16)
            sensors[token] = {"code": code, "token": token, "activated": False, "uid": None,
                              "live": None, "spawns": [], "replays": []}
            return self.reply(200, {"sensor": {"code": code, "token": token}})
        if path == "/activate":
            sensor = next((s for s in sensors.values() if s["code"] == query.get("code")), None)
            if not sensor or not query.get("uid"):
                return self.reply(404, {"error": {"status": 404}})
            sensor["activated"], sensor["uid"] = True, query["uid"]
            return self.reply(200, {"sensor": sensor})
        if path in ("/api/live", "/api/spawns"):
            sensor = self.activated_sensor(query)
            if not sensor:
                return self.reply(401, {"error": {"status": 401}})
            report = json.loads(body)
            if path == "/api/live":
                sensor["live"] = report["live"]
            else:
                sensor["spawns"].append(report["spawn"])
            return self.reply(200, {})
        if path == "/api/replays":
            sensor = self.activated_sensor(query)
            if not sensor:
                return self.reply(401, {"error": {"status": 401}})
            head = ("Content-Type: %s\r\n\r\n" % self.headers["Content-Type"]).encode()
            form = email.parser.BytesParser().parsebytes(head + body)
            files = [p for p in form.get_payload() if p.get_filename()]
            sensor["replays"].append({"size": len(files[0].get_payload(decode=True))})
            return self.reply(200, {})
        if path == "/2/httpapi":
            sent = json.loads(body)["events"]
            events.extend(sent)
            return self.reply(200, {"code": 200, "events_ingested": len(sent)})
        self.reply(404, {"error": {"status": 404}})


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8765
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
