using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Reads comma-separated text record by record (RFC 4180: fields in double quotes may hold commas, line breaks and
/// doubled quotes). The indexer gives a field of the current record, null where the field is empty or missing.
/// </summary>
public sealed class CsvReader : IDisposable
{
	private readonly string _text;
	private int _position;
	private List<string> _fields = new List<string>();

	public CsvReader(string text)
	{
		_text = text ?? string.Empty;
		if (_text.Length > 0 && _text[0] == '\uFEFF')
			_position = 1;
	}

	public string this[int index]
	{
		get
		{
			if (index < 0 || index >= _fields.Count || _fields[index].Length == 0)
				return null;
			return _fields[index];
		}
	}

	/// <summary>
	/// Moves to the next record; false at the end of the text.
	/// </summary>
	public bool Read()
	{
		_fields = new List<string>();
		if (_position >= _text.Length)
			return false;
		var field = new StringBuilder();
		bool quoted = false;
		while (_position < _text.Length)
		{
			char c = _text[_position++];
			if (quoted)
			{
				if (c != '"')
					field.Append(c);
				else if (_position < _text.Length && _text[_position] == '"')
				{
					field.Append('"');
					_position++;
				}
				else
					quoted = false;
			}
			else if (c == '"')
				quoted = true;
			else if (c == ',')
			{
				_fields.Add(field.ToString());
				field.Clear();
			}
			else if (c == '\r' || c == '\n')
			{
				if (c == '\r' && _position < _text.Length && _text[_position] == '\n')
					_position++;
				break;
			}
			else
				field.Append(c);
		}
		_fields.Add(field.ToString());
		return true;
	}

	public void Dispose()
	{
		_fields = new List<string>();
	}
}
