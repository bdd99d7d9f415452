using System;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Reads the events of a file of the file-system audit log as AuditLogWriter wrote them, only those with a time in
/// [from, to). After Read() gives true: Timestamp, FieldCount and ReadField(i) (the fields between time and payload),
/// ReadPayload().
/// </summary>
internal sealed class AuditLogReader
{
	private readonly StreamReader _reader;
	private readonly DateTime _from;
	private readonly DateTime _to;
	private string[] _parts;

	public AuditLogReader(Stream stream, DateTime fromTimestampIncluding, DateTime toTimestampExcluding)
	{
		_reader = new StreamReader(stream, new UTF8Encoding(false));
		_from = fromTimestampIncluding;
		_to = toTimestampExcluding;
	}

	public DateTime Timestamp { get; private set; }

	public int FieldCount
	{
		get { return _parts.Length - 2; }
	}

	public bool Read()
	{
		string line;
		while ((line = _reader.ReadLine()) != null)
		{
			string[] parts = line.Split('\t');
			if (parts.Length < 2 || !DateTime.TryParse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime timestamp))
			{
				continue;
			}
			if (timestamp < _from || timestamp >= _to)
			{
				continue;
			}
			_parts = parts;
			Timestamp = timestamp;
			return true;
		}
		return false;
	}

	public string ReadField(int index)
	{
		return Unescape(_parts[index + 1]);
	}

	public string ReadPayload()
	{
		return Unescape(_parts[_parts.Length - 1]);
	}

	private static string Unescape(string value)
	{
		var result = new StringBuilder(value.Length);
		for (int i = 0; i < value.Length; i++)
		{
			char c = value[i];
			if (c == '\\' && i + 1 < value.Length)
			{
				i++;
				switch (value[i])
				{
					case 't': c = '\t'; break;
					case 'r': c = '\r'; break;
					case 'n': c = '\n'; break;
					default: c = value[i]; break;
				}
			}
			result.Append(c);
		}
		return result.ToString();
	}
}
