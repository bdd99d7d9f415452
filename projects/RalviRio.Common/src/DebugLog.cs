using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using RalviRio.Core;
using Rebex;

/// <summary>
/// The debug log switch: when enabled, workers and connections write their detailed (connection) debug logs.
/// An instance is one connection's debug log (the client's mailboxes give it to the mail library as its log writer,
/// or write the requests and responses they send into it): a file of its own in the log folder.
/// </summary>
public sealed class DebugLog : ILogWriter, IDisposable
{
	private static volatile bool _enabled;
	private static int _lastNumber;

	private readonly object _lock = new object();
	private Stream _stream;

	public static bool Enabled
	{
		get { return _enabled; }
		set { _enabled = value; }
	}

	public static bool GetEnabled()
	{
		return _enabled;
	}

	/// <summary>
	/// Level of the mail library's connection logs: everything while the debug log is enabled, else information and errors.
	/// </summary>
	public static LogLevel DefaultLogLevel
	{
		get { return _enabled ? LogLevel.Debug : LogLevel.Info; }
	}

	/// <summary>
	/// Writes an error with its exception to the program's log.
	/// </summary>
	public static void WriteError(string message, System.Exception ex)
	{
		Logger.Exception(message, ex);
	}

	/// <summary>
	/// Writes an error to the program's log (the other version's name, used by the content container file).
	/// </summary>
	public static void Error(string message)
	{
		Logger.Error(message);
	}

	public static void Error(string message, System.Exception ex)
	{
		Logger.Exception(message, ex);
	}

	public DebugLog()
	{
		Level = DefaultLogLevel;
		PhysicalPath = Path.Combine(MSEnv.LogDir, MSEnv.AppName + "-connection-" + DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)
			+ "-" + Interlocked.Increment(ref _lastNumber).ToString(CultureInfo.InvariantCulture) + ".log");
	}

	public string PhysicalPath { get; }

	public LogLevel Level { get; set; }

	/// <summary>
	/// The log file, opened on first use, for raw bytes (requests and responses as sent).
	/// </summary>
	public Stream GetStream()
	{
		lock (_lock)
		{
			if (_stream == null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(PhysicalPath));
				_stream = new FileStream(PhysicalPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			}
			return _stream;
		}
	}

	public void Write(byte[] buffer, int offset, int count)
	{
		lock (_lock)
		{
			GetStream().Write(buffer, offset, count);
			_stream.Flush();
		}
	}

	public void WriteLine(string line)
	{
		byte[] bytes = Encoding.UTF8.GetBytes((line ?? string.Empty) + "\r\n");
		Write(bytes, 0, bytes.Length);
	}

	public void WriteCRLF()
	{
		WriteLine(string.Empty);
	}

	void ILogWriter.Write(LogLevel level, Type objectType, int objectId, string area, string message)
	{
		if (level >= Level)
		{
			WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + " " + objectType?.Name + "(" + objectId.ToString(CultureInfo.InvariantCulture) + ") " + area + ": " + message);
		}
	}

	void ILogWriter.Write(LogLevel level, Type objectType, int objectId, string area, string message, byte[] buffer, int offset, int length)
	{
		if (level >= Level)
		{
			((ILogWriter)this).Write(level, objectType, objectId, area, message);
			Write(buffer, offset, length);
			WriteCRLF();
		}
	}

	public void Dispose()
	{
		lock (_lock)
		{
			_stream?.Dispose();
			_stream = null;
		}
	}
}
