#!/usr/bin/env python3
"""Stand-in of the game server, its account ("connect") server and its CDN, on 127.0.0.1.

It answers each API that the client calls with the JSON keys that the client reads, built from
the request and from the data folder beside this file; no game rules are rebuilt. The client's
engine stand-in sends every request here (GAME_SERVER), with the original host as the first path
segment: /www.service.example/session-info-api, /portal.example/ja/index.php?..., and
/i.www.service.example/native/... for the CDN, whose files lie under data/cdn/.

Usage: server.py [--port N] [--state FILE] [--fail PATH=CODE ...]
  --port   0 picks a free port; the first line printed is "listening on PORT".
  --state  the file that keeps the accounts and sessions that it made (default ./server-state.json).
  --fail   answers {"result": false, "errorCode": CODE} to requests whose path ends with PATH
           (an empty body for CODE "empty").
"""
import argparse, json, os, re, secrets, struct, sys, threading, urllib.parse, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")


def load(name):
    with open(os.path.join(DATA, name), encoding="utf-8") as f:
        return json.load(f)


def blank_png(width, height):
    """A blank (white) PNG of that size: the placeholder art of a card image."""
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xffffffff)
    rows = (b"\x00" + b"\xff\xff\xff" * width) * height
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b""))


CARD_IMAGE = re.compile(r"^/card/(\d+)x(\d+)(?:png)?/card_(\d+)_(\d+)\.(?:png|jpg)$")


class State:
    """The accounts (by encId) and the sessions handed out, kept in the state file over restarts,
    and the bridge keys handed out."""

    def __init__(self, path):
        self.path, self.lock = path, threading.Lock()
        self.accounts, self.sessions = {}, {}
        if os.path.exists(path):
            with open(path, encoding="utf-8") as f:
                saved = json.load(f)
            self.accounts, self.sessions = saved["accounts"], saved["sessions"]
        self.bridge_keys = {}

    def save(self):
        with open(self.path, "w", encoding="utf-8") as f:
            json.dump({"accounts": self.accounts, "sessions": self.sessions}, f, indent=1)

    def new_account(self, account_id, password):
        with self.lock:
            account = {"connectId": str(100000 + len(self.accounts) + 1), "encId": "E" + secrets.token_hex(8),
                       "encPw": "P" + secrets.token_hex(8), "accountId": account_id, "password": password, "mail": ""}
            self.accounts[account["encId"]] = account
            self.save()
            return account

    def login(self, enc_id, enc_pw):
        account = self.accounts.get(enc_id)
        return account if account and account["encPw"] == enc_pw else None

    def open_session(self, account):
        session = secrets.token_hex(12)
        with self.lock:
            self.sessions[session] = account["encId"]
            self.save()
        return session

    def account_of_session(self, session):
        return self.accounts.get(self.sessions.get(session or ""))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        sys.stderr.write("[server] %s\n" % (fmt % args))

    def reply(self, status, body, content_type="application/json", cookie=None):
        data = body if isinstance(body, bytes) else json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        if cookie:
            self.send_header("Set-Cookie", "PHPSESSID=%s; path=/" % cookie)
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.handle_request({})

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = urllib.parse.parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True)
        self.handle_request({k: v[-1] for k, v in form.items()})

    def handle_request(self, form):
        url = urllib.parse.urlsplit(self.path)
        parts = url.path.lstrip("/").split("/", 1)
        host, path = parts[0], "/" + (parts[1] if len(parts) > 1 else "")
        query = {k: v[-1] for k, v in urllib.parse.parse_qs(url.query, keep_blank_values=True).items()}
        params = dict(query, **form)
        for suffix, code in self.server.failures:
            if (path + ("?" + url.query if url.query else "")).endswith(suffix) or path.endswith(suffix):
                return self.reply(200, b"" if code == "empty" else {"result": False, "errorCode": int(code)})
        if host.startswith("i."):
            return self.static(path)
        leaf = query.get("leafId")
        handler = LEAVES.get(leaf) if leaf else ROUTES.get(path)
        if handler is None:
            return self.reply(404, {"result": False, "errorCode": 404})
        handler(self, params)

    def static(self, path):
        image = CARD_IMAGE.match(path)
        if image:
            # A card of the card list gets a blank image of the asked size, but for the sizes it lacks.
            width, height, creation, card = (int(g) for g in image.groups())
            found = [c for c in load("cards.json")["cards"] if c["creationId"] == creation and c["cardId"] == card]
            if found and "%dx%d" % (width, height) not in found[0].get("missingImages", []):
                return self.reply(200, blank_png(width, height), "image/png")
        file = os.path.normpath(os.path.join(DATA, "cdn", path.lstrip("/")))
        if not file.startswith(os.path.join(DATA, "cdn")) or not os.path.isfile(file):
            return self.reply(404, b"not found", "text/plain")
        with open(file, "rb") as f:
            self.reply(200, f.read(), "application/octet-stream")

    # ----- the account server -----

    def new_login(self, p):
        account = self.server.state.new_account(p.get("account_id"), p.get("account_pw"))
        self.logged_in(account)

    def login(self, p):
        account = self.server.state.login(p.get("account_id"), p.get("account_pw"))
        if account is None:
            return self.reply(200, {"result": False, "errCode": 1})
        self.logged_in(account)

    def logged_in(self, account):
        session = self.server.state.open_session(account)
        sys.stderr.write("[server] login connectId=%s\n" % account["connectId"])
        self.reply(200, {"result": True, "sessionId": session, "connectId": account["connectId"],
                         "encId": account["encId"], "encPw": account["encPw"]}, cookie=session)

    def connect_account(self, p):
        """The account of the session that a connect API names."""
        state = self.server.state
        account = state.account_of_session(p.get("connect_session_id") or p.get("connectSessionId") or p.get("connect_session_token"))
        if account is None:
            self.reply(200, {"result": False, "errCode": 401})
        return account

    def get_profile(self, p):
        account = self.connect_account(p)
        if account:
            self.reply(200, {"result": True, account["connectId"]: {"mailAddress": account["mail"]}})

    def edit_profile(self, p):
        account = self.connect_account(p)
        if account:
            with self.server.state.lock:
                account["mail"] = p.get("mail_address", "")
                self.server.state.save()
            self.reply(200, {"result": True})

    def create_migration_key(self, p):
        account = self.connect_account(p)
        if account:
            with self.server.state.lock:
                account["migrationKey"] = account.get("migrationKey") or "@" + secrets.token_hex(5)
                self.server.state.save()
            self.reply(200, {"result": True, "migrationKey": account["migrationKey"]})

    def get_migration_data(self, p):
        state = self.server.state
        account = next((a for a in state.accounts.values() if a.get("migrationKey") and a.get("migrationKey") == p.get("migrationKey")), None)
        if account is None:
            return self.reply(200, {"result": False, "errCode": 2})
        sys.stderr.write("[server] migration to connectId=%s\n" % account["connectId"])
        self.reply(200, {"result": True, "encId": account["encId"], "encPw": account["encPw"], "sessionId": state.open_session(account)})

    def accepted(self, p):
        self.reply(200, {"result": True})

    # ----- the game server -----

    def session_account(self, p):
        state = self.server.state
        account = state.account_of_session(p.get("si") or p.get("connect_session_token"))
        if account is None or account["connectId"] != (p.get("ci") or p.get("opensocial_viewer_id")):
            self.reply(200, {"result": False, "errorCode": 401})
            return None
        return account

    def session_info(self, p):
        account = self.session_account(p)
        if account:
            key = secrets.token_hex(8)
            self.server.state.bridge_keys[key] = account["connectId"]
            self.reply(200, {"result": True, "bk": key})

    def game_api(self, p, body):
        """A game API: the bridge key must be one that this server handed out."""
        if p.get("bk") not in self.server.state.bridge_keys:
            return self.reply(200, {"result": False, "errorCode": 401, "errortype": "session"})
        self.reply(200, dict({"result": True}, **body))

    def recovery_info(self, p):
        self.game_api(p, load("recovery.json"))

    def boot(self, p):
        self.game_api(p, {})

    def noticeboard(self, p):
        self.game_api(p, load("noticeboard.json"))

    def footer_badge(self, p):
        self.game_api(p, load("badge.json"))

    def catalog(self, p):
        """The card catalog: the cards whose version the client lacks, the series, the owned,
        max-level, evolved and new cards of the player (of player u when it is given), and the
        memory stone."""
        data, catalog = load("cards.json"), load("catalog.json")
        cached = json.loads(p.get("appCardVersionList") or "{}")
        rarities, elements = ["N", "N+", "R", "R+", "SR", "SSR"], ["火", "水", "風"]
        cards = {}
        for c in data["cards"]:
            cid = str(c["cardId"])
            if cached.get(cid) != c.get("ver", 1):
                cards[cid] = {"ver": c.get("ver", 1), "cid": cid, "cre": str(c["creationId"]), "chr": cid,
                              "rar": rarities.index(c["rarity"]) + 1, "ele": elements.index(c["element"]) + 1,
                              "vid": "%03d-1" % c["viewId"], "nam": c["name"], "lmt": "0", "mev": "3"}
        owned = catalog["otherOwned"] if p.get("u") else catalog["owned"]
        # The memory stone of the data comes with the account's first catalog visit, none after it.
        stone, state = dict(catalog["memoryStone"]), self.server.state
        account = next((a for a in state.accounts.values() if a["connectId"] == state.bridge_keys.get(p.get("bk"))), None)
        if account:
            with state.lock:
                if account.get("catalogVisited"):
                    stone["getStone"] = 0
                account["catalogVisited"] = True
                state.save()
        self.game_api(p, {
            "gameCardList": cards,
            "gameCreationList": {str(s["creationId"]): s["name"] for s in data["series"]},
            "userCardIdList": [str(c) for c in owned],
            "lvMaxCardIdList": [str(c) for c in catalog["lvMax"] if c in owned],
            "evolutionCardIdList": catalog["evolution"],
            "newCardIdList": [] if p.get("u") else catalog["new"],
            "memoryStone": stone})

    def card_detail(self, p):
        card = next((c for c in load("cards.json")["cards"] if str(c["cardId"]) == p.get("cardId")), None)
        if card is None:
            return self.reply(200, {"result": False, "errorCode": 404})
        self.game_api(p, {"cardInfo": {"words": card["words"], "description": "%sの%s。" % (card["element"], card["name"]),
                                       "maxLv": 40 + 10 * len(card["rarity"]), "maxAtt": 1000 + card["cardId"],
                                       "maxDef": 800 + card["cardId"], "cost": 10 + card["viewId"]}})

    def box_gacha(self, p):
        """The box gacha: u cards (1 by default) in the order of the card list, and the page after it."""
        count = int(p.get("u") or 1)
        if count < 1:
            return self.reply(200, {"result": False, "errorCode": 500, "nextUrl": "/gacha/top"})
        cards = load("cards.json")["cards"]
        drawn = [dict(no=i + 1, new=1 if i == 0 else 0, **{k: cards[i % len(cards)][k] for k in
                 ("cardId", "creationId", "name", "element", "rarity", "words")}) for i in range(count)]
        self.game_api(p, {"type": "jewel", "count": count, "nextUrl": "/gacha/result?count=%d" % count, "cards": drawn})

    def quest(self, p, kind, key):
        """A quest execute API: the quest of the data folder named by qi (di for the events), its steps
        numbered from 1, and the page to go on to."""
        number = p.get(key, "1")
        quest = load("quest.json")["quests"].get(number)
        if quest is None:
            return self.reply(200, {"result": False, "errorCode": 500, "nextUrl": "quest/area-list"})
        steps = {str(i + 1): step for i, step in enumerate(quest["steps"])}
        self.game_api(p, {
            "questResult": {"isExecute": quest["isExecute"], "nextUrl": {"result": "%s/result?%s=%s" % (kind, key, number)}},
            "executeResult": {"questName": quest["questName"], "questAreaId": quest["questAreaId"], "maxHp": quest["maxHp"],
                              "maxExp": quest["maxExp"], "quest": steps}})


ROUTES = {
    "/session-info-api": Handler.session_info,
    "/recovery-info-api": Handler.recovery_info,
    "/native-app/boot-api": Handler.boot,
    "/noticeboard-info-api": Handler.noticeboard,
    "/unity-api_info/badge": Handler.footer_badge,
    "/unity-api_gacha/box-gacha": Handler.box_gacha,
    "/unity-api_catalog/info": Handler.catalog,
    "/unity-api_catalog/card-detail": Handler.card_detail,
    "/unity-api_quest/execute": lambda h, p: h.quest(p, "quest", "qi"),
    "/unity-api_event-quest/raidboss": lambda h, p: h.quest(p, "event_raid-boss-dungeon", "di"),
    "/unity-api_event-quest/dungeon": lambda h, p: h.quest(p, "event_dungeon", "di"),
    "/unity-api_event-quest/mission": lambda h, p: h.quest(p, "event_mission", "di"),
}
LEAVES = {
    "ManualRegisterFromApplication": Handler.new_login,
    "EncodeAuth": Handler.login,
    "GetProfile": Handler.get_profile,
    "EditProfile": Handler.edit_profile,
    "CreateMigrationKey": Handler.create_migration_key,
    "GetMigrationData": Handler.get_migration_data,
    "PushRegister": Handler.accepted,
    "Push": Handler.accepted,
}


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--state", default="server-state.json")
    parser.add_argument("--fail", action="append", default=[])
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.state = State(args.state)
    server.failures = [tuple(f.split("=", 1)) for f in args.fail]
    print("listening on %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
