/*
 * The INI and record readers the MDaemon adapter (Adapter-MDaemon.cs) reads MDaemon.ini, Groups.dat
 * and UserList.dat with. INI: "[section]" lines, "name=value" lines (the
 * value trimmed; a line without "=" is a name with an empty value), ";" comment lines; properties
 * before the first section are dropped. LineReader reads a fixed-record file line by line as bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;


internal sealed class IniSection
{
    public IniSection(string name, IniProperty[] properties)
    {
        Name = name;
        Properties = properties;
    }

    public string Name { get; }

    public IniProperty[] Properties { get; }
}

internal sealed class IniParser
{
    readonly List<IniSection> _sections;

    IniParser(List<IniSection> sections)
    {
        _sections = sections;
    }

    public IniSection[] Sections => _sections.ToArray();

    public static IniParser Parse(TextReader reader)
    {
        var sections = new List<IniSection>();
        string name = null;
        var properties = new List<IniProperty>();
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line[0] == ';')
            {
                continue;
            }
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                if (name != null)
                {
                    sections.Add(new IniSection(name, properties.ToArray()));
                }
                name = line.Substring(1, line.Length - 2).Trim();
                properties.Clear();
                continue;
            }
            int eq = line.IndexOf('=');
            properties.Add(eq < 0
                ? new IniProperty(line, string.Empty)
                : new IniProperty(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
        }
        if (name != null)
        {
            sections.Add(new IniSection(name, properties.ToArray()));
        }
        return new IniParser(sections);
    }

    public IniSection GetSection(string name, StringComparison comparison)
    {
        return _sections.Find(s => string.Equals(s.Name, name, comparison));
    }

    public string GetStringValue(string section, string name, string defaultValue, StringComparison comparison)
    {
        IniSection s = GetSection(section, comparison);
        IniProperty p = s == null ? null : Array.Find(s.Properties, x => string.Equals(x.Name, name, comparison));
        return p == null ? defaultValue : p.Value;
    }
}

internal sealed class LineReader
{
    readonly Stream _stream;

    public LineReader(Stream stream)
    {
        _stream = stream;
    }

    /// <summary>
    /// Reads the next line (up to LF, a CR before it dropped) into buffer and returns its length, or -1 at the end
    /// of the stream. Bytes beyond the buffer's length are skipped.
    /// </summary>
    public int ReadLine(byte[] buffer)
    {
        int count = 0;
        int b;
        bool any = false;
        while ((b = _stream.ReadByte()) != -1)
        {
            any = true;
            if (b == '\n')
            {
                break;
            }
            if (count < buffer.Length)
            {
                buffer[count] = (byte)b;
            }
            count++;
        }
        if (!any)
        {
            return -1;
        }
        if (count > buffer.Length)
        {
            count = buffer.Length;
        }
        if (count > 0 && buffer[count - 1] == '\r')
        {
            count--;
        }
        return count;
    }
}
