/*
 * Adapts a Rebex Pop3 client to the mailbox session contract and exposes the server as a single
 * Inbox. Callers connect and authenticate, then call EnumMessages to fetch the message list.
 * NextMessage then steps through that list and downloads only each message's headers. GetMessage
 * and DeleteMessage take the sequence number handed out as each MessageInfo key. The list and its
 * cursor are shared state, and SelectFolder resets them. Folder creation, uploads, purging and
 * store hints throw NotSupportedException.
 */
using System;
using System.IO;

using RalviRio.Connectors.Mailboxes;
using Rebex;
using Rebex.Net;

internal sealed class PopMailbox : MailboxSession, IDisposable
{
	/// <summary>
	/// Optional; when null, no monitored socket factory is installed and no commands are counted.
	/// </summary>
	private ConnectionMonitor _connectionMonitor;
	private Pop3 pop3;
	private DebugLog connlog;
	private string welcomeMessage;
	private Pop3MessageCollection messages;
	/// <summary>
	/// -1 means before the first message; NextMessage increments before reading, so its first call
	/// reads index 0.
	/// </summary>
	private int messageIndex = -1;

	public PopMailbox(bool writeConnectionDebugLog, ConnectionMonitor connectionMonitor)
	{
		this._connectionMonitor = connectionMonitor;
		this.pop3 = new Pop3();
		this.pop3.Settings.SslAllowedVersions = TlsSettings.DefaultRebexTlsProtocols;
		if (_connectionMonitor != null)
			pop3.SetSocketFactory(new MonitoredSocketFactory(connectionMonitor));
		// Every command sent is logged and counted as one toward the monitor.
		this.pop3.CommandSent += Pop3CommandSent;
		// Without the flag connlog stays null, and Authenticate checks for that before touching
		// its level.
		if (!writeConnectionDebugLog) return;
		this.connlog = new DebugLog();
		this.pop3.LogWriter = this.connlog;
	}

	private void Pop3CommandSent(object sender, Pop3CommandSentEventArgs e)
	{
		Logger.Info("POP3 command sent: $", e.Command);
		if (_connectionMonitor != null)
			_connectionMonitor.CommandsSent(1);
	}

	public MailboxFeatures SupportMask
	{
		get
		{
			const MailboxFeatures mask =
				MailboxFeatures.RandomAccess |
				MailboxFeatures.InboxFolderDetection;

			return mask;
		}
	}

	public void SetTimeout(int value)
	{
		this.pop3.Timeout = value;
	}

	public void Dispose()
	{
		if (this.pop3 != null)
		{
			// Disconnect errors are only logged so disposal still runs; if disposing throws, pop3
			// is still nulled, so a second Dispose skips this block.
			try
			{
				try
				{
					this.pop3.Disconnect(false);
				}
				catch (Exception ex)
				{
					Logger.Exception("Pop3Mailbox.Dispose:Disconnect", ex);
				}
				ObjectDisposer.DisposeAndNull(ref this.pop3);
			}
			catch
			{
				this.pop3 = null;
			}
		}
		ObjectDisposer.DisposeAndNull(ref this.connlog);
		GC.SuppressFinalize(this);
	}

	public bool IsReady
	{
		get
		{
			return this.pop3.State == Pop3State.Authenticated;
		}
	}

	public void Connect(
		string hostAndPort,
		string protocol,
		ICertificateVerifier certverifier)
	{
		// 995 only when protocol is exactly "POP3-SSL" (case-sensitive comparison); any other
		// value gets 110.
		int defaultPort = protocol == "POP3-SSL" ? 995 : 110;
		HostAndPort networkAddress = HostAndPort.Parse(hostAndPort, defaultPort, HostAndPort.ParseMode.Legacy);
		this.Connect(networkAddress.Host, networkAddress.Port, protocol, certverifier);
	}

	public void Connect(
		string host,
		int port,
		string protocol,
		ICertificateVerifier certverifier)
	{
		this.pop3.Settings.SslServerCertificateVerifier = certverifier;
		Logger.Info("Connecting to $:$, protocol: $", host, port, protocol);
		// The server greeting is kept for WelcomeMessage, which stays null until a connect
		// succeeds.
		this.welcomeMessage = this.pop3.Connect(host, port, ProtocolHelper.GetSslModeFromProtocol(protocol));
	}

	public string WelcomeMessage
	{
		get
		{
			return this.welcomeMessage;
		}
	}

	public void Authenticate(string userName, string password)
	{
		Logger.Info("Authenticating user $", userName ?? "(NTLM)");
		try
		{
			// The debug log level is switched to Info only around the login, and the finally
			// restores it even when the login throws.
			if (this.connlog != null)
				this.connlog.Level = LogLevel.Info;

			try
			{
				// A null user name selects NTLM, which is called with no user name or password.
				if (userName != null)
					this.pop3.Login(userName, password, Pop3Authentication.Auto);

				else
					this.pop3.Login(Pop3Authentication.Ntlm);
			}
			finally
			{
				if (this.connlog != null)
					this.connlog.Level = DebugLog.DefaultLogLevel;
			}
		}
		catch (Pop3Exception ex)
		{
			// Protocol errors from the server become an ApplicationException with a generic
			// authenticate message; other Pop3Exception statuses propagate unchanged.
			if (ex.Status == Pop3ExceptionStatus.ProtocolError)
				throw new ApplicationException(SR.GenericAuthenticateError(ex.Message));

			throw;
		}
	}

	public SourceFolder GetFolders()
	{
		SourceFolder folders = new SourceFolder();
		// SelectFolder never compares against this key; it only rejects null and resets
		// enumeration.
		SourceFolder folder = folders.CreateFolder("Inbox");
		folder.Key = "INBOX";
		folder.IsInboxFolder = true;
		return folders;
	}

	public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}

	public void SelectFolder(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");

		this.EnumMessagesReset();
	}

	public bool IsReadOnlyFolder
	{
		get
		{
			throw new InvalidOperationException();
		}
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotSupportedException();
	}

	private void EnumMessagesReset()
	{
		this.messages = null;
		this.messageIndex = -1;
	}

	public int EnumMessages(MessageCallback callback)
	{
		this.EnumMessagesReset();
		// Only sizes are listed here; headers are fetched one message at a time in NextMessage.
		this.messages = this.pop3.GetMessageList(Pop3ListFields.Size);
		this.messageIndex = -1;
		return this.messages.Count;
	}

	private int GetSequenceNumber()
	{
		return this.messages[this.messageIndex].SequenceNumber;
	}

	/// <summary>
	/// EnumMessages must run first, because after a reset messages is null. Past the end every call
	/// returns null, since the index keeps growing.
	/// </summary>
	public MessageInfo NextMessage()
	{
		++this.messageIndex;
		if (this.messageIndex >= this.messages.Count)
			return null;

		int sequenceNumber = this.GetSequenceNumber();
		MemoryStream memoryStream = new MemoryStream();
		this.pop3.GetMessageHeaders(sequenceNumber, memoryStream);
		// GetMessageHeaders leaves the stream positioned at its end, so it is rewound for
		// FromStream to read from the start.
		memoryStream.Seek(0L, SeekOrigin.Begin);
		MessageHeader messageHeader = MessageHeader.ParseFromStream(memoryStream);
		// Key is the boxed sequence number, and GetMessage and DeleteMessage cast it back with
		// (int), so any other key type throws InvalidCastException. DateUtc falls back to the
		// current UTC time when no date can be taken from the header.
		return new MessageInfo()
		{
			Key = sequenceNumber,
			NormalizedMessageID = messageHeader.NormalizedMessageID,
			NormalizedHeaderHash = messageHeader.NormalizedHeaderHash,
			MustNotDelete = false,
			DateUtc = PopMailbox.GetReceivedDateFromHeader(messageHeader).GetValueOrDefault(DateTime.UtcNow),
			DisplayName = messageHeader.FastDispSubject,
			IsRead = true
		};
	}

	private static DateTime? GetReceivedDateFromHeader(MessageHeader header)
	{
		HeaderDateParser headerDateParser = new HeaderDateParser()
		{
			HeaderString = header.ToString()
		};
		return headerDateParser.SupposedDate;
	}

	public void GetMessage(object key, Stream stream)
	{
		this.pop3.GetMessage((int)key, stream);
	}

	public void DeleteMessage(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");

		MailboxOpener.RequireReady(this);
		this.pop3.Delete((int)key);
	}

	public void Purge()
	{
		throw new NotSupportedException();
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}

	/// <summary>
	/// For anything that isn't a Pop3Exception it returns false and leaves text and critical
	/// unchanged; POP3 errors are always marked non-critical.
	/// </summary>
	public static bool AnalyzeException(Exception ex, ref string text, ref bool critical)
	{
		Pop3Exception pop3Exception = ex as Pop3Exception;
		if (pop3Exception == null)
			return false;

		if (pop3Exception.Status == Pop3ExceptionStatus.ProtocolError)
			text = SR.GenericServerError("POP3", pop3Exception.Message);

		else
			text = pop3Exception.Message;

		critical = false;
		return true;
	}

	public void CancelAsync()
	{
	}
}
