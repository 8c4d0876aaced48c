#!/usr/bin/env python3
"""Local stand-in for the blog servers BlogReader talks to, for tests on 127.0.0.1.

It stands in for:
- the blogs' feed and comment feed addresses: the files under --root (default:
  feeds/ beside this script) are served with Last-Modified and 304 answers;
- the blogs' CommentAPI: a POST of an <item> to a path appends it to the RSS file
  at that path (so it is read back from the post's wfw:commentRss address);
- the three search sites (www.feedster.com/rss.php?q=, www.daypop.com/search?q=,
  www.blogdigger.com/rss.jsp?queryString=): an RSS 2.0 list of the items of the
  served feeds whose title or description hold every keyword.
Requests sent as to a proxy (absolute address in the request line) are answered
by their path and query, so the reader's proxy setting can point here.
In .xml/.rss/.rdf/.opml answers, http://127.0.0.1:8765 is rewritten to the real port.

Usage: python3 blogserver.py [--port 8765] [--root DIR]   (--port 0: any free port)
"""
import argparse, email.utils, io, os, re, threading, time
import xml.etree.ElementTree as ET
from datetime import datetime, timezone
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

DC = "http://purl.org/dc/elements/1.1/"
for _p, _u in (("dc", DC), ("slash", "http://purl.org/rss/1.0/modules/slash/"),
               ("wfw", "http://wellformedweb.org/CommentAPI/"),
               ("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#")):
    ET.register_namespace(_p, _u)
XML_EXT = (".xml", ".rss", ".rdf", ".opml")
SEARCH = {"/rss.php": "q", "/search": "q", "/rss.jsp": "queryString"}
HOME = b"http://127.0.0.1:8765"
LOCK = threading.Lock()


def local(tag):
    return tag.rsplit("}", 1)[-1]


def child(el, *names):
    for c in el:
        if local(c.tag) in names:
            return c
    return None


def text(el, *names):
    c = child(el, *names)
    if c is None:
        return ""
    if local(c.tag) == "link" and c.get("href"):
        return c.get("href")
    return "".join(c.itertext()).strip()


def to_date(s, default):
    for parse in (email.utils.parsedate_to_datetime, datetime.fromisoformat):
        try:
            d = parse(s.strip())
            return d if d.tzinfo else d.replace(tzinfo=timezone.utc)
        except (TypeError, ValueError, IndexError):
            pass
    return default


def feed_items(root):
    """Yield (title, link, description, date) of every item/entry in the files under root."""
    for top, _dirs, files in os.walk(root):
        for name in sorted(files):
            path = os.path.join(top, name)
            if not name.endswith((".xml", ".rss", ".rdf")):
                continue
            try:
                doc = ET.parse(path).getroot()
            except (ET.ParseError, OSError):
                continue
            mtime = datetime.fromtimestamp(os.path.getmtime(path), timezone.utc)
            for el in doc.iter():
                if local(el.tag) in ("item", "entry") and child(el, "title", "link") is not None:
                    date = text(el, "pubDate", "date", "issued", "modified")
                    yield (text(el, "title"), text(el, "link"),
                           text(el, "description", "summary", "content"), to_date(date, mtime))


def search(root, query):
    words = [w.lower() for w in re.split(r"[+\s]+", query) if w]
    rss = ET.Element("rss", version="2.0")
    ch = ET.SubElement(rss, "channel")
    for tag, val in (("title", "Search: " + " ".join(words)), ("link", HOME.decode() + "/"),
                     ("description", "Items holding: " + " ".join(words))):
        ET.SubElement(ch, tag).text = val
    hits = [i for i in feed_items(root) if all(w in (i[0] + " " + i[2]).lower() for w in words)]
    for title, link, desc, date in sorted(hits, key=lambda i: i[3], reverse=True):
        it = ET.SubElement(ch, "item")
        for tag, val in (("title", title), ("link", link), ("description", desc),
                         ("pubDate", email.utils.format_datetime(date, usegmt=True))):
            ET.SubElement(it, tag).text = val
    return ET.tostring(rss, encoding="utf-8", xml_declaration=True)


def parse_comment(body):
    """Fields of a CommentAPI <item>; dc: is undeclared there, so wrap it with a declaration."""
    fields = ("creator", "title", "link", "pubDate", "guid", "description")
    wrap = ET.fromstring('<w xmlns:dc="%s">%s</w>' % (DC, body))
    el = child(wrap, "item")
    el = wrap if el is None else el
    return {f: text(el, f) for f in fields}


def append_comment(path, c):
    old = os.path.getmtime(path) if os.path.exists(path) else 0
    if old:
        tree = ET.parse(path)
        ch = tree.getroot().find("channel")
        if tree.getroot().tag != "rss" or ch is None:
            raise ValueError("not an RSS 2.0 file")
    else:
        os.makedirs(os.path.dirname(path), exist_ok=True)
        rss = ET.Element("rss", version="2.0")  # xmlns:dc is declared on writing
        ch = ET.SubElement(rss, "channel")
        for tag, val in (("title", "Comments"), ("link", c["link"]), ("description", "Comments")):
            ET.SubElement(ch, tag).text = val
        tree = ET.ElementTree(rss)
    it = ET.SubElement(ch, "item")
    if not c["pubDate"]:
        c["pubDate"] = email.utils.formatdate(usegmt=True)
    for f in ("title", "link", "creator", "pubDate", "guid", "description"):
        ET.SubElement(it, "{%s}creator" % DC if f == "creator" else f).text = c[f]
    ET.indent(tree)
    tree.write(path, encoding="utf-8", xml_declaration=True)
    t = max(time.time(), int(old) + 1)  # a new whole second, so If-Modified-Since sees it
    os.utime(path, (t, t))


class Handler(SimpleHTTPRequestHandler):
    extensions_map = dict(SimpleHTTPRequestHandler.extensions_map,
                          **{e: "text/xml" for e in XML_EXT})

    def parse_request(self):
        ok = super().parse_request()
        if ok and re.match(r"^[a-zA-Z]+://", self.path):  # proxy-style request line
            u = urlsplit(self.path)
            self.path = (u.path or "/") + ("?" + u.query if u.query else "")
        return ok

    def bad_path(self):
        if ".." in unquote(urlsplit(self.path).path).replace("\\", "/").split("/"):
            self.send_error(403, "Path escapes the root")
            return True
        return False

    def answer(self, code, data, ctype="text/xml; charset=utf-8", extra=()):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        for k, v in extra:
            self.send_header(k, v)
        self.end_headers()
        return io.BytesIO(data)

    def send_head(self):
        if self.bad_path():
            return None
        u = urlsplit(self.path)
        here = b"http://127.0.0.1:%d" % self.server.server_address[1]
        if u.path in SEARCH:
            q = parse_qs(u.query).get(SEARCH[u.path], [""])[0]
            return self.answer(200, search(self.directory, q).replace(HOME, here))
        path = self.translate_path(self.path)
        if not (os.path.isfile(path) and path.endswith(XML_EXT)):
            return super().send_head()
        mtime = int(os.path.getmtime(path))
        ims = self.headers.get("If-Modified-Since")
        if ims and to_date(ims, None) and to_date(ims, None).timestamp() >= mtime:
            self.send_response(304)
            self.end_headers()
            return None
        with open(path, "rb") as f:
            data = f.read().replace(HOME, here)
        return self.answer(200, data, extra=[("Last-Modified", self.date_time_string(mtime))])

    def do_POST(self):
        if self.bad_path():
            return
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        path = self.translate_path(self.path)
        try:
            with LOCK:
                append_comment(path, parse_comment(body))
        except (ValueError, ET.ParseError, OSError) as e:
            self.send_error(400, str(e))
            return
        self.answer(200, b"<?xml version=\"1.0\"?><ok/>")


def main():
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument("--port", type=int, default=8765)
    ap.add_argument("--root", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "feeds"))
    a = ap.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", a.port), partial(Handler, directory=os.path.abspath(a.root)))
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
