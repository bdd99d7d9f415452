/*
 * Reads line-based IMAP responses from a stream and collects any counted literal announced by a
 * trailing {n} as raw bytes. ReadMessage alternates ReadLine and ReadBytes on the same stream. It
 * replaces each literal announcement with a numbered placeholder, then hands the joined text and
 * the literal list to a parser. Protocol and connection failures are raised as SessionException
 * carrying an ErrorCode. StreamSegment copies a bounded window of a seekable stream to another
 * stream, and IntRange holds an ordered pair printed as min:max.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ImapServer {
	internal class ImapResponseReader {

		// Fields

		private ImapConnectionHandler _session;

		private Stream _stream;
		private StreamReader _reader;

		private readonly Encoding _encoding;
		private readonly IActivityMonitor _activityMonitor;

		// Methods

		public ImapResponseReader(ImapConnectionHandler session, Stream stream, Encoding encoding, IActivityMonitor writer) {
			_session = session;

			_encoding = encoding;
			_activityMonitor = writer;

			SetStream(stream);
		}

		/// <summary>
		/// Replaces the stream that later reads use, and builds a new StreamReader over it with the
		/// stored encoding.
		/// </summary>
		public void SetStream(Stream stream) {
			_stream = stream;
			_reader = new StreamReader(_stream, _encoding);
		}

		private string ReadLine() {
			try {
				// Byte by byte from the stream itself: a StreamReader would buffer the literal that
				// follows a line announcing one, and ReadBytes would then miss it.
				var bytes = new MemoryStream();
				int b;
				while((b = _stream.ReadByte()) >= 0 && b != '\n') {
					bytes.WriteByte((byte)b);
				}
				// The result is null only when the stream has ended and nothing was read, so a
				// final line without '\n' is still returned. The '\r' of a CRLF ending is dropped.
				var line = (b < 0 && bytes.Length == 0) ? null : _encoding.GetString(bytes.ToArray()).TrimEnd('\r');

				if(_session.protocolTrace != null) {
					_session.protocolTrace.WriteLine(line);
				}

				_session.LogMessage(string.Intern("{0}"), line);
				return line;

			} catch(IOException ioException) {
				// A connection reset by the peer returns null, just as end of stream does. Other
				// I/O failures are logged and also return null, so callers handle a disconnect and
				// a read error the same way.
				var socketException = ioException.InnerException as SocketException;
				if(socketException != null) {
					if(socketException.SocketErrorCode == SocketError.ConnectionReset) {
						_session.LogStatus(string.Intern("Connection aborted by client, aborting while waiting for server response."));
						return null;
					}

					_session.LogStatus(string.Intern("Socket exception while reading data: {0}"), socketException.SocketErrorCode);
				}

				_session.LogStatus(string.Intern("IOException while reading data: {0}"), ioException);
				return null;
			}
		}

		/// <summary>
		/// Loops because Read may return fewer bytes than requested. If the stream ends before
		/// count bytes arrive, it returns null and drops the partial data.
		/// </summary>
		private byte[] ReadBytes(int count) {
			var buffer = new byte[count];

			int offset = 0;
			while(count > 0) {
				var read = _stream.Read(buffer, offset, count);

				if(_session.protocolTrace != null) {
					_session.protocolTrace.Write(buffer, offset, read);
				}

				if(read == 0) {
					return null;
				}

				offset += read;
				count -= read;
			}

			return buffer;
		}

		public HeaderNameSource ReadMessage() {
			var text = "";
			var literals = new List<byte[]>();

			while(true) {
				var line = ReadLine();

				if(line == null) {
					return null;
				}

				// A line that does not end in '}' is the last line of the message. A line ending
				// in '}' announces a literal whose bytes follow it directly on the stream.
				if(!line.EndsWith(string.Intern("}"))) {
					text += line;
					break;
				}

				var braceIndex = line.LastIndexOf('{');
				if(braceIndex < 0) {
					throw new SessionException(ErrorCode.ProtocolError, string.Intern("Server sent message with invalid literal length."));
				}
				// Takes the text between the last '{' and the final '}', so "BODY {12}" gives
				// "12".
				var lengthText = line.Substring(braceIndex + 1, line.Length - braceIndex - 2);

				// Swaps the announcement for a placeholder " \{k}", where k is the literal's
				// index. If "BODY {12}" announces the first literal, it becomes "BODY  \{0}", and
				// the parser finds those bytes in literals[0].
				line = line.Substring(0, braceIndex) + string.Intern(" \\{") + literals.Count + string.Intern("}");

				int literalLength;
				// Rejects lengths that are not numeric, are negative or exceed 16,777,216 bytes
				// before any buffer is allocated.
				if(!int.TryParse(lengthText, out literalLength) || literalLength < 0 || literalLength > 1024*1024*16) {
					throw new SessionException(ErrorCode.ProtocolError, string.Intern("Server sent message with invalid literal length."));
				}

				// Reports activity before a possibly long literal read.
				_activityMonitor.ReportActivity();

				var literal = ReadBytes(literalLength);
				if(literal == null) {
					throw new SessionException(ErrorCode.ConnectionLost, string.Intern("Unexpected disconnect while reading literal data."));
				}

				_session.LogMessage(string.Intern("Read {0} bytes."), literalLength);

				literals.Add(literal);

				text += line;
			}

			try {
				// A failure to parse the collected text and literals is raised as a ProtocolError.
				var message = new HeaderNameSource(new TextStream(text), literals, false, _encoding);
				return message;
			} catch(Rebex.Net.ImapException imapException) {
				throw new SessionException(ErrorCode.ProtocolError, string.Intern("Failed to parse message structure: {0}"), imapException);
			}
		}

		public string ReadResponse() {
			_activityMonitor.ReportActivity();

			return ReadLine();
		}

		public static ImapAddress ParseAddress(string address) {
			try {
				return new ImapAddress(address);
			} catch(ArgumentException argumentException) {
				throw new SessionException(ErrorCode.ProtocolError, string.Intern("Failed to parse destination header: {0}"), argumentException);
			}
		}
	}

	internal class StreamSegment {

		// Properties

		private readonly Stream _stream;

		private readonly long _start;
		private readonly long _length;

		public long Length {
			get {
				return _length;
			}
		}

		public StreamSegment(Stream stream, long offset, long length) {
			if(stream == null) {
				throw new ArgumentNullException(string.Intern("stream"));
			}

			if(offset < 0) {
				throw new ArgumentOutOfRangeException(string.Intern("offset"));
			}

			if(length < 0) {
				throw new ArgumentOutOfRangeException(string.Intern("length"));
			}

			if(!stream.CanSeek) {
				throw new InvalidOperationException(string.Intern("stream must be seekable."));
			}

			if(!stream.CanRead) {
				throw new InvalidOperationException(string.Intern("stream must be readable."));
			}

			_stream = stream;

			// An offset at or past the stream's end gives an empty segment at the end. Otherwise
			// the offset counts from the current position and the length is clipped to what
			// remains. For example, position 10, offset 5 and length 100 in a 50-byte stream give
			// start 15 and length 35.
			if(offset >= stream.Length) {
				// Not inside the stream?
				_start = stream.Length;
				_length = 0;
			} else {
				_start = stream.Position + offset;
				_length = Math.Max(0, Math.Min(stream.Length - _start, length));
			}
		}

		public void CopyTo(Stream target) {
			if(target == null) {
				throw new ArgumentNullException(string.Intern("target"));
			}

			// Seeks back to the segment start whenever the stream has moved, so a later call
			// starts from the segment's beginning again.
			if(_stream.Position != _start) {
				// Reposition input stream
				_stream.Seek(_start, SeekOrigin.Begin);
			}

			var buffer = new byte[4096];
			int copied = 0;

			while(copied < _length) {
				var chunkSize = (int)Math.Min(buffer.Length, _length - copied);

				// A read shorter than the requested chunk is treated as the input ending early.
				if(chunkSize != _stream.Read(buffer, 0, chunkSize)) {
					// Not enough data?!
					throw new SessionException(ErrorCode.ConnectionLost, string.Intern("Unexpected end of input stream."));
				}

				target.Write(buffer, 0, chunkSize);
				copied += buffer.Length;
			}
		}
	}

	class SessionException : Exception {

		// Properties

		private ErrorCode severity;

		public ErrorCode Severity {
			get { return severity; }
			private set { severity = value; }
		}

		// Methods

		public SessionException(ErrorCode severity, string message) : base(message) {
			Severity = severity;
		}

		/// <summary>
		/// Formats the message with string.Format before passing it on. An exception passed as an
		/// argument only becomes part of the text and is not kept as InnerException.
		/// </summary>
		public SessionException(ErrorCode severity, string format, params object[] args)
			: this(severity, string.Format(format, args)) {
			Severity = severity;
		}
	}

	struct IntRange {
		public int Min, Max;

		/// <summary>
		/// Orders the bounds so that Min &lt;= Max after construction; for example, (9, 3) gives
		/// Min 3 and Max 9.
		/// </summary>
		public IntRange(int min, int max) {
			Min = Math.Min(min, max);
			Max = Math.Max(min, max);
		}

		public override string ToString() {
			// Uses the invariant culture so the output has no locale-specific digits, giving "3:9"
			// for that range.
			return String.Format(CultureInfo.InvariantCulture, string.Intern("{0}:{1}"), Min, Max);
		}
	}
}
