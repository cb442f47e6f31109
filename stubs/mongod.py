#!/usr/bin/python3
# Stand-in for a MongoDB server, for tests and tries only: it speaks the wire protocol
# (OP_QUERY/OP_REPLY handshake, OP_MSG) on 127.0.0.1 and hands every command to one in-memory
# mongomock client, which does the matching, updating and aggregation. Data is lost on exit.
# Start it with Debian's python3 (python3-mongomock, python3-pymongo): stubs/mongod.py --port N
import argparse
import datetime
import itertools
import socketserver
import struct
import sys
import threading

import bson
import mongomock
from bson.binary import UuidRepresentation
from bson.codec_options import CodecOptions
from bson.son import SON

OPTIONS = CodecOptions(document_class=SON, uuid_representation=UuidRepresentation.UNSPECIFIED)
OP_REPLY, OP_QUERY, OP_MSG = 1, 2004, 2013
FIRST_BATCH = 101

client = mongomock.MongoClient()
lock = threading.Lock()
cursors = {}
cursor_ids = itertools.count(1)
request_ids = itertools.count(1)
connection_ids = itertools.count(1)


def decode_all(data):
    docs, pos = [], 0
    while pos < len(data):
        size = struct.unpack_from("<i", data, pos)[0]
        docs.append(bson.decode(data[pos:pos + size], codec_options=OPTIONS))
        pos += size
    return docs


def literal_nulls(stage):
    # mongomock gives the whole document back for a $project value null
    if "$project" in stage:
        stage["$project"] = SON((k, {"$literal": None} if v is None else v)
                                for k, v in stage["$project"].items())
    return stage


def cursor_reply(ns, docs, batch_size, key):
    batch_size = batch_size or (FIRST_BATCH if key == "firstBatch" else len(docs))
    batch, rest = docs[:batch_size], docs[batch_size:]
    cursor_id = 0
    if rest:
        cursor_id = bson.int64.Int64(next(cursor_ids))
        cursors[cursor_id] = (ns, rest)
    return {"cursor": {"id": bson.int64.Int64(cursor_id), "ns": ns, key: batch}, "ok": 1.0}


def update(col, spec):
    q, u = spec.get("q", {}), spec["u"]
    upsert, multi = spec.get("upsert", False), spec.get("multi", False)
    if not any(k.startswith("$") for k in u):
        return col.replace_one(q, u, upsert=upsert)
    return (col.update_many if multi else col.update_one)(q, u, upsert=upsert)


def run(cmd):
    name = next(iter(cmd))
    lname = name.lower()
    db = client[cmd.get("$db", "admin")]
    if lname in ("ismaster", "hello"):
        return {"ismaster": True, "isWritablePrimary": True, "helloOk": True,
                "maxBsonObjectSize": 16777216, "maxMessageSizeBytes": 48000000,
                "maxWriteBatchSize": 100000, "localTime": datetime.datetime.utcnow(),
                "logicalSessionTimeoutMinutes": 30, "connectionId": next(connection_ids),
                "minWireVersion": 0, "maxWireVersion": 17, "readOnly": False, "ok": 1.0}
    if lname in ("ping", "endsessions"):
        return {"ok": 1.0}
    if lname == "buildinfo":
        return {"version": "6.0.0", "versionArray": [6, 0, 0, 0], "ok": 1.0}
    if name == "getMore":
        ns, docs = cursors.pop(cmd["getMore"], ("", []))
        return cursor_reply(ns, docs, cmd.get("batchSize"), "nextBatch")
    if name == "killCursors":
        for cursor_id in cmd.get("cursors", []):
            cursors.pop(cursor_id, None)
        return {"cursorsKilled": cmd.get("cursors", []), "ok": 1.0}
    col = db[cmd[name]] if isinstance(cmd[name], str) else None
    ns = "%s.%s" % (db.name, cmd[name])
    if name == "find":
        found = col.find(cmd.get("filter", {}), cmd.get("projection"))
        if cmd.get("sort"):
            found = found.sort(list(cmd["sort"].items()))
        found = found.skip(cmd.get("skip", 0)).limit(abs(cmd.get("limit", 0)))
        docs = list(found)
        if cmd.get("singleBatch"):
            return cursor_reply(ns, docs, len(docs), "firstBatch")
        return cursor_reply(ns, docs, cmd.get("batchSize"), "firstBatch")
    if name == "aggregate":
        pipeline = [literal_nulls(stage) for stage in cmd["pipeline"]]
        return cursor_reply(ns, list(col.aggregate(pipeline)), cmd["cursor"].get("batchSize"), "firstBatch")
    if name == "count":
        return {"n": col.count_documents(cmd.get("query") or {}), "ok": 1.0}
    if name == "insert":
        n, errors = 0, []
        for i, doc in enumerate(cmd["documents"]):
            try:
                col.insert_one(doc)
                n += 1
            except mongomock.DuplicateKeyError as e:
                errors.append({"index": i, "code": 11000, "errmsg": str(e)})
                if cmd.get("ordered", True):
                    break
        return dict({"n": n, "ok": 1.0}, **({"writeErrors": errors} if errors else {}))
    if name == "update":
        n, modified, upserted = 0, 0, []
        for i, spec in enumerate(cmd["updates"]):
            res = update(col, spec)
            if res.upserted_id is not None:
                upserted.append({"index": i, "_id": res.upserted_id})
                n += 1
            else:
                n += res.matched_count
                modified += res.modified_count
        return dict({"n": n, "nModified": modified, "ok": 1.0}, **({"upserted": upserted} if upserted else {}))
    if name == "delete":
        n = 0
        for spec in cmd["deletes"]:
            n += (col.delete_one if spec.get("limit") == 1 else col.delete_many)(spec["q"]).deleted_count
        return {"n": n, "ok": 1.0}
    if name == "createIndexes":
        for index in cmd["indexes"]:
            col.create_index(list(index["key"].items()), name=index.get("name"), unique=index.get("unique", False))
        return {"ok": 1.0}
    if name == "listIndexes":
        indexes = [dict(info, name=name, key=SON(info["key"]), v=2) for name, info in col.index_information().items()]
        return cursor_reply(ns, indexes, 0, "firstBatch")
    return {"ok": 0.0, "errmsg": "no such command: '%s'" % name, "code": 59}


def answer(cmd):
    with lock:
        try:
            return run(cmd)
        except Exception as e:
            return {"ok": 0.0, "errmsg": "%s: %s" % (type(e).__name__, e), "code": 2}


class Handler(socketserver.BaseRequestHandler):
    def read(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                raise EOFError()
            data += chunk
        return data

    def send(self, request_id, op_code, payload):
        header = struct.pack("<iiii", 16 + len(payload), next(request_ids), request_id, op_code)
        self.request.sendall(header + payload)

    def handle(self):
        try:
            while True:
                length, request_id, _, op_code = struct.unpack("<iiii", self.read(16))
                body = self.read(length - 16)
                if op_code == OP_QUERY:
                    pos = body.index(b"\0", 4) + 1
                    db = body[4:pos - 1].decode().split(".")[0]
                    cmd = decode_all(body[pos + 8:])[0]
                    cmd = cmd.get("$query", cmd)
                    cmd["$db"] = db
                    reply = bson.encode(answer(cmd), codec_options=OPTIONS)
                    self.send(request_id, OP_REPLY, struct.pack("<iqii", 0, 0, 0, 1) + reply)
                elif op_code == OP_MSG:
                    flags, pos = struct.unpack_from("<I", body)[0], 4
                    end = len(body) - (4 if flags & 1 else 0)
                    cmd, sequences = None, {}
                    while pos < end:
                        kind, size = body[pos], struct.unpack_from("<i", body, pos + 1)[0]
                        if kind == 0:
                            cmd = bson.decode(body[pos + 1:pos + 1 + size], codec_options=OPTIONS)
                        else:
                            ident_end = body.index(b"\0", pos + 5)
                            sequences[body[pos + 5:ident_end].decode()] = decode_all(body[ident_end + 1:pos + 1 + size])
                        pos += 1 + size
                    cmd.update(sequences)
                    reply = bson.encode(answer(cmd), codec_options=OPTIONS)
                    self.send(request_id, OP_MSG, struct.pack("<I", 0) + b"\0" + reply)
                else:
                    return
        except (EOFError, ConnectionError):
            return


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def main():
    parser = argparse.ArgumentParser(description="MongoDB stand-in over mongomock")
    parser.add_argument("--port", type=int, default=27017)
    args = parser.parse_args()
    with Server(("127.0.0.1", args.port), Handler) as server:
        print("mongod stand-in listening on 127.0.0.1:%d" % args.port, flush=True)
        server.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
