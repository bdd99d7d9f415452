#!/usr/bin/env python3
"""Writes a program's string resources (<out dir>/<base name>.resx; the client's resx/ folder unless --out DIR) from the sources:
the keys the resource classes read (ResourceManager("base"), GetString("key"), Keys constants) and the
keys the localizers read (ResourceSource, ResourcePrefix + SetResourceName). Each value is the key made readable (a connector's DisplayName: the connector's name).
Usage: make-resx.py [--out DIR] FILE... (repo-relative .cs paths; run from the repository root)"""
import os, re, sys
from xml.sax.saxutils import escape

here = os.path.dirname(os.path.abspath(__file__))
args = sys.argv[1:]
if args[:1] == ["--out"]:
    here, args = args[1], args[2:]
res = {}

def readable(key, nargs=0):
    words = re.sub(r"([a-z0-9])([A-Z])", r"\1 \2", key.replace("_", " ")).split()
    text = " ".join(words) if words else key
    text = text[:1].upper() + text[1:]
    return text + "".join(" {%d}" % i for i in range(nargs))

def add(base, key, nargs=0, name=None):
    # a connector's DisplayName reads as the connector (its namespace), so that menus listing several can be told apart
    connector = re.match(r"RalviRio\.Connectors\.(.+)\.SR$", base)
    if key == "DisplayName" and connector:
        name = connector.group(1).replace(".", "")
    d = res.setdefault(base, {})
    if d.get(key, (None, -1))[1] < nargs:
        d[key] = (readable(name or key, nargs), nargs)

for path in args:
    src = open(path, encoding="utf-8-sig", errors="replace").read()
    bases = re.findall(r'ResourceManager\(\s*"([^"]+)"', src)
    if bases:
        base = bases[0]
        # accessors with arguments: static string Name(args) { ... "Key" ... }
        args_of = {}
        for m in re.finditer(r'static string (\w+)\s*\(([^)]*)\)', src):
            n = len([a for a in m.group(2).split(",") if a.strip()])
            args_of[m.group(1)] = n
        for m in re.finditer(r'GetString\(\s*"([^"]+)"', src):
            add(base, m.group(1))
        for m in re.finditer(r'const string (\w+)\s*=\s*"([^"]+)"', src):
            add(base, m.group(2), args_of.get(m.group(1), 0))
        for name, n in args_of.items():
            if n and name in res.get(base, {}):
                add(base, name, n)
    sources = re.findall(r'ResourceSource\s*=\s*"([^"]+)"', src)
    if sources:
        prefix = (re.findall(r'ResourcePrefix\s*=\s*"([^"]*)"', src) or [""])[0]
        for m in re.finditer(r'SetResourceName\(\s*[^,]+,\s*"([^"]+)"\s*\)', src):
            add(sources[0], prefix + m.group(1), 0, m.group(1))

head = '''<?xml version="1.0" encoding="utf-8"?>
<root>
  <resheader name="resmimetype"><value>text/microsoft-resx</value></resheader>
  <resheader name="version"><value>2.0</value></resheader>
  <resheader name="reader"><value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>
  <resheader name="writer"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>
'''
for base, keys in sorted(res.items()):
    with open(os.path.join(here, base + ".resx"), "w", encoding="utf-8") as f:
        f.write(head)
        for k in sorted(keys):
            f.write('  <data name="%s" xml:space="preserve"><value>%s</value></data>\n' % (escape(k, {'"': "&quot;"}), escape(keys[k][0])))
        f.write("</root>\n")
    print(base, len(keys))
