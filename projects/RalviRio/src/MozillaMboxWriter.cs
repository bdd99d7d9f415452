using System;
using System.IO;

/// <summary>
/// This encapsulates a FileStream+StreamWriter to write a mbox file.
/// </summary>
sealed class MozillaMboxWriter : IDisposable
{
    string path;
    public FileStream stream;
    StreamWriter writer;

    public MozillaMboxWriter(string path, bool deleteMsf)
    {
        this.path = path;
        stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None);
        writer = new StreamWriter(stream, ArchiveNames.Encoding);

        // Mozilla does not handle deletions in mbox files. Thus, the .msf
        // index file has to be deleted if a new message is written.
        if (deleteMsf)
        {
            string msf = path + ".msf";
            try
            {
                if (File.Exists(msf))
                {
                    File.Delete(msf);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }
    }

    public void Dispose()
    {
        DisposeHelper.DisposeAndNull(ref writer);
        DisposeHelper.DisposeAndNull(ref stream);
        GC.SuppressFinalize(this);
    }

    public string Path
    {
        get { return path; }
    }

    public void AppendMessage(TextReader reader)
    {
        if (stream.Length > 0)
        {
            writer.WriteLine(); // message separator: empty line
        }

        // Mozilla mbox type header
        writer.WriteLine("From - Mon Jan 1 00:00:00 1965");
        writer.WriteLine("X-Mozilla-Status: 0001");
        writer.WriteLine("X-Mozilla-Status2: 00000000");
        writer.WriteLine("X-Mozilla-Keys:                                                                                 ");

        string line;
        while ((line = reader.ReadLine()) != null)
        {
            if (LineIsMboxFrom(line))
            {
                writer.Write('>');
            }
            writer.WriteLine(line);
        }

        writer.WriteLine(); // end of message block
        writer.Flush();
    }

    /// <summary>
    /// An mbox From line is "From ", preceded by nothing or by one or more > characters
    /// </summary>
    private static bool LineIsMboxFrom(string line)
    {
        if (line == String.Empty)
            return false;

        int fromPos = line.IndexOf("From ", StringComparison.Ordinal);
        if (fromPos == -1)
            return false;

        for (int i = 0; i < fromPos; i++)
        {
            if (line[i] != '>') return false;
        }

        return true;
    }

    public void AppendMessage(Stream stream)
    {
        using (StreamReader reader = new StreamReader(stream, ArchiveNames.Encoding))
        {
            this.AppendMessage(reader);
        }
    }

    public void AppendMessage(string path)
    {
        using (Stream stream = FileOpener.OpenRead(path))
        {
            this.AppendMessage(stream);
        }
    }
}
