// Stands in for the SMTP client of the Rebex mail library (Rebex.Net.Smtp, SmtpState, SmtpAuthentication,
// SmtpException, SmtpExceptionStatus, SmtpRejectedRecipient, SmtpSettings, SmtpCommandSentEventArgs) with the
// members the server's SMTP mailboxes use. It speaks ESMTP (RFC 5321, STARTTLS, AUTH PLAIN/LOGIN/CRAM-MD5/XOAUTH2)
// over the socket and TLS stand-ins; messages are written by the MIME stand-ins (MimeKit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Rebex.Logging;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;
using Rebex.Security.Cryptography;

namespace Rebex.Net
{
	/// <summary>
	/// Imitates the Rebex SMTP client with a hand-written ESMTP session. Connect opens the socket,
	/// wraps it in TlsSocket for implicit TLS or after STARTTLS, and keeps the EHLO extension lines
	/// in upper case. Login picks a mechanism from the AUTH line of those extensions. Send issues
	/// MAIL FROM, one RCPT TO per recipient, then DATA with a Bcc-free, dot-stuffed copy of the
	/// message. Replies are read line by line through an 8192-byte buffer, and Expect turns any
	/// reply code of 400 or more into an SmtpException that carries that code.
	/// </summary>
	public enum SmtpState
	{
		Disconnected = 0,
		Connecting = 1,
		Ready = 2,
		Connected = Ready,
		Sending = 3,
		Reading = 4,
		Disposed = 5,
	}

	public enum SmtpAuthentication
	{
		Auto = 0,
		ClearText = 1,
		Login = ClearText,
		Plain = 2,
		CramMD5 = 3,
		DigestMD5 = 4,
		Ntlm = 5,
		GssApi = 6,
		Secure = 7,
		OAuth20 = 8,
	}

	public enum SmtpSecurity
	{
		None = SslMode.None,
		Implicit = SslMode.Implicit,
		Explicit = SslMode.Explicit,
	}

	public enum SmtpExceptionStatus
	{
		Success = 0,
		NameResolutionFailure = 1,
		ConnectFailure = 2,
		ConnectionClosed = 3,
		ProtocolError = 4,
		Timeout = 5,
		OperationAborted = 6,
		UnclassifiableError = 7,
		ServerProtocolViolation = 8,
		SocketError = 9,
		OperationFailure = 10,
		LoginRequired = 11,
	}

	public enum SmtpDeliveryMethod
	{
		Network = 0,
		SpecifiedPickupDirectory = 1,
	}

	/// <summary>A recipient the server refused.</summary>
	public class SmtpRejectedRecipient
	{
		public SmtpRejectedRecipient(string address, Exception error)
		{
			Address = address;
			Error = error;
		}

		public string Address { get; private set; }

		public Exception Error { get; private set; }
	}

	[Serializable]
	public class SmtpException : NetworkSessionException
	{
		private readonly SmtpRejectedRecipient[] _rejected;

		public SmtpException(string message) : this(message, SmtpExceptionStatus.UnclassifiableError) { }

		public SmtpException(string message, Exception innerException) : this(message, innerException, SmtpExceptionStatus.UnclassifiableError) { }

		public SmtpException(string message, SmtpExceptionStatus status) : this(message, null, status) { }

		public SmtpException(string message, Exception innerException, SmtpExceptionStatus status) : base(message, innerException)
		{
			SetStatus(status);
		}

		internal SmtpException(string message, SmtpExceptionStatus status, SmtpRejectedRecipient[] rejected) : this(message, null, status)
		{
			_rejected = rejected;
		}

		internal SmtpException(int code, string reply) : base(reply + " (" + code.ToString(CultureInfo.InvariantCulture) + ").")
		{
			SetStatus(SmtpExceptionStatus.ProtocolError);
			Code = code;
			ProtocolCode = code.ToString(CultureInfo.InvariantCulture);
			ProtocolMessage = reply;
		}

		protected SmtpException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public new SmtpExceptionStatus Status { get; private set; }

		/// <summary>The SMTP reply code of a refused command, or 0.</summary>
		public int Code { get; private set; }

		public SmtpRejectedRecipient[] GetRejectedRecipients()
		{
			return _rejected == null ? new SmtpRejectedRecipient[0] : (SmtpRejectedRecipient[])_rejected.Clone();
		}

		private void SetStatus(SmtpExceptionStatus status)
		{
			Status = status;
			switch (status)
			{
				case SmtpExceptionStatus.NameResolutionFailure: base.Status = NetworkSessionExceptionStatus.NameResolutionFailure; break;
				case SmtpExceptionStatus.ConnectFailure: base.Status = NetworkSessionExceptionStatus.ConnectFailure; break;
				case SmtpExceptionStatus.ConnectionClosed: base.Status = NetworkSessionExceptionStatus.ConnectionClosed; break;
				case SmtpExceptionStatus.ProtocolError: base.Status = NetworkSessionExceptionStatus.ProtocolError; break;
				case SmtpExceptionStatus.Timeout: base.Status = NetworkSessionExceptionStatus.Timeout; break;
				case SmtpExceptionStatus.OperationAborted: base.Status = NetworkSessionExceptionStatus.OperationAborted; break;
				case SmtpExceptionStatus.ServerProtocolViolation: base.Status = NetworkSessionExceptionStatus.ServerProtocolViolation; break;
				case SmtpExceptionStatus.SocketError: base.Status = NetworkSessionExceptionStatus.SocketError; break;
				case SmtpExceptionStatus.OperationFailure:
				case SmtpExceptionStatus.LoginRequired: base.Status = NetworkSessionExceptionStatus.OperationFailure; break;
				default: base.Status = NetworkSessionExceptionStatus.UnclassifiableError; break;
			}
		}
	}

	public class SmtpCommandSentEventArgs : EventArgs
	{
		public SmtpCommandSentEventArgs(string command) { Command = command; }

		public string Command { get; private set; }
	}

	public class SmtpResponseReadEventArgs : EventArgs
	{
		public SmtpResponseReadEventArgs(string response) { Response = response; }

		public string Response { get; private set; }
	}

	[Serializable]
	public class SmtpSettings : SslSettings
	{
	}

	/// <summary>
	/// An SMTP client session.
	/// </summary>
	public class Smtp : NetworkSession
	{
		private static int _instanceCounter;

		private readonly LogWriterHolder _logger;
		private readonly byte[] _buffer = new byte[8192];
		private int _bufferLength;
		private ISocket _socket;
		private ISocketFactory _factory;
		private SmtpSettings _settings = new SmtpSettings();
		private SmtpState _state = SmtpState.Disconnected;
		private bool _authenticated;
		private string _extensions = "";
		private int _timeout = 60000;
		private int _deadline;

		public Smtp()
		{
			_logger = new LogWriterHolder(typeof(Smtp), Interlocked.Increment(ref _instanceCounter), null);
		}

		public event EventHandler<SmtpCommandSentEventArgs> CommandSent;

		public event EventHandler<SmtpResponseReadEventArgs> ResponseRead;

		public SmtpSettings Settings
		{
			get { return _settings; }
			set { _settings = value ?? new SmtpSettings(); }
		}

		public ILogWriter LogWriter
		{
			get { return _logger.UserLogWriter; }
			set { _logger.UserLogWriter = value; }
		}

		/// <summary>The name this client gives in EHLO/HELO (default: the machine's name).</summary>
		public string ClientDomain { get; set; }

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

		public SmtpState State { get { return _state; } }

		public string ServerName { get; private set; }

		public int ServerPort { get; private set; }

		public override bool IsConnected { get { return _socket != null; } }

		public override bool IsAuthenticated { get { return _authenticated; } }

		public void SetSocketFactory(ISocketFactory factory)
		{
			_factory = factory;
		}

		#region Wire

		private void Log(LogLevel level, string area, string message)
		{
			if (_logger.IsEnabled(level))
				_logger.Write(level, area, message);
		}

		private void ResetTimeout()
		{
			_deadline = Environment.TickCount + (_timeout > 0 ? _timeout : int.MaxValue / 2);
		}

		private void Shutdown()
		{
			ISocket socket = _socket;
			_socket = null;
			_authenticated = false;
			_bufferLength = 0;
			if (socket != null)
			{
				try
				{
					socket.Close();
				}
				catch (SocketException)
				{
				}
				catch (IOException)
				{
				}
			}
			if (_state != SmtpState.Disposed)
				_state = SmtpState.Disconnected;
		}

		private void SendRaw(byte[] data, int offset, int count)
		{
			ResetTimeout();
			while (count > 0)
			{
				int sent = _socket.Send(data, offset, count, SocketFlags.None);
				offset += sent;
				count -= sent;
			}
		}

		private void SendCommand(string command, string reportLine = null)
		{
			_state = SmtpState.Sending;
			byte[] data = Encoding.UTF8.GetBytes(command + "\r\n");
			using (_logger.HideSensitiveData(reportLine != null))
				SendRaw(data, 0, data.Length);
			string shown = reportLine ?? command;
			Log(LogLevel.Info, "Command", shown);
			EventHandler<SmtpCommandSentEventArgs> handler = CommandSent;
			if (handler != null)
				handler(this, new SmtpCommandSentEventArgs(shown));
		}

		private string ReadLine()
		{
			ResetTimeout();
			while (true)
			{
				for (int i = 1; i < _bufferLength; i++)
				{
					if (_buffer[i] == '\n' && _buffer[i - 1] == '\r')
					{
						string line = Encoding.UTF8.GetString(_buffer, 0, i - 1);
						_bufferLength -= i + 1;
						Array.Copy(_buffer, i + 1, _buffer, 0, _bufferLength);
						return line;
					}
				}
				if (_bufferLength == _buffer.Length)
					throw new SmtpException("SMTP response is too long.", SmtpExceptionStatus.ServerProtocolViolation);
				while (!_socket.Poll(1000000, SocketSelectMode.SelectRead))
				{
					if (_timeout > 0 && Environment.TickCount - _deadline > 0)
					{
						Shutdown();
						throw new SmtpException("Timeout exceeded.", SmtpExceptionStatus.Timeout);
					}
				}
				int received = _socket.Receive(_buffer, _bufferLength, _buffer.Length - _bufferLength, SocketFlags.None);
				if (received == 0)
				{
					Shutdown();
					throw new SmtpException("The server has closed the connection.", SmtpExceptionStatus.ConnectionClosed);
				}
				_bufferLength += received;
			}
		}

		/// <summary>Reads a (multi-line) reply; gives its code and the text of its lines.</summary>
		private int ReadReply(out string text)
		{
			_state = SmtpState.Reading;
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				string line = ReadLine();
				Log(LogLevel.Info, "Response", line);
				EventHandler<SmtpResponseReadEventArgs> handler = ResponseRead;
				if (handler != null)
					handler(this, new SmtpResponseReadEventArgs(line));
				int code;
				if (line.Length < 3 || !int.TryParse(line.Substring(0, 3), NumberStyles.None, CultureInfo.InvariantCulture, out code))
					throw new SmtpException("Invalid SMTP response.", SmtpExceptionStatus.ServerProtocolViolation);
				if (sb.Length > 0)
					sb.Append('\n');
				sb.Append(line.Length > 4 ? line.Substring(4) : "");
				if (line.Length < 4 || line[3] != '-')
				{
					text = sb.ToString();
					_state = SmtpState.Ready;
					return code;
				}
			}
		}

		/// <summary>Sends a command and reads its reply; a reply outside 2xx/3xx throws (ProtocolError).</summary>
		private string Execute(string command, string reportLine = null)
		{
			SendCommand(command, reportLine);
			return Expect();
		}

		private string Expect()
		{
			string text;
			int code = ReadReply(out text);
			if (code >= 400)
				throw new SmtpException(code, text);
			return text;
		}

		private T Run<T>(Func<T> operation)
		{
			if (_state == SmtpState.Disposed)
				throw new ObjectDisposedException("Smtp");
			try
			{
				return operation();
			}
			catch (SocketException ex)
			{
				Shutdown();
				throw new SmtpException(ex.Message, ex, SmtpExceptionStatus.SocketError);
			}
			catch (ProxySocketException ex)
			{
				Shutdown();
				throw new SmtpException(ex.Message, ex, ex.Status == ProxySocketExceptionStatus.NameResolutionFailure ? SmtpExceptionStatus.NameResolutionFailure : SmtpExceptionStatus.ConnectFailure);
			}
			catch (TlsException)
			{
				Shutdown();
				throw;
			}
		}

		private void CheckConnected()
		{
			if (_socket == null)
				throw new InvalidOperationException("Not connected to the server.");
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

		/// <summary>Connects (port 0: 25, or 465 for implicit TLS), says EHLO and returns the greeting.</summary>
		public string Connect(string serverName, int serverPort, SslMode security)
		{
			if (serverName == null)
				throw new ArgumentNullException("serverName");
			serverName = serverName.Trim();
			if (serverName.Length == 0)
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			if (serverPort == 0)
				serverPort = security == SslMode.Implicit ? 465 : 25;
			if (serverPort < 1 || serverPort > 65535)
				throw Messages.CreateArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			if (_socket != null)
				throw new InvalidOperationException("Already connected to the server.");

			return Run(() =>
			{
				ServerName = serverName;
				ServerPort = serverPort;
				_state = SmtpState.Connecting;
				Log(LogLevel.Info, "Info", "Connecting to " + serverName + ":" + serverPort + " using Smtp.");
				try
				{
					ISocket socket = NetworkUtilExt.CreateFactory(_factory, _logger).CreateSocket();
					socket.Timeout = _timeout;
					ResetTimeout();
					socket.Connect(serverName, serverPort);
					_socket = socket;
					if (security == SslMode.Implicit)
						Upgrade();
					string greeting = Expect();
					Hello();
					if (security == SslMode.Explicit)
					{
						Execute("STARTTLS");
						Upgrade();
						Hello();
					}
					return greeting;
				}
				catch
				{
					Shutdown();
					throw;
				}
			});
		}

		private void Upgrade()
		{
			TlsParameters parameters = _settings.CopyParameters(null, this, ServerName, message => new SmtpException(message, SmtpExceptionStatus.OperationFailure));
			TlsSocket tls = new TlsSocket(_socket);
			tls.Parameters = parameters;
			tls.Timeout = _timeout;
			tls.LogWriter = _logger;
			tls.Negotiate();
			_socket = tls;
			_bufferLength = 0;
		}

		private void Hello()
		{
			string domain = ClientDomain;
			if (string.IsNullOrEmpty(domain))
				domain = Environment.MachineName;
			SendCommand("EHLO " + domain);
			string text;
			int code = ReadReply(out text);
			if (code >= 400)
			{
				Execute("HELO " + domain);
				_extensions = "";
				return;
			}
			_extensions = "\n" + text.ToUpperInvariant() + "\n";
		}

		private string GetAuthMethods()
		{
			foreach (string line in _extensions.Split('\n'))
			{
				if (line.StartsWith("AUTH ", StringComparison.Ordinal) || line.StartsWith("AUTH=", StringComparison.Ordinal))
					return " " + line.Substring(5) + " ";
			}
			return " ";
		}

		public void Login(string userName, string password)
		{
			Login(userName, password, SmtpAuthentication.Auto);
		}

		/// <summary>Logs in with the integrated (SSPI) methods; these need Windows and refuse here.</summary>
		public void Login(SmtpAuthentication method)
		{
			// In this stub every call throws, including Auto, whereas Rebex itself can log in with
			// the current Windows account through these integrated methods.
			if (method != SmtpAuthentication.Secure && method != SmtpAuthentication.Ntlm && method != SmtpAuthentication.GssApi && method != SmtpAuthentication.Auto)
				throw new ArgumentException("The method needs a user name and a password.", "method");
			throw new SmtpException("SSPI authentication is not supported on this platform.", SmtpExceptionStatus.OperationFailure);
		}

		/// <summary>Logs in; for OAuth20 the password is the access token.</summary>
		public void Login(string userName, string password, SmtpAuthentication method)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");
			if (password == null)
				throw new ArgumentNullException("password");
			Run(() =>
			{
				CheckConnected();
				string methods = GetAuthMethods();
				if (method == SmtpAuthentication.Auto)
				{
					if (methods.Contains(" PLAIN "))
						method = SmtpAuthentication.Plain;
					else if (methods.Contains(" LOGIN "))
						method = SmtpAuthentication.Login;
					else if (methods.Contains(" CRAM-MD5 "))
						method = SmtpAuthentication.CramMD5;
					else
						throw new SmtpException("The server supports no password authentication method.", SmtpExceptionStatus.OperationFailure);
				}
				switch (method)
				{
					case SmtpAuthentication.Plain:
						string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + userName + "\0" + password));
						Execute("AUTH PLAIN " + plain, "AUTH PLAIN ********");
						break;
					case SmtpAuthentication.Login:
						Execute("AUTH LOGIN");
						Execute(Convert.ToBase64String(Encoding.UTF8.GetBytes(userName)));
						Execute(Convert.ToBase64String(Encoding.UTF8.GetBytes(password)), "********");
						break;
					case SmtpAuthentication.CramMD5:
						string challenge = Execute("AUTH CRAM-MD5");
						byte[] key = Encoding.UTF8.GetBytes(password);
						string digest;
						using (CryptMD5Cram hmac = new CryptMD5Cram(key))
							digest = BitConverter.ToString(hmac.ComputeHash(Convert.FromBase64String(challenge.Trim()))).Replace("-", "").ToLowerInvariant();
						Execute(Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + " " + digest)), "********");
						break;
					case SmtpAuthentication.DigestMD5:
						string digestChallenge = Execute("AUTH DIGEST-MD5");
						CryptMD5Digest md5Digest = new CryptMD5Digest(digestChallenge.Trim(), "smtp");
						string rspauth = Execute(md5Digest.DigestMD5(userName, password), "********");
						if (!md5Digest.CompareResponse(rspauth.Trim()))
							throw new SmtpException("Bad DIGEST-MD5 response was received from the server.", SmtpExceptionStatus.OperationFailure);
						Execute("");
						break;
					case SmtpAuthentication.OAuth20:
						string xoauth = Convert.ToBase64String(Encoding.UTF8.GetBytes("user=" + userName + "\u0001auth=Bearer " + password + "\u0001\u0001"));
						SendCommand("AUTH XOAUTH2 " + xoauth, "AUTH XOAUTH2 ********");
						string text;
						int code = ReadReply(out text);
						if (code == 334)
						{
							// the server's error details come as a challenge; an empty answer ends the exchange
							SendCommand("");
							code = ReadReply(out text);
						}
						if (code >= 400)
							throw new SmtpException(code, text);
						break;
					default:
						throw new SmtpException("SSPI authentication is not supported on this platform.", SmtpExceptionStatus.OperationFailure);
				}
				_authenticated = true;
				return true;
			});
		}

		public string Disconnect()
		{
			if (_socket == null)
				return "";
			return Run(() =>
			{
				try
				{
					return Execute("QUIT");
				}
				finally
				{
					Shutdown();
				}
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (_state == SmtpState.Disposed)
				return;
			Shutdown();
			_state = SmtpState.Disposed;
		}

		#endregion

		#region Send

		/// <summary>Sends a message to its To, Cc and Bcc recipients, from its Sender or first From address.</summary>
		public void Send(MailMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			Send(message.ToMimeMessage());
		}

		public void Send(MimeMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			MailAddress sender = message.Sender ?? (message.From.Count > 0 ? message.From[0] : null);
			if (sender == null)
				throw new SmtpException("The message has no sender.", SmtpExceptionStatus.OperationFailure);
			List<string> recipients = new List<string>();
			foreach (MailAddressCollection list in new MailAddressCollection[] { message.To, message.CC, message.Bcc })
				foreach (MailAddress a in list)
					recipients.Add(a.Address);
			Send(message, sender.Address, recipients.ToArray());
		}

		public void Send(MimeMessage message, string sender, string recipients)
		{
			if (recipients == null)
				throw new ArgumentNullException("recipients");
			List<string> list = new List<string>();
			foreach (MailAddress a in new MailAddressCollection(recipients))
				list.Add(a.Address);
			Send(message, sender, list.ToArray());
		}

		public void Send(MailMessage message, string sender, string recipients)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			Send(message.ToMimeMessage(), sender, recipients);
		}

		/// <summary>MAIL FROM, RCPT TO for each recipient, DATA with the message (Bcc removed, dot-stuffed).</summary>
		public void Send(MimeMessage message, string sender, string[] recipients)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			if (sender == null)
				throw new ArgumentNullException("sender");
			if (recipients == null || recipients.Length == 0)
				throw new ArgumentException("No recipients.", "recipients");
			Run(() =>
			{
				CheckConnected();
				Execute("MAIL FROM:<" + sender + ">");
				List<SmtpRejectedRecipient> rejected = new List<SmtpRejectedRecipient>();
				foreach (string recipient in recipients)
				{
					try
					{
						Execute("RCPT TO:<" + recipient + ">");
					}
					catch (SmtpException ex)
					{
						if (ex.Status != SmtpExceptionStatus.ProtocolError)
							throw;
						rejected.Add(new SmtpRejectedRecipient(recipient, ex));
					}
				}
				if (rejected.Count == recipients.Length)
				{
					Execute("RSET");
					throw new SmtpException("One or more recipients rejected. Call SmtpException.GetRejectedRecipients() to get a collection of rejected email addresses.", SmtpExceptionStatus.OperationFailure, rejected.ToArray());
				}
				Execute("DATA");
				MimeMessage copy = message.Clone();
				copy.Headers.Remove("Bcc");
				byte[] data = copy.ToByteArray();
				SendData(data);
				Expect();
				if (rejected.Count > 0)
					throw new SmtpException("One or more recipients rejected. Call SmtpException.GetRejectedRecipients() to get a collection of rejected email addresses.", SmtpExceptionStatus.OperationFailure, rejected.ToArray());
				return true;
			});
		}

		private void SendData(byte[] data)
		{
			_state = SmtpState.Sending;
			MemoryStream stuffed = new MemoryStream(data.Length + 64);
			bool lineStart = true;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (lineStart && b == '.')
					stuffed.WriteByte((byte)'.');
				stuffed.WriteByte(b);
				lineStart = b == '\n';
			}
			if (!lineStart)
				stuffed.Write(new byte[] { 13, 10 }, 0, 2);
			stuffed.Write(new byte[] { (byte)'.', 13, 10 }, 0, 3);
			byte[] all = stuffed.ToArray();
			for (int offset = 0; offset < all.Length; offset += 65536)
				SendRaw(all, offset, Math.Min(65536, all.Length - offset));
			Log(LogLevel.Info, "Command", "(message data, " + data.Length.ToString(CultureInfo.InvariantCulture) + " bytes)");
		}

		#endregion
	}
}
