using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Rebex;
using Rebex.Net;

/// <summary>
/// Reads RAW IMAP commnands and parses them into <see cref="ImapResponseList"/> instances.
/// </summary>
/// <remarks>
/// Works based on knowledge that all IMAP commands must be sent as a lines (terminated by CRLF) that
/// eventually may contain also some literal. This property is used to read the command.
/// </remarks>
internal sealed class CommandReader
{
	private const int MaxBlobLength = 16777216;

	private ImapSession _session;
	private Stream _stream;
	private StreamReader _reader;
	private readonly Encoding _encoding;
	private readonly ImapResponseWriter _writer;

	public CommandReader(ImapSession session, Stream stream, Encoding encoding, ImapResponseWriter writer)
	{
		_session = session;
		_encoding = encoding;
		_writer = writer;

		SetStream(stream);
	}

	public void SetStream(Stream stream)
	{
		_stream = stream;
		_reader = new StreamReader(_stream, _encoding);
	}

	/// <summary>
	/// No passwords, ever in logs.
	/// </summary>
	internal static string RemoveSensitiveData(string line)
	{
		if (String.IsNullOrWhiteSpace(line))
		{
			return line;
		}

		try
		{
			if (line.IndexOf(" login ", StringComparison.InvariantCultureIgnoreCase) == -1)
			{
				return line;
			}

			string[] tokens = line.Split(' ');

			// check for login
			if (tokens.Length <= 2 || tokens[1].ToUpperInvariant() != "LOGIN")
			{
				return line;
			}

			return $"{tokens[0]} {tokens[1]} {tokens[2]} \"*** hidden ***\"";
		}
		catch (Exception ex)
		{
			return $"unparsable line. Error : {ex.Message}";
		}
	}

	/// <summary>
	/// Reads a single line (terminated by CRLF or only LF) from the client.
	/// </summary>
	/// <returns>Command (without CRLF or LF) or <c>null</c> in case of error.</returns>
	private string ReadLine()
	{
		try
		{
			var line = _reader.ReadLine();
			
			if (_session._connlog != null)
			{
				if (((Rebex.ILogWriter)_session._connlog).Level > LogLevel.Debug)
				{
					_session._connlog.WriteLine("*** hidden ***");
				}
				else
				{
					// log Raw tokens sent by client
					_session._connlog.WriteLine(RemoveSensitiveData(line));
				}
			}

			_session.LogDebug("Command: {0}", RemoveSensitiveData(line));
			return line;
		}
		catch (IOException ex)
		{
			if (ex.InnerException is SocketException socketEx)
			{
				if (socketEx.SocketErrorCode == SocketError.ConnectionReset)
				{
					_session.LogInfo("Connection reset by the client.");
					return null;
				}

				_session.LogInfo("Socket error: {0}", socketEx.SocketErrorCode);
			}

			_session.LogInfo("Error occurred while reading client command: {0}", ex);

			return null;
		}
	}

	/// <summary>
	/// Reads a (chunk of a) binary blob from the client.
	/// </summary>
	/// <param name="len">Blob length.</param>
	/// <returns>Blob or <c>null</c> in case of error.</returns>
	private byte[] ReadBlob(int len)
	{
		byte[] blob = new byte[len];
		int r = 0;
		while (len > 0)
		{
			int x = _stream.Read(blob, r, len);
			if (_session._connlog != null)
			{
				_session._connlog.Write(blob, r, x);
			}
			if (x == 0)
			{
				return null;
			}
			r += x;
			len -= x;
		}
		return blob;
	}

	/// <summary>
	/// Reads the command from the client.
	/// </summary>
	/// <returns>Command or <c>null</c> in case of error.</returns>
	/// <exception cref="CommandException"/>
	public ImapResponseList ReadCommand()
	{
		string line;
		string command = "";
		List<byte[]> blobs = new List<byte[]>();
		for (; ; )
		{
			line = ReadLine();
			if (line == null)
			{
				return null;
			}

			if (!line.EndsWith("}"))
			{
				// The line does not contains a reference to a binary blob.
				// => This ends the command.
				command += line;
				break;
			}

			// The line terminates with a binary blob reference.
			// => Add the token to form...
			// ... the command to tokenize...
			int index = line.LastIndexOf('{');
			if (index < 0)
			{
				throw new CommandException(LogSeverity.Warning, "Invalid data size.");
			}
			string len = line.Substring(index + 1, line.Length - index - 2);
			line = line.Substring(0, index) + "{" + blobs.Count.ToString() + "}";

			if (!int.TryParse(len, out int l) || l < 0 || l > MaxBlobLength)
			{
				throw new CommandException(LogSeverity.Warning, "Invalid data size.");
			}

			_writer.RequestContinuation("Ready for data");

			// ... and add the blob to form a complete item.
			byte[] blob = ReadBlob(l);
			if (blob == null)
			{
				throw new CommandException(LogSeverity.Error, "Connection lost.");
			}
			_session.LogDebug("Command: ({0} bytes of data)", l);
			blobs.Add(blob);

			// Construct the command.
			command += line;
		}

		// And parse it.
		try
		{
			return new ImapResponseList(
				new ResponseParser(command), blobs, false, _encoding);
		}
		catch (ImapException ex)
		{
			throw new CommandException(LogSeverity.Warning, "Error while parsing command.", ex);
		}
	}

	/// <summary>
	/// Reads an continuation line from the client.
	/// </summary>
	/// <param name="requestContinuationData">Continuation request text.</param>
	/// <returns>Response from the client.</returns>
	public string ReadContinuation(string requestContinuationData)
	{
		_writer.RequestContinuation(requestContinuationData);
		return ReadLine();
	}

	/// <summary>
	/// Parses IMAP message-set token.
	/// </summary>
	/// <param name="token">Token to parse.</param>
	/// <returns>Message set.</returns>
	/// <exception cref="CommandException"/>
	public static MessageSet2 ParseMessageSet(string token)
	{
		try
		{
			return new MessageSet2(token);
		}
		catch (ArgumentException ex)
		{
			throw new CommandException(LogSeverity.Warning, "Unable to parse message set.", ex);
		}
	}
}
