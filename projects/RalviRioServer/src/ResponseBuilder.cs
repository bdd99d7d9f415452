using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Rebex.Mime.Headers;

/// <summary>
/// Builder of command response.
/// </summary>
internal sealed class ResponseBuilder : IEnumerable<object>, IDisposable
{
	private readonly List<object> response = new List<object>();
	private readonly List<IDisposable> dispose = new List<IDisposable>();
	
	/// <summary>
	/// Encodes the given string <paramref name="value"/>.
	/// Encodes special or none ASCII characters with base64 encoding.
	/// </summary>
	private string EncodeString(string value)
	{
		if (value == null)
		{
			return "NIL";
		}

		bool needEncode = false;
		for (int i = 0; i < value.Length; i++)
		{
			char ch = value[i];
			if (ch < ' '      // <= white spaces)
				|| ch == '"'
				|| ch == '\\'
				|| ch > 127)
			{
				needEncode = true;
				break;
			}
		}

		if (needEncode)
		{
			// RFC 2047 encoded word
			return "\"=?utf-8?B?" +
				Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=\"";
		}

		return '"' + value + '"';
	}

	/// <summary>
	/// Adds a string.
	/// </summary>
	/// <param name="value">String value.</param>
	public void Add(string value)
	{
		this.AddKeyword(this.EncodeString(value));
	}

    /// <summary>
    /// Adds a datetime value formatted correctly for the IMAP server.
    /// </summary>
    public void AddDateTime(DateTime value)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendFormat(CultureInfo.InvariantCulture, "\"{0:dd-MMM-yyyy HH:mm:ss zzz}\"", value);
		// RFC-3501 expects the zone as +HHMM, so the colon is removed
		sb.Remove(sb.Length - 4, 1);
		this.AddKeyword(sb.ToString());
	}

	/// <summary>
	/// Addes MIME addresses.
	/// </summary>
	/// <param name="addresses"></param>
	public void AddAddresses(MailAddressCollection addresses)
	{
		if (addresses == null || addresses.Count == 0)
		{
			this.AddNil();
			return;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append("(");
		foreach (MailAddress item in addresses)
		{
			sb.Append("(");

			// display name
			if (string.IsNullOrEmpty(item.DisplayName))
			{
				sb.Append("NIL");
			}
			else
			{
				sb.Append(EncodeString(item.DisplayName));
			}

			// at-domain-list
			sb.Append(" NIL ");

			// mailbox (user part)
			if (string.IsNullOrEmpty(item.User))
			{
				sb.Append("NIL");
			}
			else
			{
				sb.Append(EncodeString(item.User));
			}
			sb.Append(" ");

			// host (domain part)
			if (string.IsNullOrEmpty(item.Host))
			{
				sb.Append("NIL");
			}
			else
			{
				sb.Append(EncodeString(item.Host));
			}

			sb.Append(") ");
		}

		// Cut the last space.
		sb.Length -= 1;
		sb.Append(")");

		this.AddKeyword(sb.ToString());
	}

	/// <summary>
	/// Add some generic keyword.
	/// </summary>
	/// <param name="keyword">Keyword.</param>
	public void AddKeyword(string keyword)
	{
		response.Add(keyword);
		response.Add(" ");
	}

	/// <summary>
	/// Adds open parenthesis.
	/// </summary>
	public void AddOpen()
	{
		response.Add("(");
	}

    /// <summary>
    /// Closes opened content with closing parenthesis.
    /// </summary>
    public void AddClose()
    {
        int len = response.Count;
        if (len == 0)
        {
            throw new InvalidOperationException("Cannot add close parenthesis at this point.");
		}

        switch (response[len-1] as string)
        {
            case " ":
            {
                response[len - 1] = ")";
                break;
            }
            case "(":
            {
                response[len - 1] = "NIL";
                break;
            }
            default:
            {
                response.Add(")");
                break;
            }
        }
        response.Add(" ");
    }

	/// <summary>
	/// Add a partial binary data that will be copied from source stream.
	/// </summary>
	/// <param name="stream">Source stream.</param>
	/// <param name="offset">Offset.</param>
	/// <param name="length">Length.</param>
	public void Add(Stream stream, long offset, long length)
	{
		dispose.Add(stream);
		response.Add(new PartialStream(stream, offset, length));
		response.Add(" ");
	}

	/// <summary>
	/// Adds number value.
	/// </summary>
	/// <param name="value">Value.</param>
	public void Add(long value)
	{
		this.AddKeyword(value.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Adds a nil.
	/// </summary>
	public void AddNil()
	{
		this.AddKeyword("NIL");
	}

	IEnumerator<object> IEnumerable<object>.GetEnumerator()
	{
		return response.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return response.GetEnumerator();
	}

	void IDisposable.Dispose()
	{
		foreach (var item in dispose)
		{
			item.Dispose();
		}
	}
}
