/*
 * Wraps one IMAP client session so callers can run operations without handling dropped connections
 * themselves. Work goes through WithConnection, which opens the session on demand, reopens it when
 * it is no longer in the Connected state, and retries operations that fail with connection errors.
 * Every reopen builds a fresh session through OpenNetworkConnection, logs in again and reselects
 * the folder last chosen through SelectFolder. The reselect fails if the folder's UIDVALIDITY has
 * changed. Once the retries run out or Dispose is called, the instance is marked closed and
 * rejects further work.
 */
using System;
using Rebex;
using Rebex.Net;
using RalviRio.Core;
using RalviRio.Connectors.Mailboxes;

internal sealed class ImapVirtualConnection : IDisposable
{
	/// <summary>
	/// Allows up to four attempts per operation: the first try plus three retries.
	/// </summary>
	private const int MaximumNumberOfConnectionFailureRetries = 3;
	private const int DelayBetweenNetworkRetriesSeconds = 10;

	private readonly string _serverName;
	private readonly int _port;
	private readonly string _protocol;
	private readonly int _timeout;
	private readonly ICertificateVerifier _certificateVerifier;
	private readonly DebugLog _connectionDebugLog;
	private readonly ConnectionMonitor _connectionMonitor;
	private readonly IImapAuthentication _authentication;

	/// <summary>
	/// The currently selected folder. <c>null</c> if no folder is currently selected.
	/// </summary>
	private string _selectedFolder;

	/// <summary>
	/// If <c>_selectedFolder</c> is not <c>null</c>, this member holds the
	/// UIDVALIDITY of <c>_selectedFolder</c> at the time when we selected it.
	/// </summary>
	private long _selectedFolderUidValidity;

	/// <summary>
	/// Null while no live session exists; it is set only after a session has been fully opened and
	/// logged in.
	/// </summary>
	private Imap _networkConnection;

	/// <summary>
	/// Set by Dispose or by exhausted retries; WithConnection checks it before doing any work.
	/// </summary>
	private bool _closed;

	/// <summary>
	/// Initializes and opens a new connection.
	/// </summary>
	public ImapVirtualConnection(
		string serverName, int port, string protocol, int timeout,
		ICertificateVerifier certificateVerifier, IImapAuthentication authentication,
		DebugLog connectionDebugLog, ConnectionMonitor connectionMonitor
		)
	{
		// Zero is accepted for port and means the protocol's default port is chosen at connect
		// time.
		if (serverName == null)
		{
			throw new ArgumentNullException("serverName");
		}
		if (port < 0)
		{
			throw new ArgumentOutOfRangeException("port");
		}
		if (authentication == null)
		{
			throw new ArgumentNullException("authentication");
		}
		authentication.Validate();

		this._authentication = authentication;
		this._serverName = serverName;
		this._port = port;
		this._protocol = protocol;
		this._timeout = timeout;
		this._certificateVerifier = certificateVerifier;
		this._connectionDebugLog = connectionDebugLog;
		this._connectionMonitor = connectionMonitor;

		this._selectedFolder = null;
		this._selectedFolderUidValidity = 0;

		// The constructor connects right away, so connection and login failures surface here as
		// exceptions.
		this.OpenNetworkConnection();
	}

	#region IDisposable Members

	public void Dispose()
	{
		// The null check makes a second Dispose harmless, because CloseNetworkConnection throws
		// when no session exists.
		if (this._networkConnection != null)
		{
			this.CloseNetworkConnection(maybeLogout: true);
		}
		this._closed = true;
	}

	#endregion

	public bool Closed
	{
		get { return _closed; }
	}

	/// <summary>
	/// Creates a new IMAP connection, logs in and restores the previously selected folder.
	/// </summary>
	private void OpenNetworkConnection()
	{
		if (this._networkConnection != null)
		{
			throw new InvalidOperationException("Connection is already established.");
		}
		Imap connection = new Imap();
		try
		{
			connection.EnabledExtensions |= ImapExtensions.Compress;
			connection.Timeout = this._timeout;
			if (this._connectionMonitor != null)
			{
				connection.SetSocketFactory(new MonitoredSocketFactory(this._connectionMonitor));
			}
			connection.CommandSent += NetworkConnectionCommandSent;
			if (this._connectionDebugLog != null)
			{
				connection.LogWriter = this._connectionDebugLog;
			}

			connection.Settings.UsePeekForGetMessage = true;
			connection.Settings.IgnoreUnparsableHeaders = true;
			connection.Settings.IgnoreUnparsableSignatures = true;
			connection.Settings.NormalizeInboxName = false;
										
			// Example: a port of 0 with protocol "IMAP-SSL" connects to 993, and a port of 0 with
			// any other protocol connects to 143.
			int port = (this._port != 0) ? this._port : ((this._protocol == "IMAP-SSL") ? 993 : 143);

			Logger.Info("Connecting to $:$, protocol: $", this._serverName, port, this._protocol);
			connection.Settings.SslServerCertificateVerifier = this._certificateVerifier;
			connection.Settings.SslAllowedVersions = TlsDefaults.DefaultRebexTlsProtocols;
			connection.Connect(this._serverName, port, MessageIdNormalizer.GetSslModeFromProtocol(this._protocol));

			if (string.Compare(this._serverName, "imap.mail.yahoo.com", StringComparison.OrdinalIgnoreCase) == 0)
			{
				// Source: https://docs.rebex.net/imap/imapclient-servers
				connection.DiYahooHack();
			}

			try
			{
				// The log level is raised to Info only around the login call, and the finally
				// block resets it to DefaultLogLevel even if login throws.
				if (this._connectionDebugLog != null)
				{
					((ILogWriter)this._connectionDebugLog).Level = LogLevel.Info;
				}
				try
				{
					this._authentication.Login(connection);
				}
				finally
				{
					if (this._connectionDebugLog != null)
					{
						((ILogWriter)this._connectionDebugLog).Level = DebugLog.DefaultLogLevel;
					}
				}
			}
			catch (ImapException ex)
			{
				// A protocol error during login becomes an ApplicationException with a generic
				// authentication message; any other ImapException is rethrown unchanged.
				if (ex.Status == ImapExceptionStatus.ProtocolError)
				{
					throw new ApplicationException(SR.GenericAuthenticateError(ex.Message));
				}
				throw;
			}

			// restore context
			if (this._selectedFolder != null)
			{
				Logger.Info("Opening folder $", this._selectedFolder);
				connection.SelectFolder(this._selectedFolder);
				// A different UIDVALIDITY means the folder's message UIDs are no longer the ones
				// known from before, so the restore is refused.
				if (connection.CurrentFolder.ValidityId != this._selectedFolderUidValidity)
				{
					throw new InvalidOperationException("The IMAP folder's UIDVALIDITY has changed. Unable to restore connection.");
				}
			}

			Logger.Info("The connection has been established/restored.");
			this._networkConnection = connection;
		}
		catch
		{
			// The half-built session is disposed and _networkConnection stays null, so the next
			// attempt starts from scratch.
			DisposeHelper.SafeDisposeAndNull(ref connection);
			throw;
		}
	}

	private void CloseNetworkConnection(bool maybeLogout)
	{
		if (this._networkConnection == null)
		{
			throw new InvalidOperationException("Already disconnected.");
		}

		Imap copyOfConnection = this._networkConnection;
		// The field is cleared before Disconnect or Dispose runs, so the instance counts as
		// disconnected even if those calls throw.
		this._networkConnection = null;

		try
		{
			if (maybeLogout)
			{
				// Try to log out. Ignore errors.
				Logger.Info("Trying to log out");
				try
				{
					copyOfConnection.Disconnect();
				}
				catch (Exception ex)
				{
					Logger.Exception("ImapVirtualConnection.CloseNetworkConnection", ex);
				}
			}

			// Close the connection.
			Logger.Info("Closing connection");
			copyOfConnection.Dispose();
		}
		catch (Exception ex)
		{
			Logger.Exception("ImapVirtualConnection.CloseNetworkConnection", ex);
		}
	}

	private void NetworkConnectionCommandSent(object sender, ImapCommandSentEventArgs e)
	{
		Logger.Info("IMAP command sent: $", e.Command);
		// Each sent command is counted once in the connection monitor, if one was supplied.
		this._connectionMonitor?.CommandsSent(1);
	}


	public void WithConnection(Action<Imap> action)
	{
		// The action is wrapped in a function that returns null, so both overloads share the same
		// retry loop.
		Func<Imap, object> func = delegate(Imap conn)
		{
			action(conn);
			return null;
		};
		this.WithConnection<object>(func);
	}

	public T WithConnection<T>(Func<Imap, object> func)
	{
		if (this._closed)
		{
			throw new Exception("The IMAP connection has been closed.");
		}

		// Example trace: attempts run with remainingRetries at 3, 2, 1 and 0. A failure at 3
		// retries immediately, failures at 2 and 1 wait 10 seconds each, and a failure at 0 closes
		// the instance and throws the last connection error.
		for (int remainingRetries = MaximumNumberOfConnectionFailureRetries; remainingRetries >= 0; --remainingRetries)
		{
			if (remainingRetries < MaximumNumberOfConnectionFailureRetries)
			{
				Logger.Info("Retrying ($ of $)",
					MaximumNumberOfConnectionFailureRetries - remainingRetries, MaximumNumberOfConnectionFailureRetries);
			}

			Exception connectionError;
			object result = this.WithConnectionInternal(func, out connectionError);

			if (connectionError == null)
			{
				return (T)result;
			}

			if (remainingRetries == MaximumNumberOfConnectionFailureRetries)
			{
				Logger.Info("Will retry immediately.");
			}
			else if (remainingRetries > 0)
			{
				Logger.Info("Waiting $ seconds", DelayBetweenNetworkRetriesSeconds);
				// Retry after a short delay
				System.Threading.Thread.Sleep(DelayBetweenNetworkRetriesSeconds * 1000);
			}
			else
			{
				// Marking the instance closed makes later WithConnection calls fail at once
				// instead of starting new retry rounds.
				this._closed = true;
				throw connectionError;
			}
		}
		throw new InvalidOperationException("RetryCount < 0"); // Will never happen.
	}

	/// <summary>
	/// Connects, if neccessary, and calls the <paramref name="func"/> with an IMAP connection.
	/// </summary>
	/// <param name="connectionError">
	/// On output, will be <c>null</c> if <paramref name="func"/> succeeded; or will be the
	/// <see cref="Exception" /> that indicates a connection error. Other errors are rethrown.
	/// </param>
	private object WithConnectionInternal(Func<Imap, object> func, out Exception connectionError)
	{
		connectionError = null;

		try
		{
			if (this._networkConnection == null)
			{
				OpenNetworkConnection();
			}
			else if (this._networkConnection.State != ImapState.Connected)
			{
				Logger.Info("Existing IMAP connection is in state $. Reopening.", this._networkConnection.State);
				CloseNetworkConnection(maybeLogout: false);
				OpenNetworkConnection();
			}
			return func(this._networkConnection);
		}
		catch (Exception ex)
		{
			Logger.Exception("ImapVirtualConnection.WithConnectionInternal", ex);

			// Analyse the exception.
			if (!IsConnectionErrorException(ex) && this._networkConnection?.State == ImapState.Connected)
			{
				// Not a connection error, so reraise the exception.
				throw;
			}
			if (this._networkConnection != null)
			{
				Logger.Info("Exception left IMAP connection in state $. Treating as connection error.", this._networkConnection.State);
				CloseNetworkConnection(maybeLogout: false);
			}
			else
			{
				Logger.Info("Exception indicates a connection error.");
			}
			connectionError = ex;
			return null;
		}
	}

	private static bool IsConnectionErrorException(Exception ex)
	{
		ImapException ie = ex as ImapException;
		if (ie != null)
		{
			// ImapException statuses that break out of the switch go on to the TlsException check
			// below and end up returning false. Only the listed network-level statuses count as
			// connection errors.
			switch (ie.Status)
			{
				case ImapExceptionStatus.ServerProtocolViolation:
					break;
				case ImapExceptionStatus.OperationFailure:
					break;
				case ImapExceptionStatus.OperationAborted:
					break;
				case ImapExceptionStatus.AsyncError:
					break;
				case ImapExceptionStatus.ConnectFailure:
				case ImapExceptionStatus.ConnectionClosed:
				case ImapExceptionStatus.NameResolutionFailure:
				case ImapExceptionStatus.ReceiveFailure:
				case ImapExceptionStatus.SendFailure:
				case ImapExceptionStatus.Timeout:
					return true;
			}
		}
		TlsException te = ex as TlsException;
		if (te != null)
		{
			switch (te.Status)
			{
				case NetworkSessionExceptionStatus.UnclassifiableError:
					break;
				case NetworkSessionExceptionStatus.ProtocolError:
					break;
				case NetworkSessionExceptionStatus.ServerProtocolViolation:
					break;
				case NetworkSessionExceptionStatus.ConnectFailure:
				case NetworkSessionExceptionStatus.ConnectionClosed:
				case NetworkSessionExceptionStatus.ReceiveFailure:
				case NetworkSessionExceptionStatus.SendFailure:
				case NetworkSessionExceptionStatus.Timeout:
					return true;
			}
		}
		return false;
	}

	public void SelectFolder(string folder)
	{
		if (folder == null)
		{
			throw new ArgumentNullException("folder");
		}

		Logger.Info("Selecting folder $", folder);

		// Clear these values to make sure that the folder is selected.
		this._selectedFolder = null;
		this._selectedFolderUidValidity = 0;

		long uidValidity = 0;
		this.WithConnection(conn =>
		{
			conn.SelectFolder(folder);
			uidValidity = conn.CurrentFolder.ValidityId;
		});

		// Only modify the class members, if no exception has occurred above.
		this._selectedFolder = folder;
		this._selectedFolderUidValidity = uidValidity;
	}
}
