#!/usr/bin/env python3
"""Stand-in for the application server: answers the client's bws.* XML-RPC calls on 127.0.0.1 from a
scenario folder and logs each call. Scenario: scenario.json (users, trustedTokens, processes with their
dialog XML, icon and overlay, updatingSeconds, compression none|raw|gzip, channel longpoll|stream|websocket
(the back channel that the stand-in offers), longPollHoldSeconds, pushDelaySeconds, gatewayTimeoutSeconds,
logicalCloseSeconds, minClientVersion, closeable, realServer, sessionCookie, slaveHost, timing),
replies/<method>.xml (reply to a command or event method), replies/<method>.push.xml (queued for the back
channel: the next longPollRequest, the comet stream GET /comet/<sid> or the websocket
ws://host:port/comet/<sid>, in the compression that the session asked for at login),
replies/<process id>.start.xml (sent with the dialog of a starting process),
resources/<relUrl>, data/<id> (process data; what the client sends is kept there as
data/in-*), serverVersion (named by getServerState; the client keeps its disk image cache per host and version).
Session edges (options below, or the same keys in scenario.json): fail (commands that fail N times),
failWith (fault or an HTTP status), proxyAuth (user:password: 407 until a request carries them),
https (self-signed certificate made at start), sessionSeconds (the server ends each session).
SIGUSR1 closes the port (the server is down, sessions kept), SIGUSR2 opens it again.
Start: python3 stubs/appserver/appserver.py --port 8090 [--channel websocket] stubs/appserver/scenario"""
import argparse, base64, binascii, fnmatch, gzip, hashlib, io, json, mimetypes, os, re, signal, ssl, struct, subprocess, tempfile, threading, time, uuid
from socketserver import ThreadingMixIn
from xml.dom import minidom
from xml.sax.saxutils import escape
from urllib.parse import parse_qs, urlsplit
from xmlrpc.client import Binary, Fault, dumps, loads
from xmlrpc.server import SimpleXMLRPCRequestHandler, SimpleXMLRPCServer

# Wire names of the id-less cmds (the client's view runs cmd_<name>).
OPEN_DIALOG_CMD = "openDialog"
CLOSE_DIALOG_CMD = "closeDialog"
PROCESS_EVENT_CMD = "processEvent"
REPLY_ROOT = "response"
SUCCESS, LOGIN_FAILED, SESSION_INVALID, SERVER_BUSY_UPDATING = 0, -2, -3, -10
COMM_LOST = -771                      # a long poll's answer for a session that the server ended or doesn't know
RUNNING = 1
CHANNELS = ("longpoll", "stream", "websocket")
WS_GUID, WS_LOGICAL_CLOSE = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11", 4002

COND = threading.Condition()          # guards everything below; long polls wait on it
SESSIONS, METHODS, _tl = {}, {}, threading.local()
CFG, DIR, STARTED, SERVER = {}, ".", time.time(), None
FAILS, PAUSED = {}, threading.Event()    # commands still to fail; set while the port is closed
_next = {"sid": 100, "hPrc": 0}

def log(msg):
    print(time.strftime("%H:%M:%S ") + msg, flush=True)

def show(v):
    if isinstance(v, Binary):
        v = v.data
    if isinstance(v, (bytes, bytearray)):
        return "<%d bytes>" % len(v)
    if isinstance(v, dict):
        return "{" + ", ".join("%s: %s" % (k, show(x)) for k, x in v.items()) + "}"
    if isinstance(v, list):
        return "[" + ", ".join(show(x) for x in v) + "]"
    r = repr(v)
    return r if len(r) <= 300 else r[:300] + "...(%d chars)" % len(r)

def bws(name, secret=()):
    """Registers f as bws.<name>; each call is logged with its arguments, headers and result."""
    def deco(f):
        def call(*args):
            h = getattr(_tl, "headers", None) or {}
            extra = "".join(" %s=%s" % (k, h[k]) for k in ("Request-ID", "prev-response-status", "Cookie") if h.get(k))
            log("bws.%s(%s)%s" % (name, ", ".join("***" if i in secret else show(a) for i, a in enumerate(args)), extra))
            try:
                r = f(*args)
            except Fault as x:
                log("  -> fault %d %s" % (x.faultCode, x.faultString))
                raise
            log("  -> " + show(r))
            return r
        METHODS["bws." + name] = call
        return f
    return deco

class Session:
    def __init__(self, user, spec):
        self.user, self.spec, self.procs, self.cur = user, spec, {}, -1
        self.queue, self.data, self.uploads, self.counts, self.alive, self.ended = [], {}, {}, {}, True, False
        q = parse_qs((spec or "").split("?", 1)[-1])   # the first of a repeated client arg counts
        self.channel = (q.get("BChannelType") or ["longpoll"])[0]
        self.ccomp = (q.get("BChannelCompression") or ["gzip"])[0]
        if self.ccomp not in ("none", "gzip", "impl"):
            log("  channel compression %s not served, raw instead" % self.ccomp)
            self.ccomp = "none"

def ses(sid):
    s = SESSIONS.get(sid)
    if s is None:
        raise Fault(SESSION_INVALID, "invalid session %s" % sid)
    return s

def read(*parts):
    with open(os.path.join(DIR, *parts), encoding="utf-8") as f:
        return f.read()

def updating():
    """Progress 0..99 while the scenario's update time runs, else None."""
    total = float(CFG.get("updatingSeconds", 0))
    done = time.time() - STARTED
    return int(100 * done / total) if done < total else None

def classes():
    return {p["id"]: p for p in CFG.get("processes", [])}

def class_info(p):
    return {"id": p["id"], "name": p.get("name", p["id"]), "description": p.get("description", "")}

def frags(s, name, args):
    """Children of replies/<name>.xml as XML text, with {argN}, {n} (calls so far), {ph} and {server} (this
    stand-in's URL) filled in."""
    if not re.fullmatch(r"\w[\w.-]*", name or "") or not os.path.isfile(os.path.join(DIR, "replies", name + ".xml")):
        return ""
    text = read("replies", name + ".xml")
    for i, a in enumerate(args):
        text = text.replace("{arg%d}" % i, escape(str(a)))
    text = re.sub(r"\{arg\d+\}", "", text)
    text = text.replace("{n}", str(s.counts.get(name.split(".")[0], 0))).replace("{ph}", str(s.cur))
    text = text.replace("{server}", "http://127.0.0.1:%d/" % SERVER.server_address[1])
    return "".join(c.toxml() for c in minidom.parseString(text.encode("utf-8")).documentElement.childNodes)

def encode(text):
    """Reply as the client's decode reads it: plain string, or bytes after a mode byte (0x66 gzip, 0x00 raw)."""
    mode, data = CFG.get("compression", "none"), text.encode("utf-8")
    if mode == "gzip":
        return Binary(b"\x66" + gzip.compress(data))
    return Binary(b"\x00" + data) if mode == "raw" else text

def push(s, text):
    if text:
        s.queue.append(text)
        COND.notify_all()

def start(s, cid):
    p = classes().get(cid)
    if p is None:
        return -1
    _next["hPrc"] += 1
    h = _next["hPrc"]
    s.procs[h] = {"handle": h, "classId": cid, "name": p.get("name", cid), "state": RUNNING, "started": time.time(),
                  "steps": []}
    s.cur = h
    return h

def prc_event(s, name, h, **extra):
    """A process event of BWPrcInfo with the process's parameters (icon and overlay from the scenario, the
    current step) as child elements."""
    p = s.procs.get(h, {"handle": h, "classId": "", "name": ""})
    c = classes().get(p["classId"], {})
    params = {"Handle": h, "ID": p["classId"], "DisplayName": p["name"], "Level": 0, "State": p.get("state", 0),
              "StartTime": int(p.get("started", time.time()) * 1000), "Current": str(h == s.cur).lower(),
              "VisualizationHints": "stateful", "IconSrc": c.get("icon"), "OverlaySrc": c.get("overlay"),
              "CurrentStep": p["steps"][-1][0] if p.get("steps") else None}
    params.update(extra)
    body = "".join("<%s>%s</%s>" % (k, escape(str(v)), k) for k, v in params.items() if v is not None)
    return '<cmd name="%s" event="%s" ph="%d">%s</cmd>' % (PROCESS_EVENT_CMD, name, h, body)

def session_event(s, sid, name):
    """sessionStarted / sessionFinished: a process event without a process."""
    return prc_event(s, name, -1, ID="", DisplayName=s.user, SessionID=sid, Current="false", State=RUNNING)

def dialog(s, h):
    """The process's current step, or its class's first dialog."""
    p = s.procs.get(h)
    if p and p["steps"]:
        return p["steps"][-1][1]
    text = read(classes()[p["classId"]]["dialog"]).replace("{slaveHost}", CFG.get("slaveHost", "")) if p else ""
    return minidom.parseString(text.encode("utf-8")).documentElement.toxml() if p else ""

def class_start(s, h):
    """replies/<process id>.start.xml: further commands that come with the dialog when a process of that id starts."""
    return frags(s, s.procs[h]["classId"] + ".start", [h])

def steps(s, out):
    """A root dialog (no owner, not modal) that a reply opens for a process is the process's next step: kept
    for B_PRV and told by commandChanged (CurrentStep = the dialog's id)."""
    extra = ""
    try:
        cmds = minidom.parseString(("<r>%s</r>" % out).encode("utf-8")).getElementsByTagName("cmd")
    except Exception as x:     # fragments whose prefixes were declared on their reply's root
        log("  (steps not read: %s)" % x)
        cmds = []
    for c in cmds:
        d = next((n for n in c.childNodes if n.nodeType == n.ELEMENT_NODE), None)
        h = int(c.getAttribute("ph") or -1)
        if c.getAttribute("name") != OPEN_DIALOG_CMD or c.hasAttribute("owner") or d is None \
                or d.getAttribute("modal") == "true" or h not in s.procs:
            continue
        s.procs[h]["steps"].append((d.getAttribute("id"), d.toxml()))
        extra += prc_event(s, "commandChanged", h, CurrentStep=d.getAttribute("id"))
    return out + extra

def back(s, h):
    """B_PRV: the process's previous step opens again; at the first step an error event says so."""
    p = s.procs.get(h)
    if p is None:
        return ""
    if len(p["steps"]) < 2:
        return prc_event(s, "error", h, ErrorCode=-1, ErrorName="Back", ErrorDetails="There is no previous step.")
    p["steps"].pop()
    sid, xml = p["steps"][-1]
    return '<cmd name="%s" ph="%d">%s</cmd>' % (OPEN_DIALOG_CMD, h, xml) + \
        prc_event(s, "commandChanged", h, CurrentStep=sid)

def finish(s, h):
    if h not in s.procs:
        return ""
    out = '<cmd name="%s" ph="%d"/>' % (CLOSE_DIALOG_CMD, h) + prc_event(s, "processFinished", h)
    s.procs.pop(h)
    s.data.pop(h, None)
    if s.cur == h:      # the last started of the others becomes current
        s.cur = max(s.procs) if s.procs else -1
        if s.cur > -1:
            out += prc_event(s, "processUpdated", s.cur)
    return out

def image_args(cmd, args):
    """Arguments holding base64 image data (a widget's submitted photo) are logged with their size and
    handed on as that size, e.g. "51234 bytes, PNG 400x300"."""
    out = []
    for i, a in enumerate(args):
        data = b""
        if isinstance(a, str) and len(a) > 64:
            try:
                data = base64.b64decode(a, validate=True)
            except (binascii.Error, ValueError):
                pass
        if data.startswith(b"\x89PNG\r\n\x1a\n") and len(data) >= 24:
            a = "%d bytes, PNG %dx%d" % ((len(data),) + struct.unpack(">II", data[16:24]))
        elif data.startswith(b"\xff\xd8"):
            a = "%d bytes, JPEG" % len(data)
        if data and a is not args[i]:
            log("  image data in %s arg %d: %s" % (cmd, i, a))
        out.append(a)
    return out

def command(s, cmd, args, sid):
    """Reply fragments for one command; the client's fixed process commands act on the session first."""
    args = image_args(cmd, args)
    s.counts[cmd] = s.counts.get(cmd, 0) + 1
    out, num = "", (int(args[0]) if args and str(args[0]).lstrip("-").isdigit() else s.cur)
    if cmd == "startProcess" and args:
        num = start(s, str(args[0]))
        cmd, args = "initProcess", [num]
    if cmd == "initProcess" and num in s.procs:
        s.cur = num
        out = prc_event(s, "processCreated", num) + prc_event(s, "processStarted", num)
        out += '<cmd name="%s" ph="%d">%s</cmd>' % (OPEN_DIALOG_CMD, num, dialog(s, num)) + class_start(s, num)
    elif cmd in ("selectProcess", "continueProcess") and num in s.procs:
        old, s.cur = s.cur, num
        out = (prc_event(s, "processUpdated", old) if old in s.procs and old != num else "") + \
            prc_event(s, "processUpdated", num)
    elif cmd in ("cancelProcess", "B_CAN"):
        out = finish(s, num if cmd == "cancelProcess" else s.cur)
    elif cmd == "requestLogout":
        out = session_event(s, sid, "sessionFinished")
    out += frags(s, cmd, args)
    out = back(s, s.cur) if cmd == "B_PRV" else steps(s, out)
    if not out:
        log("  (no reply for %s)" % cmd)
    later(s, frags(s, cmd + ".push", args))
    return out

def later(s, text):
    """Queues a push after pushDelaySeconds, as work that the server finishes after its reply."""
    def go():
        with COND:
            push(s, text)
    if text:
        threading.Timer(float(CFG.get("pushDelaySeconds", 0.5)), go).start()

def chan_data(s, text):
    """A back-channel message in the compression that the session asked for (BChannelCompression): the
    text's bytes, gzip, or impl (the mode byte 0x66, then gzip)."""
    data = text.encode("utf-8")
    if s.ccomp == "gzip":
        return gzip.compress(data)
    return b"\x66" + gzip.compress(data) if s.ccomp == "impl" else data

def take_push(s, seconds):
    """Waits (COND held) until something is queued, the session ends or the time passes; the queued
    fragments as one reply, or None."""
    end = time.time() + seconds
    while not s.queue and s.alive and time.time() < end:
        COND.wait(end - time.time())
    if not s.queue:
        return None
    out = "".join(s.queue)
    s.queue.clear()
    return "<%s>%s</%s>" % (REPLY_ROOT, out, REPLY_ROOT)

def long_poll(s):
    """longPollRequest: held until something is queued or the hold time passes; a proxy's gateway timeout
    shorter than that answers HTTP 504 instead of the empty reply."""
    if CFG["channel"] != "longpoll":
        raise Fault(COMM_LOST, "communication lost: the stand-in offers the %s channel" % CFG["channel"])
    hold, gate = float(CFG.get("longPollHoldSeconds", 3)), float(CFG.get("gatewayTimeoutSeconds", 0))
    out = take_push(s, min(hold, gate) if gate > 0 else hold)
    if s.ended:
        raise Fault(COMM_LOST, "session ended by the server")
    if out is None and 0 < gate < hold:
        _tl.status = 504
        log("  -> HTTP 504 (gateway timeout after %gs)" % gate)
    text = out or "<%s></%s>" % (REPLY_ROOT, REPLY_ROOT)
    return text if s.ccomp == "none" else Binary(chan_data(s, text))

def slow_down(cmds):
    """Waits the longest of the scenario's replyDelays (seconds by method) of these commands, as a busy
    server would, so that the client's queue holds what the user does meanwhile."""
    delays = CFG.get("replyDelays", {})
    wait = max([float(delays.get(c, 0)) for c, a in cmds] + [0])
    if wait:
        log("  (answering %s after %g s)" % (", ".join(c for c, a in cmds), wait))
        time.sleep(wait)

def reply(sid, cmds):
    t0 = time.time()
    slow_down(cmds)
    with COND:
        if sid not in SESSIONS and any(c == "longPollRequest" for c, a in cmds):
            raise Fault(COMM_LOST, "no session %s (ended by the server, or unknown)" % sid)
        s, t1 = ses(sid), time.time()
        if [c for c, a in cmds] == ["longPollRequest"]:
            return long_poll(s)
        t2 = time.time()
        out = "".join(command(s, c, list(a or []), sid) for c, a in cmds if c != "longPollRequest")
        return encode("<%s%s>%s</%s>" % (REPLY_ROOT, timing(t0, t1, t2), out, REPLY_ROOT))

def timing(t0, t1, t2):
    """With --timing, the reply root's server times in ms: processingTime (the whole call, replyDelays
    included), chunkExecutionTime (since the session was free), cmdExecutionTime (in the commands)."""
    if not CFG.get("timing"):
        return ""
    now = time.time()
    ms = lambda t: int((now - t) * 1000)
    return ' processingTime="%d" chunkExecutionTime="%d" cmdExecutionTime="%d"' % (ms(t0), ms(t1), ms(t2))

def ws_frame(opcode, data):
    n = len(data)
    head = struct.pack("!BB", 0x80 | opcode, n) if n < 126 else \
        struct.pack("!BBH", 0x80 | opcode, 126, n) if n < 65536 else struct.pack("!BBQ", 0x80 | opcode, 127, n)
    return head + data

def ws_read(f):
    """One frame from the client (masked): (opcode, payload), or None when the connection ends."""
    h = f.read(2)
    if len(h) < 2:
        return None
    n = h[1] & 0x7f
    if n >= 126:
        n = struct.unpack("!H" if n == 126 else "!Q", f.read(2 if n == 126 else 8))[0]
    mask = f.read(4) if h[1] & 0x80 else b"\0\0\0\0"
    data = f.read(n)
    return h[0] & 0x0f, bytes(b ^ mask[i % 4] for i, b in enumerate(data))

def serve_stream(h, sid, s):
    """The comet stream: an endless GET answer; raw zero-separated messages, or frames of an Int32
    (little-endian) length and the compressed message; a length of -1 ends it."""
    h.send_response(200)
    h.send_header("Content-Type", "application/octet-stream")
    h.send_header("Cache-Control", "no-cache")
    h.end_headers()
    log("comet stream of session %s opened (%s)" % (sid, s.ccomp))
    while True:
        with COND:
            out = take_push(s, 1)
            if out is None and not s.alive:
                break
        if out:
            data = chan_data(s, out)
            log("comet stream %s <- %d bytes" % (sid, len(data)))
            h.wfile.write(data + b"\0" if s.ccomp == "none" else struct.pack("<i", len(data)) + data)
            h.wfile.flush()
    if s.ccomp != "none":
        h.wfile.write(struct.pack("<i", -1))
    log("comet stream of session %s closed" % sid)

def serve_websocket(h, sid, s):
    """The websocket: each queued reply is one binary frame; the session's end closes it normally, an idle
    time of logicalCloseSeconds with the logical close (4002)."""
    key = h.headers.get("Sec-WebSocket-Key", "")
    h.protocol_version = "HTTP/1.1"
    h.send_response(101, "Switching Protocols")
    h.send_header("Upgrade", "websocket")
    h.send_header("Connection", "Upgrade")
    h.send_header("Sec-WebSocket-Accept", base64.b64encode(hashlib.sha1((key + WS_GUID).encode()).digest()).decode())
    h.end_headers()
    lock, gone = threading.Lock(), threading.Event()

    def send(opcode, data):
        with lock:
            h.wfile.write(ws_frame(opcode, data))
            h.wfile.flush()

    def reader():
        try:
            while not gone.is_set():
                fr = ws_read(h.rfile)
                if fr is None or fr[0] == 8:
                    log("websocket of session %s closed by the client" % sid)
                    break
                if fr[0] == 9:
                    send(10, fr[1])
        except (OSError, ValueError):
            pass        # the connection went with the handler
        gone.set()
        with COND:
            COND.notify_all()

    threading.Thread(target=reader, daemon=True).start()
    log("websocket of session %s opened (%s)" % (sid, s.ccomp))
    idle, code, why = float(CFG.get("logicalCloseSeconds", 0)), 1000, b"session ended"
    last = time.time()
    try:
        while not gone.is_set():
            with COND:
                out = take_push(s, 1)
                if out is None and not s.alive:
                    break
            if out:
                data = chan_data(s, out)
                log("websocket %s <- binary frame of %d bytes" % (sid, len(data)))
                send(2, data)
                last = time.time()
            elif idle > 0 and time.time() - last >= idle:
                code, why = WS_LOGICAL_CLOSE, b"logical close"
                break
        if not gone.is_set():
            log("websocket of session %s: close %d %s" % (sid, code, why.decode()))
            send(8, struct.pack("!H", code) + why)
            gone.wait(2)
    except OSError as x:
        log("websocket of session %s broken: %s" % (sid, x))

def serve_channel(h):
    """GET /comet/<sid>: the comet stream, or with an Upgrade header the websocket, when the stand-in
    offers that channel."""
    m = re.fullmatch(r"/comet/(-?\d+)", h.path.split("?")[0])
    ws = h.headers.get("Upgrade", "").lower() == "websocket"
    kind = "websocket" if ws else "stream"
    with COND:
        s = SESSIONS.get(int(m.group(1))) if m else None
    if s is None or CFG["channel"] != kind:
        log("GET %s refused (%s)" % (h.path, "no session" if s is None else "the stand-in offers the %s channel" % CFG["channel"]))
        h.send_error(404)
        return
    h.close_connection = True
    (serve_websocket if ws else serve_stream)(h, int(m.group(1)), s)

@bws("getServerState")
def get_server_state():
    p = updating()
    if p is None:
        return {"state": SUCCESS, "statusText": "ready", "progress": 100, "version": CFG.get("serverVersion", "1.0")}
    return {"state": SERVER_BUSY_UPDATING, "statusText": CFG.get("updateText", "Server update"), "progress": p,
            "version": CFG.get("serverVersion", "1.0")}

def new_session(user, spec):
    if updating() is not None:
        return SERVER_BUSY_UPDATING
    with COND:
        _next["sid"] += 1
        s = SESSIONS[_next["sid"]] = Session(user, spec)
        if s.channel != CFG["channel"]:
            log("  client asks for the %s channel, the stand-in offers %s" % (s.channel, CFG["channel"]))
        push(s, session_event(s, _next["sid"], "sessionStarted"))
        push(s, frags(s, "login.push", [user]))
        if CFG.get("sessionSeconds"):
            threading.Timer(float(CFG["sessionSeconds"]), end_session, [_next["sid"]]).start()
        return _next["sid"]

@bws("login", secret=(1,))
def login(user, passwd, lang, token, clientSpec, shellProcID, clientID, foreignKey):
    if CFG.get("users", {}).get(user) != passwd:
        return LOGIN_FAILED
    return new_session(user, clientSpec)

@bws("trustedLogin", secret=(0,))
def trusted_login(securityToken, lang, clientSpec, shellProcID, clientID, foreignKey):
    user = CFG.get("trustedTokens", {}).get(securityToken)
    return LOGIN_FAILED if user is None else new_session(user, clientSpec)

@bws("reconnect", secret=(1,))
def reconnect(sid, securityToken):
    return sid if sid in SESSIONS else SESSION_INVALID

@bws("logout")
def logout(sid, force):
    with COND:
        s = SESSIONS.pop(sid, None)
        if s is None:
            return SESSION_INVALID
        s.alive = False
        COND.notify_all()
        return SUCCESS

@bws("execCmd")
def exec_cmd(sid, cmd, args):
    return reply(sid, [(cmd, args)])

@bws("execStateCmd")
def exec_state_cmd(sid, stateID, cmd, args):
    return reply(sid, [(cmd, args)])

@bws("execCmdBundle")
def exec_cmd_bundle(sid, cmds):
    return reply(sid, [(c.get("method"), c.get("args")) for c in cmds])

@bws("execStateCmdBundle")
def exec_state_cmd_bundle(sid, stateID, cmds):
    return reply(sid, [(c.get("method"), c.get("args")) for c in cmds])

@bws("callPrcMethod")
def call_prc_method(sid, hPrc, methodName, args):
    with COND:
        if hPrc in ses(sid).procs:
            ses(sid).cur = hPrc
    return reply(sid, [(methodName, args)])

@bws("startProcess")
def start_process(sid, processName):
    with COND:
        return start(SESSIONS[sid], processName) if sid in SESSIONS else SESSION_INVALID

@bws("getAvailableProcesses")
def get_available_processes(sid, searchPattern):
    ses(sid)
    pat = (searchPattern or "*").lower()
    pat = pat if any(c in pat for c in "*?[") else "*" + pat + "*"
    return {"classes": [class_info(p) for p in classes().values()
                        if fnmatch.fnmatch(p["id"].lower(), pat) or fnmatch.fnmatch(p.get("name", "").lower(), pat)]}

@bws("getRunningProcesses")
def get_running_processes(sid):
    with COND:
        return {"instances": [dict(p) for p in ses(sid).procs.values()]}

@bws("getProcessClassInfo")
def get_process_class_info(sid, prcID):
    ses(sid)
    if prcID not in classes():
        raise Fault(-1, "unknown process class " + str(prcID))
    return class_info(classes()[prcID])

@bws("getProcessInstanceInfo")
def get_process_instance_info(sid, prcHndl):
    with COND:
        p = ses(sid).procs.get(prcHndl)
        if p is None:
            raise Fault(-1, "unknown process %s" % prcHndl)
        return dict(p)

@bws("killProcess")
def kill_process(sid, pid, force):
    with COND:
        s = SESSIONS.get(sid)
        if s is None:
            return SESSION_INVALID
        close = finish(s, pid)
        push(s, close)
        return SUCCESS if close else -1

@bws("getProcessData")
def get_process_data(sid, hPrc, dataFormat, subtype, id):
    with COND:
        fmt, data = ses(sid).data.get(hPrc, (dataFormat, None))
    if data is None:
        path = os.path.join(DIR, "data", os.path.basename(str(id)))
        if not id or not os.path.isfile(path):
            raise Fault(-1, "no data for process %s" % hPrc)
        with open(path, "rb") as f:
            data = f.read()
    return {"format": fmt, "subtype": subtype or "", "id": id or "", "data": Binary(bytes(data))}

def keep(name, data):
    """What the client sent, kept as data/in-<name>."""
    path = os.path.join(DIR, "data", "in-" + os.path.basename(str(name).replace("\\", "/")))
    with open(path, "wb") as f:
        f.write(data)
    log("  kept %s: %d bytes" % (path, len(data)))

@bws("setProcessData")
def set_process_data(sid, hPrc, data, dataFormat):
    with COND:
        if sid not in SESSIONS:
            return SESSION_INVALID
        SESSIONS[sid].data[hPrc] = (dataFormat, bytes(data))
        keep("process-%s.dat" % hPrc, bytes(data))
        return SUCCESS

@bws("sendFileChunk")
def send_file_chunk(sid, hPrc, filHndl, path, offset, bytesRead, totalLength, ready, data):
    with COND:
        s = SESSIONS.get(sid)
        if s is None:
            return SESSION_INVALID
        buf = s.uploads.setdefault((hPrc, filHndl), bytearray())
        buf[offset:offset + bytesRead] = bytes(data)[:bytesRead]
        if ready:
            s.data[hPrc] = (0, bytes(s.uploads.pop((hPrc, filHndl))))
            log("  upload of %s complete: %d bytes (client said %s)" % (path, len(s.data[hPrc][1]), totalLength))
            keep(path, s.data[hPrc][1])
        return SUCCESS

@bws("getResource")
def get_resource(sid, relUrl):
    ses(sid)
    base = os.path.realpath(os.path.join(DIR, "resources"))
    path = os.path.realpath(os.path.join(base, str(relUrl).split("?")[0].lstrip("/")))
    if not path.startswith(base + os.sep) or not os.path.isfile(path):
        # A resource that is not there comes back without data (a fault would be a communication error).
        log("  resource not found: %s" % relUrl)
        return {"url": relUrl, "mimeType": "", "data": Binary(b"")}
    with open(path, "rb") as f:
        data = f.read()
    return {"url": relUrl, "mimeType": mimetypes.guess_type(path)[0] or "application/octet-stream", "data": Binary(data)}

@bws("getDOM")
def get_dom(sid, hPrc, path):
    with COND:
        s = ses(sid)
        if hPrc not in s.procs:
            raise Fault(-1, "unknown process %s" % hPrc)
        return encode(dialog(s, hPrc))

@bws("checkVersion")
def check_version(versNr, clientID):
    nums = lambda v: [int(x) for x in re.findall(r"\d+", str(v))]
    return 1 if nums(versNr) >= nums(CFG.get("minClientVersion", "0")) else 0

@bws("isCloseable")
def is_closeable(sid):
    with COND:
        return bool(CFG.get("closeable", True)) or not ses(sid).procs

@bws("shutdown")
def shutdown():
    threading.Timer(0.5, SERVER.shutdown).start()
    return SUCCESS

def end_session(sid):
    """The server ends a session: its calls get SESSION_INVALID, its long poll COMM_LOST."""
    with COND:
        s = SESSIONS.pop(sid, None)
        if s is not None:
            log("session %d ended by the server" % sid)
            s.alive, s.ended = False, True
            COND.notify_all()

def proxy_granted(h):
    """With proxyAuth set the stand-in is also the client's HTTP proxy; 407 until the request carries it."""
    want = CFG.get("proxyAuth")
    if not want or h.headers.get("Proxy-Authorization") == "Basic " + base64.b64encode(want.encode()).decode():
        return True
    log("407 for %s (%s)" % (h.path, "wrong credentials" if h.headers.get("Proxy-Authorization") else "no credentials"))
    h.send_response(407)
    h.send_header("Proxy-Authenticate", 'Basic realm="appserver stand-in"')
    h.send_header("Content-Length", "0")
    h.end_headers()
    return False

def failed(h, data):
    """A command named in fail fails while its count lasts: a fault, or the HTTP status of failWith."""
    try:
        params, method = loads(data, use_builtin_types=True)
        cmd = params[{"bws.execCmd": 1, "bws.execStateCmd": 2}[method]]
    except Exception:
        return False
    with COND:
        if FAILS.get(cmd, 0) <= 0:
            return False
        FAILS[cmd] -= 1
    how = str(CFG.get("failWith", "fault"))
    log("%s(%s) fails (%s; %d more)" % (method, cmd, how, FAILS[cmd]))
    if how.isdigit():
        h.send_error(int(how))
        return True
    body = dumps(Fault(-1, "stand-in fault for %s" % cmd), methodresponse=True).encode()
    h.send_response(200)
    h.send_header("Content-Type", "text/xml")
    h.send_header("Content-Length", str(len(body)))
    h.end_headers()
    h.wfile.write(body)
    return True

def make_cert(folder, password):
    """Self-signed certificate for 127.0.0.1, made with the openssl command (Python's ssl module can only
    load one): cert.pem/key.pem for the server, server.cer (DER) and server.pfx (PKCS#12 with password,
    SHA1/3DES so that Mono reads it) for the client."""
    os.makedirs(folder, exist_ok=True)
    run = lambda *a: subprocess.run(["openssl"] + list(a), check=True, capture_output=True)
    pem, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key, "-out", pem, "-days", "7",
        "-subj", "/CN=127.0.0.1", "-addext", "subjectAltName=IP:127.0.0.1,DNS:localhost")
    run("x509", "-in", pem, "-outform", "der", "-out", os.path.join(folder, "server.cer"))
    run("pkcs12", "-export", "-in", pem, "-inkey", key, "-out", os.path.join(folder, "server.pfx"),
        "-passout", "pass:" + password, "-keypbe", "PBE-SHA1-3DES", "-certpbe", "PBE-SHA1-3DES", "-macalg", "sha1")
    log("certificate in %s: server.cer, server.pfx (password %s)" % (folder, password))
    return pem, key

def pause(sig, frame):
    """SIGUSR1: the port closes (connections are refused); sessions stay."""
    PAUSED.set()
    threading.Thread(target=SERVER.shutdown).start()

def resume(sig, frame):
    PAUSED.clear()

def connection_headers(method, path, headers):
    """Headers of the answer to the client's set-up requests (HEAD or GET): init?getRealServer=true (the load
    balancer names the real server), init?requestSessionCookie=true and initClientConnection?tag=&version=
    (the server sets the session cookie); None for another path."""
    url = urlsplit(path)
    q = parse_qs(url.query)
    if url.path.rstrip("/").endswith("/initClientConnection"):
        out = {"ClientTag": q.get("tag", [""])[0], "ClientVersion": q.get("version", [""])[0]}
    elif url.path.rstrip("/").endswith("/init"):
        out = {"RealServer": CFG["realServer"]} if q.get("getRealServer") == ["true"] and CFG.get("realServer") else {}
    else:
        return None
    if CFG.get("sessionCookie"):
        out["Set-Cookie"] = "%s=%s; Path=/; HttpOnly; SameSite=Lax" % (CFG["sessionCookie"], uuid.uuid4().hex[:16])
    log("%s %s conmode=%s Cookie=%s -> %s" % (method, path, headers.get("conmode"), headers.get("Cookie"), show(out)))
    return out

class Handler(SimpleXMLRPCRequestHandler):
    rpc_paths = ()  # any path of the server URL (or the absolute URL of a proxied request)

    def do_POST(self):
        _tl.headers, _tl.status = self.headers, None
        if not proxy_granted(self):
            return
        data = self.rfile.read(int(self.headers.get("content-length", 0)))
        self.rfile = io.BytesIO(data)
        if not failed(self, data):
            super().do_POST()

    def do_HEAD(self, body=False):
        if not proxy_granted(self):
            return
        out = connection_headers("GET" if body else "HEAD", self.path, self.headers)
        if out is None:
            self.send_error(404)
            return
        self.send_response(200)
        for k, v in out.items():
            self.send_header(k, v)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", "13" if body else "0")
        self.end_headers()
        if body:
            self.wfile.write(b"<html></html>")

    def do_GET(self):
        _tl.status = None
        if re.match(r"/comet/", self.path):
            if proxy_granted(self):
                serve_channel(self)
        else:
            self.do_HEAD(True)

    def send_response(self, code, message=None):
        """A long poll cut off by the stand-in's gateway timeout answers 504."""
        super().send_response(getattr(_tl, "status", None) or code, message)

class Server(ThreadingMixIn, SimpleXMLRPCServer):
    daemon_threads = True

    def _dispatch(self, method, params):
        if method not in self.funcs:
            log("unknown method %s%s" % (method, show(list(params))))
        return super()._dispatch(method, params)

def main():
    global CFG, DIR, SERVER, STARTED
    ap = argparse.ArgumentParser(description="Stand-in for the application server (XML-RPC on 127.0.0.1).")
    ap.add_argument("scenario", help="scenario folder with scenario.json")
    ap.add_argument("--port", type=int, default=8090)
    ap.add_argument("--updating", type=float, help="seconds to report SERVER_BUSY_UPDATING (overrides the scenario)")
    ap.add_argument("--compression", choices=["none", "raw", "gzip"], help="reply encoding (overrides the scenario)")
    ap.add_argument("--timing", action="store_true", help="replies carry the server's times (processingTime ...)")
    ap.add_argument("--fail", action="append", metavar="CMD[:N]", help="the command CMD fails N (1) times")
    ap.add_argument("--fail-with", help="fault (default) or an HTTP status such as 500")
    ap.add_argument("--proxy-auth", metavar="USER:PASSWORD", help="answer 407 until a request carries these proxy credentials")
    ap.add_argument("--https", action="store_true", help="TLS with a self-signed certificate made at start")
    ap.add_argument("--cert-dir", help="folder for the certificate files (default: a new temporary folder)")
    ap.add_argument("--cert-password", default="demo", help="password of server.pfx")
    ap.add_argument("--session-seconds", type=float, help="the server ends each session this long after its login")
    ap.add_argument("--real-server", help="as load balancer: the real server's URL that init?getRealServer=true names")
    ap.add_argument("--slave-host", help="host:port of the slave server that dialogs name as {slaveHost}")
    ap.add_argument("--version", help="server version that getServerState names (overrides the scenario)")
    ap.add_argument("--channel", choices=CHANNELS, help="back channel offered (overrides the scenario)")
    ap.add_argument("--gateway-timeout", type=float, help="seconds after which a held long poll gets HTTP 504")
    ap.add_argument("--logical-close", type=float, help="idle seconds after which a websocket is closed with 4002")
    a = ap.parse_args()
    DIR = a.scenario
    CFG = json.loads(read("scenario.json"))
    if a.updating is not None:
        CFG["updatingSeconds"] = a.updating
    if a.compression:
        CFG["compression"] = a.compression
    CFG["channel"] = a.channel or CFG.get("channel", "longpoll")
    if a.gateway_timeout is not None:
        CFG["gatewayTimeoutSeconds"] = a.gateway_timeout
    if a.logical_close is not None:
        CFG["logicalCloseSeconds"] = a.logical_close
    if a.real_server:
        CFG["realServer"] = a.real_server
    if a.slave_host:
        CFG["slaveHost"] = a.slave_host
    if a.version:
        CFG["serverVersion"] = a.version
    for k, v in (("failWith", a.fail_with), ("proxyAuth", a.proxy_auth), ("https", a.https or None),
                 ("sessionSeconds", a.session_seconds)):
        if v is not None:
            CFG[k] = v
    for f in a.fail or []:
        cmd, _, n = f.partition(":")
        CFG.setdefault("fail", {})[cmd] = int(n or 1)
    FAILS.update(CFG.get("fail", {}))
    tls = None
    if CFG.get("https"):
        tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        tls.load_cert_chain(*make_cert(a.cert_dir or tempfile.mkdtemp(prefix="appserver-cert-"), a.cert_password))
    signal.signal(signal.SIGUSR1, pause)
    signal.signal(signal.SIGUSR2, resume)
    CFG["timing"] = a.timing or CFG.get("timing", False)
    STARTED = time.time()
    while True:
        SERVER = Server(("127.0.0.1", a.port), requestHandler=Handler, logRequests=False, use_builtin_types=True)
        if tls:
            SERVER.socket = tls.wrap_socket(SERVER.socket, server_side=True)
        for name, f in METHODS.items():
            SERVER.register_function(f, name)
        log("appserver stand-in on %s://127.0.0.1:%d/ scenario %s, back channel %s" % ("https" if tls else "http", a.port,
            os.path.abspath(DIR), CFG["channel"]))
        SERVER.serve_forever()
        SERVER.server_close()
        if not PAUSED.is_set():
            break
        log("stopped: port closed (SIGUSR2 opens it again)")
        while PAUSED.is_set():
            time.sleep(0.2)

if __name__ == "__main__":
    main()
