using System.IO;
using System.Linq;

/// <summary>
/// Writes comma-separated text record by record (RFC 4180: a field holding a comma, a double quote or a line break is
/// put in double quotes, its quotes doubled), as CsvReader reads it; a day of the audit log (AuditLogReadEventsAsCsvStream).
/// </summary>
internal sealed class CsvWriter
{
	private readonly TextWriter _writer;

	public CsvWriter(TextWriter writer)
	{
		_writer = writer;
	}

	/// <summary>
	/// Writes one record, ended by CR LF.
	/// </summary>
	public void Write(string[] fields)
	{
		_writer.Write(string.Join(",", fields.Select(Quote)));
		_writer.Write("\r\n");
	}

	private static string Quote(string field)
	{
		if (field == null)
			return string.Empty;
		if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
			return field;
		return "\"" + field.Replace("\"", "\"\"") + "\"";
	}
}
