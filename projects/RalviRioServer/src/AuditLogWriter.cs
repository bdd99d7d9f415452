using System;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Appends events to a file of the file-system audit log (FileSystemAuditLogProvider): one UTF-8 line an event, its
/// fields separated by tabs: the time (round-trip form), the event's fields (type, user, SUCCESS/FAILURE) and
/// last the payload (the event's properties). A tab, line break or backslash in a field is written as \t, \r, \n, \\.
/// AuditLogReader reads them back.
/// </summary>
internal sealed class AuditLogWriter
{
	private readonly StreamWriter _writer;

	public AuditLogWriter(Stream stream)
	{
		stream.Seek(0, SeekOrigin.End);
		_writer = new StreamWriter(stream, new UTF8Encoding(false));
	}

	public void Write(DateTime timestamp, string[] fields, string payload)
	{
		_writer.Write(timestamp.ToString("o", CultureInfo.InvariantCulture));
		foreach (string field in fields)
		{
			_writer.Write('\t');
			_writer.Write(Escape(field));
		}
		_writer.Write('\t');
		_writer.Write(Escape(payload));
		_writer.Write('\n');
		// Each event reaches the file at once: the file's length decides when a new file is begun.
		_writer.Flush();
	}

	public void Flush()
	{
		_writer.Flush();
	}

	private static string Escape(string value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		return value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
	}
}
