#!/usr/bin/env python3
"""Writes a missing resource class from its callers: make-resource-class.py CLASS NAMESPACE BASENAME OUT.cs FILE...
Scans the files for CLASS.Member (a string property) and CLASS.Member(a, b) (a format method with that many arguments),
writes OUT.cs (the class: each member reads its key from the embedded resource BASENAME) and resx/BASENAME.resx
(each key with its name made readable, {0}.. for the arguments). Run from the repository root."""
import os, re, sys
from xml.sax.saxutils import escape
cls, ns, base, out = sys.argv[1:5]
members = {}
def count_args(s, i):
    # s[i] == '(' : count top-level commas up to the matching ')'
    depth = 0; n = 0; empty = True; j = i
    while j < len(s):
        c = s[j]
        if c in '([{': depth += 1
        elif c in ')]}':
            depth -= 1
            if depth == 0: return 0 if empty else n + 1
        elif c == ',' and depth == 1: n += 1
        elif c == '"':
            j += 1
            while j < len(s) and s[j] != '"':
                j += 2 if s[j] == '\\' else 1
            empty = False
        elif not c.isspace() and depth >= 1: empty = False
        j += 1
    return 0
for path in sys.argv[5:]:
    s = open(path, encoding='utf-8-sig', errors='replace').read()
    for m in re.finditer(r'(?<![\w.])' + re.escape(cls) + r'\.([A-Za-z_]\w*)\s*(\()?', s):
        name, call = m.group(1), m.group(2)
        n = count_args(s, m.end() - 1) if call else -1
        members[name] = max(members.get(name, -1), n)
def readable(key, nargs):
    words = re.sub(r"([a-z0-9])([A-Z])", r"\1 \2", key.replace("_", " ")).split()
    text = " ".join(words) if words else key
    return text[:1].upper() + text[1:] + "".join(" {%d}" % i for i in range(max(nargs, 0)))
lines = ["using System.Globalization;", "using System.Resources;", ""]
if ns: lines += ["namespace " + ns + ";", ""]
lines += ["/// <summary>", "///   A strongly-typed resource class, for looking up localized strings, etc.",
          "///   (Written from the members its callers read; resx/" + base + ".resx.)", "/// </summary>",
          "internal static class " + cls, "{",
          "\tprivate static readonly ResourceManager resourceManager = new ResourceManager(\"" + base + "\", typeof(" + cls + ").Assembly);", "",
          "\tpublic static CultureInfo Culture { get; set; }", ""]
for name in sorted(members):
    n = members[name]
    if n < 0:
        lines.append("\tpublic static string %s => resourceManager.GetString(\"%s\", Culture);" % (name, name))
    else:
        ps = ", ".join("object arg%d" % i for i in range(n)); args = ", ".join("arg%d" % i for i in range(n))
        lines.append("\tpublic static string %s(%s) => string.Format(resourceManager.GetString(\"%s\", Culture), new object[] { %s });" % (name, ps, name, args))
    lines.append("")
lines[-1:] = ["}"]
open(out, "w").write("\n".join(lines) + "\n")
here = os.path.dirname(os.path.abspath(__file__))
x = ['<?xml version="1.0" encoding="utf-8"?>', '<root>',
     '  <resheader name="resmimetype"><value>text/microsoft-resx</value></resheader>',
     '  <resheader name="version"><value>2.0</value></resheader>',
     '  <resheader name="reader"><value>System.Resources.ResXResourceReader, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>',
     '  <resheader name="writer"><value>System.Resources.ResXResourceWriter, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089</value></resheader>']
for name in sorted(members):
    x.append('  <data name="%s" xml:space="preserve"><value>%s</value></data>' % (escape(name), escape(readable(name, members[name]))))
x.append('</root>')
open(os.path.join(here, base + ".resx"), "w").write("\n".join(x) + "\n")
print(len(members), "members")
