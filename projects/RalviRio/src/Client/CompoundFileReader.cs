using System;
using System.IO;
using System.Linq;
using OpenMcdf;

/// <summary>
/// Reads the streams of an OLE compound file (an Outlook .msg file's properties) through OpenMcdf, which MsgKit
/// brings along.
/// </summary>
internal sealed class CompoundFileReader : IDisposable
{
    private readonly RootStorage _root;

    public CompoundFileReader(string path)
    {
        _root = RootStorage.OpenRead(path, StorageModeFlags.None);
    }

    /// <summary>The names of the streams at the top level of the file.</summary>
    public string[] GetStreamNames()
    {
        return _root.EnumerateEntries().Where(e => e.Type == EntryType.Stream).Select(e => e.Name).ToArray();
    }

    /// <summary>The stream's content (read into memory).</summary>
    public Stream OpenStreamRead(string name)
    {
        var copy = new MemoryStream();
        using (CfbStream stream = _root.OpenStream(name))
        {
            stream.CopyTo(copy);
        }
        copy.Position = 0;
        return copy;
    }

    public void Dispose()
    {
        _root.Dispose();
    }
}
