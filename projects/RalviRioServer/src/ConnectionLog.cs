using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

using RalviRio.Core;

/// <summary>
/// The connection debug log of one IMAP session: a file of its own in the log folder. Lines the session
/// writes (WriteLine) always go in; lines the mail library writes through ILogWriter go in from Level up.
/// </summary>
internal sealed class ConnectionLog : Rebex.ILogWriter, IDisposable
{
    private static int _lastId;

    private readonly object _lock = new object();
    private StreamWriter _writer;

    public ConnectionLog()
    {
        string dir = MSEnv.LogDir;
        Directory.CreateDirectory(dir);
        this.PhysicalPath = Path.Combine(dir, "IMAP-Connection-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + Interlocked.Increment(ref _lastId).ToString(CultureInfo.InvariantCulture) + ".log");
        this._writer = new StreamWriter(new FileStream(this.PhysicalPath, FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.UTF8);
        this._writer.AutoFlush = true;
    }

    public string PhysicalPath { get; }

    Rebex.LogLevel Rebex.ILogWriter.Level { get; set; } = Rebex.LogLevel.Info;

    public void WriteLine(string line)
    {
        lock (_lock)
        {
            _writer?.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line);
        }
    }

    /// <summary>
    /// Raw protocol data the session reads or writes (literals), as text.
    /// </summary>
    public void Write(byte[] buffer, int offset, int count)
    {
        WriteLine(Encoding.UTF8.GetString(buffer, offset, count));
    }

    void Rebex.ILogWriter.Write(Rebex.LogLevel level, Type objectType, int objectId, string area, string message)
    {
        if (level >= ((Rebex.ILogWriter)this).Level)
        {
            WriteLine(level + " " + area + ": " + message);
        }
    }

    void Rebex.ILogWriter.Write(Rebex.LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
    {
        if (level >= ((Rebex.ILogWriter)this).Level)
        {
            WriteLine(level + " " + area + ": " + message + " " + Encoding.UTF8.GetString(buffer, offset, length));
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            DisposeHelper.DisposeAndNull(ref _writer);
        }
    }
}
