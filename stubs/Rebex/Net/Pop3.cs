// Stands in for the POP3 client of the Rebex mail library (Rebex.Net.Pop3 and its enums Pop3State,
// Pop3Authentication, Pop3ListFields, Pop3ExceptionStatus, …), with the members the client's POP3 mailbox uses.
// It speaks POP3 (RFC 1939, STLS per RFC 2595) through the in-tree helpers: Pop3Control for the connection,
// DestuffingStream for multi-line data, Pop3Parse for listings and Pop3MessageCollection/Pop3MessageInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Rebex.Logging;
using Rebex.Mail;
using Rebex.Mime;

namespace Rebex.Net
{
	public enum Pop3State
	{
		Disconnected = 0,
		Connected = 1,
		Authenticated = 2,
		Disposed = 3,
	}

	public enum Pop3Authentication
	{
		Auto = 0,
		ClearText = 1,
		Plain = 2,
		Apop = 3,
		Ntlm = 4,
		Gssapi = 5,
	}

	[Flags]
	public enum Pop3ListFields
	{
		SequenceNumber = 1,
		UniqueId = 2,
		Length = 4,
		FullHeaders = 8,
		Size = SequenceNumber | Length,
		Fast = SequenceNumber | UniqueId | Length,
		Envelope = Fast | FullHeaders,
	}

	[Flags]
	public enum Pop3Options
	{
		None = 0,
		IgnoreUnparsableHeaders = 1,
		IgnoreUnparsableSignatures = 2,
		DoNotAllowDuplicateUniqueIds = 4,
		IgnoreInvalidEndings = 8,
		DisableGmailRetrieveWorkaround = 16,
	}

	public enum Pop3TransferState
	{
		None = 0,
		Downloading = 1,
	}

	public enum Pop3MessageInfoComparerType
	{
		SequenceNumber = 0,
		OriginationDate = 1,
		From = 2,
		To = 3,
		Subject = 4,
	}

	public enum Pop3ExceptionStatus
	{
		Success = 0,
		NameResolutionFailure = 1,
		ConnectFailure = 2,
		ConnectionClosed = 3,
		ProtocolError = 4,
		Timeout = 5,
		OperationAborted = 6,
		Pending = 7,
		ProxyNameResolutionFailure = 8,
		UnclassifiableError = 9,
		ServerProtocolViolation = 10,
		SocketError = 11,
		AsyncError = 12,
		OperationFailure = 13,
		LoginRequired = 14,
	}

	public enum Pop3Security
	{
		None = SslMode.None,
		Implicit = SslMode.Implicit,
		Explicit = SslMode.Explicit,
	}

	/// <summary>
	/// A POP3 client session.
	/// </summary>
	public class Pop3 : NetworkSession
	{
		private static int _instanceCounter;

		private readonly object _sync = new object();
		private readonly LogWriterHolder _logger;
		private Pop3Control _control;
		private Pop3Settings _settings = new Pop3Settings();
		private ISocketFactory _factory;
		private Pop3State _state = Pop3State.Disconnected;
		private string _apopTimestamp;
		private string _capabilities;
		private bool _aborting;
		private bool _locked;
		private int _timeout = 60000;
		private int _deadline;

		public Pop3()
		{
			_logger = new LogWriterHolder(typeof(Pop3), Interlocked.Increment(ref _instanceCounter), null);
			Encoding = ASCII8bit.Instance;
		}

		public event EventHandler<Pop3CommandSentEventArgs> CommandSent;

		public event EventHandler<Pop3ResponseReadEventArgs> ResponseRead;

		public event EventHandler<Pop3StateChangedEventArgs> StateChanged;

		public event EventHandler<Pop3TransferProgressEventArgs> TransferProgress;

		public Pop3Settings Settings
		{
			get { return _settings; }
			set { _settings = value ?? new Pop3Settings(); }
		}

		public ILogWriter LogWriter
		{
			get { return _logger.UserLogWriter; }
			set { _logger.UserLogWriter = value; }
		}

		internal LogWriterHolder Logger { get { return _logger; } }

		public Encoding Encoding { get; set; }

		/// <summary>The timeout of each network wait in milliseconds (0: none).</summary>
		public int Timeout
		{
			get { return _timeout; }
			set
			{
				if (value < 0)
					throw Messages.CreateArgumentOutOfRangeException("value", value, "Timeout is out of range of valid values.");
				_timeout = value;
			}
		}

		public Pop3State State { get { return _state; } }

		public string ServerName { get; private set; }

		public int ServerPort { get; private set; }

		public string UserName { get; private set; }

		public override bool IsConnected { get { return _state == Pop3State.Connected || _state == Pop3State.Authenticated; } }

		public override bool IsAuthenticated { get { return _state == Pop3State.Authenticated; } }

		internal bool IsAborting { get { lock (_sync) return _aborting; } }

		public void SetSocketFactory(ISocketFactory factory)
		{
			_factory = factory;
		}

		/// <summary>Asks a pending operation to end.</summary>
		public void Abort()
		{
			lock (_sync)
				_aborting = true;
		}

		#region Session plumbing

		internal void Log(LogLevel level, string area, string format, params object[] args)
		{
			if (!_logger.IsEnabled(level))
				return;
			_logger.Write(level, area, args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
		}

		internal void Log(LogLevel level, string area, string message, byte[] buffer, int offset, int length)
		{
			if (_logger.IsEnabled(level))
				_logger.Write(level, typeof(Pop3), 0, area, message, buffer, offset, length);
		}

		internal void CheckTimeout()
		{
			lock (_sync)
			{
				if (_aborting)
				{
					_aborting = false;
					Shutdown();
					throw new Pop3Exception("Operation was aborted.", Pop3ExceptionStatus.OperationAborted);
				}
			}
			if (_timeout > 0 && Environment.TickCount - _deadline > 0)
			{
				Shutdown();
				throw new Pop3Exception("Timeout exceeded.", Pop3ExceptionStatus.Timeout);
			}
		}

		private void ResetTimeout()
		{
			_deadline = Environment.TickCount + (_timeout > 0 ? _timeout : int.MaxValue / 2);
		}

		private void Lock()
		{
			lock (_sync)
			{
				if (_state == Pop3State.Disposed)
					throw new ObjectDisposedException("Pop3");
				if (_locked)
					throw new InvalidOperationException("Another operation is pending.");
				_locked = true;
				_aborting = false;
			}
		}

		private void Unlock()
		{
			lock (_sync)
				_locked = false;
		}

		private void SetState(Pop3State state)
		{
			Pop3State old = _state;
			if (old == state)
				return;
			_state = state;
			EventHandler<Pop3StateChangedEventArgs> handler = StateChanged;
			if (handler != null)
				handler(this, new Pop3StateChangedEventArgs(old, state));
		}

		private void Shutdown()
		{
			Pop3Control control = _control;
			_control = null;
			if (control != null)
			{
				try
				{
					control.Dispose();
				}
				catch (SocketException)
				{
				}
				catch (IOException)
				{
				}
			}
			if (_state != Pop3State.Disposed)
				SetState(Pop3State.Disconnected);
		}

		private void CheckConnected()
		{
			if (_state == Pop3State.Disposed)
				throw new ObjectDisposedException("Pop3");
			if (_control == null)
				throw new InvalidOperationException("Not connected to the server.");
		}

		private void CheckAuthenticated()
		{
			CheckConnected();
			if (_state != Pop3State.Authenticated)
				throw new Pop3Exception("Not logged in.", Pop3ExceptionStatus.LoginRequired);
		}

		/// <summary>Runs an operation under the session lock, turning socket failures into Pop3Exception.</summary>
		private T Run<T>(Func<T> operation)
		{
			Lock();
			try
			{
				ResetTimeout();
				return operation();
			}
			catch (SocketException ex)
			{
				Shutdown();
				throw new Pop3Exception(ex.Message, ex, Pop3ExceptionStatus.SocketError);
			}
			catch (ProxySocketException ex)
			{
				Shutdown();
				throw new Pop3Exception(ex.Message, ex, ex.Status == ProxySocketExceptionStatus.NameResolutionFailure ? Pop3ExceptionStatus.NameResolutionFailure : Pop3ExceptionStatus.ConnectFailure);
			}
			catch (Pop3Exception ex)
			{
				if (ex.Status == Pop3ExceptionStatus.ConnectionClosed)
					Shutdown();
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		private void SendCommand(string command, string reportLine = null)
		{
			ResetTimeout();
			byte[] data = Encoding.GetBytes(command + "\r\n");
			using (_logger.HideSensitiveData(reportLine != null))
				_control.SendLine(data);
			string shown = reportLine ?? command;
			Log(LogLevel.Info, "Command", shown);
			EventHandler<Pop3CommandSentEventArgs> handler = CommandSent;
			if (handler != null)
				handler(this, new Pop3CommandSentEventArgs(shown));
		}

		/// <summary>Reads one response line; "-ERR" throws (ProtocolError), so does anything but "+OK" or "+".</summary>
		private string ReadResponse()
		{
			ResetTimeout();
			int total;
			string line = _control.ReceiveLine(out total);
			Log(LogLevel.Info, "Response", line);
			EventHandler<Pop3ResponseReadEventArgs> handler = ResponseRead;
			if (handler != null)
				handler(this, new Pop3ResponseReadEventArgs(line));
			if (line.StartsWith("+OK", StringComparison.OrdinalIgnoreCase) || line.StartsWith("+", StringComparison.Ordinal))
				return line;
			if (line.StartsWith("-ERR", StringComparison.OrdinalIgnoreCase))
				throw new Pop3Exception(line.Length > 4 ? line.Substring(4).Trim() : "Negative response.", Pop3ExceptionStatus.ProtocolError);
			throw new Pop3Exception("Invalid POP3 response.", Pop3ExceptionStatus.ServerProtocolViolation);
		}

		private string Execute(string command, string reportLine = null)
		{
			SendCommand(command, reportLine);
			return ReadResponse();
		}

		/// <summary>Reads multi-line data up to the terminating "." line into output (dot-unstuffed).</summary>
		private long ReadData(Stream output)
		{
			DestuffingStream stream = new DestuffingStream(output);
			stream.FixInvalidEndings = _settings.IgnoreInvalidEndings;
			long done = 0;
			EventHandler<Pop3TransferProgressEventArgs> handler = TransferProgress;
			while (!stream.EndSeen)
			{
				ResetTimeout();
				int n = _control.ReceiveData(stream, _settings.IgnoreInvalidEndings);
				done += n;
				if (handler != null)
					handler(this, new Pop3TransferProgressEventArgs(Pop3TransferState.Downloading, done, n));
			}
			if (handler != null)
				handler(this, new Pop3TransferProgressEventArgs(Pop3TransferState.None, done, 0));
			return stream.Written;
		}

		private List<string> ReadDataLines()
		{
			MemoryStream m = new MemoryStream();
			ReadData(m);
			List<string> lines = new List<string>();
			foreach (string line in Encoding.GetString(m.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				lines.Add(line);
			return lines;
		}

		#endregion

		#region Connect and login

		public string Connect(string serverName)
		{
			return Connect(serverName, 0, SslMode.None);
		}

		public string Connect(string serverName, int serverPort)
		{
			return Connect(serverName, serverPort, SslMode.None);
		}

		public string Connect(string serverName, SslMode security)
		{
			return Connect(serverName, 0, security);
		}

		/// <summary>Connects (port 0: 110, or 995 for implicit TLS) and returns the server's greeting.</summary>
		public string Connect(string serverName, int serverPort, SslMode security)
		{
			if (serverName == null)
				throw new ArgumentNullException("serverName");
			serverName = serverName.Trim();
			if (serverName.Length == 0)
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			if (serverPort == 0)
				serverPort = security == SslMode.Implicit ? 995 : 110;
			if (serverPort < 1 || serverPort > 65535)
				throw Messages.CreateArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			if (_control != null)
				throw new InvalidOperationException("Already connected to the server.");

			return Run(() =>
			{
				ServerName = serverName;
				ServerPort = serverPort;
				Log(LogLevel.Info, "Info", "Connecting to {0}:{1} using {2}.", serverName, serverPort, "Pop3");
				_control = new Pop3Control(this, _factory, serverName, serverPort);
				try
				{
					if (security == SslMode.Implicit)
						_control.Upgrade(CopyParameters());
					string greeting = ReadResponse();
					int lt = greeting.IndexOf('<');
					int gt = lt < 0 ? -1 : greeting.IndexOf('>', lt);
					_apopTimestamp = gt > lt && lt >= 0 ? greeting.Substring(lt, gt - lt + 1) : null;
					SetState(Pop3State.Connected);
					ReadCapabilities();
					if (security == SslMode.Explicit)
					{
						Execute("STLS");
						_control.Upgrade(CopyParameters());
						ReadCapabilities();
					}
					return greeting.Length > 3 ? greeting.Substring(3).Trim() : "";
				}
				catch
				{
					Shutdown();
					throw;
				}
			});
		}

		private TlsParameters CopyParameters()
		{
			return _settings.CopyParameters(null, this, ServerName, message => new Pop3Exception(message, Pop3ExceptionStatus.OperationFailure));
		}

		private void ReadCapabilities()
		{
			try
			{
				Execute("CAPA");
				_capabilities = " " + string.Join(" ", ReadDataLines().ToArray()).ToUpperInvariant() + " ";
			}
			catch (Pop3Exception ex)
			{
				if (ex.Status != Pop3ExceptionStatus.ProtocolError)
					throw;
				_capabilities = " ";
			}
		}

		public void Login(string userName, string password)
		{
			Login(userName, password, Pop3Authentication.Auto);
		}

		/// <summary>Logs in with the integrated (SSPI) methods; these need Windows and refuse here.</summary>
		public void Login(Pop3Authentication method)
		{
			if (method != Pop3Authentication.Ntlm && method != Pop3Authentication.Gssapi && method != Pop3Authentication.Auto)
				throw new ArgumentException("The method needs a user name and a password.", "method");
			// In this stub every call throws. Either an ArgumentException is raised above for
			// methods that need credentials, or this Pop3Exception is raised. Rebex's Pop3 instead
			// logs in on Windows with the current user's credentials through NTLM or GSSAPI.
			throw new Pop3Exception("SSPI authentication is not supported on this platform.", Pop3ExceptionStatus.OperationFailure);
		}

		public void Login(string userName, string password, Pop3Authentication method)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");
			if (password == null)
				throw new ArgumentNullException("password");
			Run(() =>
			{
				CheckConnected();
				if (_state == Pop3State.Authenticated)
					throw new InvalidOperationException("Already logged in.");
				if (method == Pop3Authentication.Auto)
					method = _apopTimestamp != null ? Pop3Authentication.Apop : _capabilities != null && _capabilities.Contains(" PLAIN ") ? Pop3Authentication.Plain : Pop3Authentication.ClearText;
				switch (method)
				{
					case Pop3Authentication.ClearText:
						Execute("USER " + userName);
						Execute("PASS " + password, "PASS ********");
						break;
					case Pop3Authentication.Plain:
						Execute("AUTH PLAIN");
						string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + userName + "\0" + password));
						Execute(plain, "********");
						break;
					case Pop3Authentication.Apop:
						if (_apopTimestamp == null)
							throw new Pop3Exception("The server does not support APOP.", Pop3ExceptionStatus.OperationFailure);
						string digest;
						using (MD5 md5 = MD5.Create())
							digest = BitConverter.ToString(md5.ComputeHash(Encoding.GetBytes(_apopTimestamp + password))).Replace("-", "").ToLowerInvariant();
						Execute("APOP " + userName + " " + digest, "APOP " + userName + " ********");
						break;
					default:
						// Only Ntlm and Gssapi reach this branch, and in this stub they throw even
						// when a user name and password are given. Rebex's Pop3 instead performs
						// NTLM or GSSAPI authentication with those credentials.
						throw new Pop3Exception("SSPI authentication is not supported on this platform.", Pop3ExceptionStatus.OperationFailure);
				}
				UserName = userName;
				SetState(Pop3State.Authenticated);
				return true;
			});
		}

		public string Disconnect()
		{
			return Disconnect(false);
		}

		/// <summary>Ends the session; with rollback the deletions are undone (RSET) before QUIT.</summary>
		public string Disconnect(bool rollback)
		{
			if (_control == null)
				return "";
			return Run(() =>
			{
				try
				{
					if (rollback && _state == Pop3State.Authenticated)
						Execute("RSET");
					string bye = Execute("QUIT");
					return bye.Length > 3 ? bye.Substring(3).Trim() : "";
				}
				finally
				{
					Shutdown();
				}
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (_state == Pop3State.Disposed)
				return;
			Shutdown();
			SetState(Pop3State.Disposed);
		}

		#endregion

		#region Messages

		public int GetMessageCount()
		{
			return Run(() =>
			{
				CheckAuthenticated();
				string stat = Execute("STAT");
				int count;
				long size;
				Pop3Parse.ParseIntLong(stat.Substring(3), out count, out size);
				return count;
			});
		}

		public Pop3MessageCollection GetMessageList()
		{
			return GetMessageList(Pop3ListFields.Fast);
		}

		/// <summary>Lists the messages with the asked fields (LIST, UIDL, and TOP n 0 for the headers).</summary>
		public Pop3MessageCollection GetMessageList(Pop3ListFields fields)
		{
			return Run(() =>
			{
				CheckAuthenticated();
				SortedDictionary<int, long> lengths = new SortedDictionary<int, long>();
				Execute("LIST");
				foreach (string line in ReadDataLines())
				{
					int n;
					long length;
					Pop3Parse.ParseIntLong(line, out n, out length);
					lengths[n] = length;
				}
				Dictionary<int, string> uids = new Dictionary<int, string>();
				if ((fields & Pop3ListFields.UniqueId) == Pop3ListFields.UniqueId)
				{
					Execute("UIDL");
					foreach (string line in ReadDataLines())
					{
						int n;
						string uid;
						Pop3Parse.ParseIntUid(line, out n, out uid);
						uids[n] = uid;
					}
				}
				Pop3MessageCollection list = new Pop3MessageCollection();
				foreach (KeyValuePair<int, long> item in lengths)
				{
					string uid;
					uids.TryGetValue(item.Key, out uid);
					Pop3MessageInfo info;
					if ((fields & Pop3ListFields.FullHeaders) == Pop3ListFields.FullHeaders)
					{
						MimeMessage headers = null;
						Exception error = null;
						try
						{
							headers = LoadHeaders(item.Key);
						}
						catch (MimeException ex)
						{
							error = ex;
						}
						info = new Pop3MessageInfo(item.Key, uid, item.Value, headers, error);
					}
					else
					{
						info = new Pop3MessageInfo(item.Key, uid, item.Value);
					}
					info.ApplyFields(fields | Pop3ListFields.SequenceNumber);
					list.AddInternal(info, !_settings.DoNotAllowDuplicateUniqueIds);
				}
				return list;
			});
		}

		private MimeMessage LoadHeaders(int sequenceNumber)
		{
			MemoryStream m = new MemoryStream();
			Execute("TOP " + sequenceNumber.ToString(CultureInfo.InvariantCulture) + " 0");
			ReadData(m);
			m.Position = 0;
			MimeMessage headers = new MimeMessage();
			headers.Options = _settings.IgnoreUnparsableHeaders ? MimeOptions.IgnoreUnparsableHeaders : MimeOptions.None;
			headers.Load(m);
			return headers;
		}

		private static void CheckSequenceNumber(int sequenceNumber)
		{
			if (sequenceNumber < 1)
				throw Messages.CreateArgumentOutOfRangeException("sequenceNumber", sequenceNumber, "Sequence number is out of range of valid values.");
		}

		/// <summary>Downloads a message (RETR) to output; returns the bytes written.</summary>
		public long GetMessage(int sequenceNumber, Stream output)
		{
			CheckSequenceNumber(sequenceNumber);
			if (output == null)
				throw new ArgumentNullException("output");
			return Run(() =>
			{
				CheckAuthenticated();
				Execute("RETR " + sequenceNumber.ToString(CultureInfo.InvariantCulture));
				return ReadData(output);
			});
		}

		public long GetMessage(int sequenceNumber, string fileName)
		{
			using (FileStream f = File.Create(fileName))
				return GetMessage(sequenceNumber, f);
		}

		/// <summary>Downloads the headers of a message (TOP n 0) to output; returns the bytes written.</summary>
		public long GetMessageHeaders(int sequenceNumber, Stream output)
		{
			CheckSequenceNumber(sequenceNumber);
			if (output == null)
				throw new ArgumentNullException("output");
			return Run(() =>
			{
				CheckAuthenticated();
				Execute("TOP " + sequenceNumber.ToString(CultureInfo.InvariantCulture) + " 0");
				return ReadData(output);
			});
		}

		public MimeMessage GetMimeMessage(int sequenceNumber)
		{
			MemoryStream m = new MemoryStream();
			GetMessage(sequenceNumber, m);
			m.Position = 0;
			MimeMessage message = new MimeMessage();
			message.Load(m);
			return message;
		}

		public MailMessage GetMailMessage(int sequenceNumber)
		{
			return new MailMessage(GetMimeMessage(sequenceNumber));
		}

		/// <summary>Marks a message deleted (DELE); it goes when the session ends.</summary>
		public void Delete(int sequenceNumber)
		{
			CheckSequenceNumber(sequenceNumber);
			Run(() =>
			{
				CheckAuthenticated();
				Execute("DELE " + sequenceNumber.ToString(CultureInfo.InvariantCulture));
				return true;
			});
		}

		/// <summary>Undoes the deletions of this session (RSET).</summary>
		public void Undelete()
		{
			Run(() =>
			{
				CheckAuthenticated();
				Execute("RSET");
				return true;
			});
		}

		#endregion
	}
}
