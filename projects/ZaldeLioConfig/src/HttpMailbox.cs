/*
 * Turns ServerSettings into a connected mailbox object. MailboxFactory.OpenMailbox dispatches on
 * the upper-case protocol string to IMAP, POP3, SMTP or HTTP openers, each of which returns a
 * ready mailbox or disposes the half-built one and rethrows. For HTTP and HTTPS,
 * HttpMailboxFactory works out an EWS URL from the configured host, or from Exchange autodiscover
 * using an e-mail address found in the settings. It then opens an Exchange Web Services mailbox
 * and on most failures retries over WebDAV against the same host. ZaldeLioMailbox is a separate
 * read-only mailbox that fetches the version, folder lists, message lists and message files as
 * plain GET requests and parses the CSV replies.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Connectors.Mailboxes;
using RalviRio.Core;
using RalviRio.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

//----------------------------------------------------------------------------

internal static class HttpMailboxFactory
{
	/// <summary>
	/// Protocol is accepted here in any letter case, unlike the upper-case switch in
	/// MailboxFactory.
	/// </summary>
	public static MailboxBase OpenMailbox(ServerSettings settings)
	{
		if (settings == null)
			throw new ArgumentNullException("settings");
		if (settings.Protocol == null)
			throw new ArgumentNullException("settings.Protocol");
		if (string.Compare(settings.Protocol, "http", StringComparison.OrdinalIgnoreCase) != 0 && string.Compare(settings.Protocol, "https", StringComparison.OrdinalIgnoreCase) != 0)
			throw new ArgumentOutOfRangeException("settings.Protocol");

		string ewsUrl;
		string webDavHostName;
		WebException webEx = null;
		// With a host configured, the EWS URL is the lower-cased protocol, the host and the fixed
		// path /EWS/Exchange.asmx, and WebDAV uses the same host.
		if (settings.Host != null)
		{
			ewsUrl = settings.Protocol.ToLowerInvariant() + "://" + settings.Host + "/EWS/Exchange.asmx";
			webDavHostName = settings.Host;
		}
		else
		{
			Logger.Info("Server name is not specified. Using Exchange Autodiscover to auto-detect the server name / EWS URL.");

			string autoDiscoverEmailAddress = null;

			string emailAddressForAutoDiscover = null;
			bool exchangeUseWebServicesV2 = false;
			IExchangeAutodiscoverCredentials exchangeHttpEwsAuthentication = null;
			// The autodiscover address comes from the first source that yields a valid e-mail
			// address: the HTTP settings' own autodiscover address, then the WebDAV mailbox name,
			// then the user name.
			if (settings is HttpServerSettings hsett)
			{
				exchangeHttpEwsAuthentication = hsett.EwsAuthentication;
				exchangeUseWebServicesV2 = hsett.UseExchangeAutodiscoverV2;
				emailAddressForAutoDiscover = hsett.GetEmailAddressForAutoDiscover();
				if (RalviRioAddress.IsEmailAddress(emailAddressForAutoDiscover))
				{
					Logger.Info("Valid email address ($) read from profile settings. Using this for autodiscover.", emailAddressForAutoDiscover);
					autoDiscoverEmailAddress = emailAddressForAutoDiscover;
				}
			}
			if (autoDiscoverEmailAddress == null && settings is WebDavServerSettings webDavServerSettings)
			{
				emailAddressForAutoDiscover = webDavServerSettings.HttpMailbox;
				if (emailAddressForAutoDiscover != null && RalviRioAddress.IsEmailAddress(emailAddressForAutoDiscover))
				{
					Logger.Info("The specified mailbox ($) looks like an e-mail address. Using this for autodiscover.", emailAddressForAutoDiscover);
					autoDiscoverEmailAddress = emailAddressForAutoDiscover;
				}
			}
			if (autoDiscoverEmailAddress == null && RalviRioAddress.IsEmailAddress(settings.UserName))
			{
				Logger.Info("The specified user name ($) looks like an e-mail address. Using this for autodiscover.", settings.UserName);
				autoDiscoverEmailAddress = settings.UserName;
			}
			if (autoDiscoverEmailAddress == null)
				Logger.Info("No e-mail address which could be used for autodiscover can be found.");

			if (autoDiscoverEmailAddress != null && ExchangeAutodiscover.Intf != null)
			{
				ewsUrl = null;
				// The V2 lookup is tried first when enabled; a null result falls through to the
				// credentialed lookup, which uses the EWS authentication object when present and
				// otherwise the user name and password.
				if (exchangeUseWebServicesV2)
				{
					ewsUrl = ExchangeAutodiscover.Intf.GetExchangeWebServiceUrlV2(autoDiscoverEmailAddress);
				}
				if (ewsUrl == null)
				{
					try
					{
						Microsoft.Exchange.WebServices.Data.ExchangeCredentials cred;
						if (exchangeHttpEwsAuthentication != null)
						{
							cred = exchangeHttpEwsAuthentication.GetExchangeAutodiscoverCredentials();
						}
						else
						{
							cred = new NetworkCredential(settings.UserName, settings.Password);
						}
						ewsUrl = ExchangeAutodiscover.Intf.GetExchangeWebServiceUrl(autoDiscoverEmailAddress, cred, settings.RemoteCertificateValidationCallback, true);
					}
					catch (Exception ex)
					{
						Logger.Exception("HttpMailbox.OpenMailbox:ExchangeAutodiscover.Intf.Autodiscover", ex);
						// Only a WebException wrapped as the inner exception is kept, so a
						// certificate trust failure can be reported on its own below.
						webEx = ex.InnerException as WebException;
						ewsUrl = null;
					}
				}
			}
			else
				ewsUrl = null;

			// A discovered URL whose scheme differs from the configured protocol, for example an
			// https URL when Protocol is http, is discarded and leads to the autodiscover failure
			// error.
			if (ewsUrl != null && !ewsUrl.StartsWith(settings.Protocol + "://", StringComparison.OrdinalIgnoreCase))
			{
				Logger.Warn("The protocol in the auto-detected EWS URL does not match the specified protocol.");
				ewsUrl = null;
			}

			if (ewsUrl == null)
			{
				// Without a URL there is nothing to connect to, so a user error is thrown: the TLS
				// trust message when autodiscover failed on certificate trust, the generic
				// autodiscover message otherwise.
				if (webEx?.Status == WebExceptionStatus.TrustFailure)
				{
					throw new RalviRio.Common.Interfaces.UserErrorException(RalviRio.Common.SR.ExTlsTrustFailure);
				}
				throw new RalviRio.Common.Interfaces.UserErrorException(SR.HttpMailboxExchangeAutodiscoverFailed);
			}

			// The WebDAV fallback targets the host part of the discovered EWS URL.
			webDavHostName = new Uri(ewsUrl).Host;
		}
		try
		{
			// If settings is not an HttpServerSettings, this cast throws InvalidCastException,
			// which only the last catch takes, so WebDAV is tried.
			return OpenMailboxEws((HttpServerSettings)settings, ewsUrl, false);
		}
		catch (EwsHttpException ex) when (ex.StatusCode == 401)
		{
			// An HTTP 401 from EWS is rethrown with no WebDAV retry; other EWS HTTP errors are
			// logged and retried over WebDAV, and a WebDAV failure then propagates.
			throw;
		}
		catch (EwsHttpException ex)
		{
			Logger.Exception("HttpMailbox.OpenMailbox:EwsHttpException", ex);
			return OpenMailboxWebDav(settings, webDavHostName);
		}
		catch (EwsException ex)
		{
			// For the three impersonation error codes, delegate access is tried first; if it
			// fails, WebDAV is tried next, and if WebDAV fails too the original EwsException is
			// rethrown.
			if (ex.ResponseCode == "ErrorImpersonateUserDenied" || ex.ResponseCode == "ErrorImpersonationDenied" || ex.ResponseCode == "ErrorImpersonationFailed")
			{
				// https://docs.microsoft.com/en-us/exchange/client-developer/exchange-web-services/ews-faults
				// https://docs.microsoft.com/en-us/exchange/client-developer/exchange-web-services/how-to-configure-impersonation
				Logger.Info("Impersonation denied. Trying EWS delegate access...");
				try
				{
					MailboxBase mb = OpenMailboxEws((HttpServerSettings)settings, ewsUrl, true);
					Logger.Exception("Uncritical exception - EWS impersonation is not available, but EWS delegate access is.", ex);
					return mb;
				}
				catch (Exception exEWSDelegateAccess)
				{
					Logger.Exception("Uncritical exception - we just checked if EWS delegate access is available to be used instead of EWS impersonation.", exEWSDelegateAccess);
				}
			}
			try
			{
				MailboxBase mb = OpenMailboxWebDav(settings, webDavHostName);
				Logger.Exception("Uncritical exception - EWS ist not available, but WebDAV is.", ex);
				return mb;
			}
			catch (Exception exWebDAValt)
			{
				Logger.Exception("Uncritical exception - we just checked if WebDAV is available to be used instead of EWS.", exWebDAValt);
			}
			throw;
		}
		catch (ExchangeVersionTooOldException)
		{
			// Rethrown without logging or fallback, ahead of the ExchangeException handler that
			// logs before rethrowing.
			throw;
		}
		catch (ExchangeException exews)
		{
			Logger.ExceptionInContext("HttpMailbox", exews, "OpenMailbox");
			throw;
		}
		catch (Exception ex)
		{
			// Any other failure while opening EWS is logged as uncritical and WebDAV is tried; its
			// exception, if any, propagates.
			Logger.Exception("Uncritical exception - we just checked if Exchange Web Services are available.", ex);
			return OpenMailboxWebDav(settings, webDavHostName);
		}
	}

	private static MailboxBase OpenMailboxEws(HttpServerSettings settings, string ewsUrl, bool useDelegateAccess)
	{
		if (settings == null)
			throw new ArgumentNullException(nameof(settings));
		if (settings.EwsAuthentication == null)
			throw new ArgumentNullException(nameof(settings) + "." + nameof(settings.EwsAuthentication));
		if (ewsUrl == null)
			throw new ArgumentNullException(nameof(ewsUrl));

		// When the mailbox name equals the user name, ignoring case, null is passed to
		// ExchangeMailbox as the primary SMTP address.
		string ewsPrimarySmtpAddress = settings.HttpMailbox;
		if (string.Compare(ewsPrimarySmtpAddress, settings.UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
			ewsPrimarySmtpAddress = null;

		IExchangeAutodiscoverCredentials ewsAuth = settings.EwsAuthentication;
		bool ewsPublicFolders = settings.PublicFolders;
		string emailAddressForAutoDiscover = settings.GetEmailAddressForAutoDiscover();
		int ewsTimeout = MailboxFactory.GetEffectiveMillisecondsTimeout(settings);

		// Find public folder hostnames
		string publicFolderHierarchyServer = null;
		string publicFolderContentServer = null;

		// Public folder routing servers are looked up only when public folders are enabled and an
		// autodiscover implementation exists; a failed lookup leaves both null.
		if (ewsPublicFolders)
		{
			if (ExchangeAutodiscover.Intf != null)
			{
				Microsoft.Exchange.WebServices.Data.ExchangeCredentials cred = ewsAuth.GetExchangeAutodiscoverCredentials();
				if (ExchangeAutodiscover.Intf.TryGetPublicFolderHierarchyRouting(emailAddressForAutoDiscover, cred, settings.RemoteCertificateValidationCallback, true, out publicFolderHierarchyServer, out publicFolderContentServer) == false)
				{
					publicFolderHierarchyServer = null;
					publicFolderContentServer = null;
				}
			}
		}

		return new ExchangeMailbox(ewsUrl, ewsAuth, ewsPrimarySmtpAddress, useDelegateAccess, ewsPublicFolders, ewsTimeout, settings.RemoteCertificateValidationCallback, settings.WriteConnectionDebugLog, null, settings.MailboxCache, publicFolderHierarchyServer, publicFolderContentServer, settings.IsMicrosoft365);
	}

	private static MailboxBase OpenMailboxWebDav(ServerSettings settings, string webdavServerName)
	{
		if (webdavServerName == null)
			throw new ArgumentNullException("webdavServerName");

		// The WebDAV mailbox name comes from WebDavServerSettings when set; otherwise it is
		// derived from the user name.
		string mailbox = null;
		if (settings is WebDavServerSettings)
			mailbox = ((WebDavServerSettings)settings).HttpMailbox;
		if (mailbox == null)
			mailbox = HttpMailboxUtility.GetHttpMailboxFromUserName(settings.UserName);

		// Secure mode is chosen only for the exact string "HTTPS".
		WebDavMailbox result = new WebDavMailbox(webdavServerName, settings.Protocol == "HTTPS", settings.UserName, settings.Password, mailbox, MailboxFactory.GetEffectiveMillisecondsTimeout(settings), settings.RemoteCertificateValidationCallback);
		try
		{
			// Connection and authentication happen here, so a returned mailbox is already logged
			// in; on failure the instance is disposed before rethrowing.
			result.ConnectAndAuthenticate();
			return result;
		}
		catch
		{
			Utility.DisposeAndNull(ref result);
			throw;
		}
	}
}

//----------------------------------------------------------------------------

internal sealed class MailboxFactory
{
	/// <summary>
	/// In seconds; used when settings.Timeout is below 1.
	/// </summary>
	public const int DefaultTimeout = 300;

	public static MailboxBase OpenMailbox(ServerSettings settings)
	{
		// Case-sensitive match on the protocol string; any value not listed throws
		// NotSupportedException.
		switch (settings.Protocol)
		{
			case "HTTP":
			case "HTTPS":
				return OpenMailboxHttp(settings);
			case "IMAP":
			case "IMAP-TLS":
			case "IMAP-SSL":
				return OpenMailboxImap(settings);
			case "POP3":
			case "POP3-TLS":
			case "POP3-SSL":
				return OpenMailboxPop3(settings);
			case "SMTP":
			case "SMTP-TLS":
			case "SMTP-SSL":
				return OpenMailboxSmtp(settings);
			default:
				throw new NotSupportedException();
		}
	}

	internal static int GetEffectiveMillisecondsTimeout(ServerSettings settings)
	{
		// Settings hold seconds and the result is milliseconds. Example: Timeout 0 gives 300 and
		// returns 300000; Timeout 45 returns 45000.
		int timeout = settings.Timeout;
		if (timeout < 1)
			timeout = DefaultTimeout;
		return timeout * 1000;
	}

	private static MailboxBase OpenMailboxHttp(ServerSettings settings)
	{
		return HttpMailboxFactory.OpenMailbox(settings);
	}

	private static MailboxBase OpenMailboxImap(ServerSettings settings)
	{
		ImapAuthentication imapAuthentication = null;
		MailboxType mailboxType = MailboxType.Generic;
		// MSServerSettings supply their own authentication and mailbox type; any other settings
		// log in with a plain user name and password on a generic mailbox.
		if (settings is MSServerSettings mss)
		{
			imapAuthentication = mss.CreateAuthentication();
			mailboxType = mss.MailboxType;
		}
		else
			imapAuthentication = new ImapPlainTextAuthentication() { UserName = settings.UserName, Password = settings.Password };

		// 0 is passed as the port argument to ServerSpec.Parse, and the parsed host and port go to
		// ImapMailbox.
		var ms2 = ServerSpec.Parse(settings.Host, 0, ServerSpec.PortResolution.Legacy);

		return new ImapMailbox(ms2.Host, ms2.Port, settings.Protocol, GetEffectiveMillisecondsTimeout(settings), settings.CertificateVerifier, mailboxType, imapAuthentication, settings.WriteConnectionDebugLog, null, settings.MailboxCache);
	}

	private static MailboxBase OpenMailboxPop3(ServerSettings settings)
	{
		Pop3Mailbox mailbox = new Pop3Mailbox(settings.WriteConnectionDebugLog, null);
		try
		{
			// The timeout is set before Connect, and Authenticate runs only after Connect returns;
			// any failure disposes the instance before rethrowing.
			mailbox.SetTimeout(GetEffectiveMillisecondsTimeout(settings));

			mailbox.Connect(settings.Host, settings.Protocol, settings.CertificateVerifier);

			mailbox.Authenticate(settings.UserName, settings.Password);

			return mailbox;
		}
		catch
		{
			Utility.DisposeAndNull(ref mailbox);
			throw;
		}
	}

	private static MailboxBase OpenMailboxSmtp(ServerSettings settings)
	{
		SmtpMailbox mailbox = new SmtpMailbox(settings.WriteConnectionDebugLog, null);
		try
		{
			// The cast requires SmtpServerSettings; any other settings type fails here and the
			// mailbox is disposed.
			mailbox.EmailAddress = ((SmtpServerSettings)settings).EmailAddress;

			mailbox.SetTimeout(GetEffectiveMillisecondsTimeout(settings));

			mailbox.Connect(settings.Host, settings.Protocol, settings.CertificateVerifier);

			// Authentication is skipped when no user name is configured.
			if (settings.UserName != null)
				mailbox.Authenticate(settings.UserName, settings.Password);

			return mailbox;
		}
		catch
		{
			Utility.DisposeAndNull(ref mailbox);
			throw;
		}
	}

	public static void RequireReady(MailboxBase mailbox)
	{
		if (!mailbox.IsReady)
			throw new ServerDisconnectedException();
	}
}

//----------------------------------------------------------------------------

internal sealed class ZaldeLioMailbox : MailboxBase, IDisposable
{
	/// <summary>
	/// Null when no user name and password pair was given; HttpGet then sends default credentials
	/// instead.
	/// </summary>
	private System.Net.ICredentials credentials;
	private string apiurl;
	private int timeout;
	private string httpUserAgent;
	/// <summary>
	/// A new GUID per instance keeps this mailbox's pooled connections in their own group so they
	/// can be closed together; null once closed.
	/// </summary>
	private string connectionGroupName;
	private System.Net.Security.RemoteCertificateValidationCallback _serverCertificateValidationCallback;

	/// <summary>
	/// Filled by EnumMessages and consumed by NextMessage; SelectFolder clears it.
	/// </summary>
	private List<MailInfo> messages = null;
	private long selectedFolderID = -1;
	private int currentMessageIndex = -1;

	public ZaldeLioMailbox(string protocol, string serverName, string userName, string password, int timeout, System.Net.Security.RemoteCertificateValidationCallback serverCertificateValidationCallback)
	{
		if (protocol != "HTTP" && protocol != "HTTPS")
			throw new ArgumentOutOfRangeException(protocol);

		if (serverName == null)
			throw new ArgumentNullException("serverName");

		// The port argument depends on protocol, 8461 for HTTP and 8462 for HTTPS, and the parsed
		// server spec forms the base URL.
		var ms2 = ServerSpec.Parse(serverName, (protocol == "HTTP") ? 8461 : 8462, ServerSpec.PortResolution.Legacy);
		apiurl = protocol.ToLowerInvariant() + "://" + ms2.ToString();
		// Supplying both user name and password selects the /b/ API path with explicit
		// credentials; otherwise the /n/ path is used with default credentials.
		if (userName != null && password != null)
		{
			credentials = new System.Net.NetworkCredential(userName, password);
			apiurl += "/b/current/api/";
		}
		else
		{
			credentials = null;
			apiurl += "/n/current/api/";
		}

		this.timeout = timeout;
		this._serverCertificateValidationCallback = serverCertificateValidationCallback;
		this.httpUserAgent = Fmt.GetFullAppName(false) + " " + MSEnv.AppVersion;
		this.connectionGroupName = Guid.NewGuid().ToString();
		try
		{
			// Fetching the server version tests the connection during construction; on failure the
			// group is closed and nulled, so a later Dispose does nothing, and the error
			// propagates.
			string ver = GetServerVersion();
			Logger.Info("RalviRio Server Version: $", ver);
		}
		catch
		{
			System.Net.ServicePointManager.FindServicePoint(apiurl, null).CloseConnectionGroup(connectionGroupName);
			connectionGroupName = null;
			throw;
		}
	}

	public void Dispose()
	{
		// The null check makes repeated Dispose calls do nothing.
		if (connectionGroupName != null)
		{
			System.Net.ServicePointManager.FindServicePoint(apiurl, null).CloseConnectionGroup(connectionGroupName);
			connectionGroupName = null;
		}
	}

	/// <summary>
	/// Identifies a message by the first two CSV columns of a folder listing; ToString gives
	/// "3:1200" for Gid 3 and Mid 1200.
	/// </summary>
	public class MessageKey
	{
		private int _gid;
		private long _mid;

		public int Gid
		{
			get { return _gid; }
			private set { _gid = value; }
		}
		public long Mid
		{
			get { return _mid; }
			private set { _mid = value; }
		}
		public MessageKey(int gid, long mid)
		{
			this.Gid = gid;
			this.Mid = mid;
		}
		public override string ToString()
		{
			return this.Gid.ToString() + ":" + this.Mid.ToString();
		}
	}

	/// <summary>
	/// Issues one GET for apiurl plus fileName and passes the open response stream to
	/// responseCallback, which must finish reading before this returns because the stream and
	/// response are disposed afterwards. WebExceptions are wrapped in an Exception with a formatted
	/// message; other exceptions pass through.
	/// </summary>
	private void HttpGet(string fileName, Action<Stream> responseCallback)
	{
		System.Net.HttpWebRequest httpRequest;
		try
		{
			httpRequest = (System.Net.HttpWebRequest)(System.Net.HttpWebRequest.Create(apiurl + fileName));
			// The certificate callback is registered per request and unregistered in the finally
			// block even when the request fails.
			HttpWrapper.RegisterServerCertificateValidationCallback(httpRequest, this._serverCertificateValidationCallback);
			try
			{
				httpRequest.ConnectionGroupName = connectionGroupName;
				httpRequest.Proxy = null;
				// A timeout of 0 leaves the request's default timeouts in place.
				if (this.timeout != 0)
				{
					httpRequest.Timeout = timeout;
					httpRequest.ReadWriteTimeout = timeout;
				}
				httpRequest.UserAgent = httpUserAgent;
				httpRequest.Method = "GET";
				if (credentials != null)
				{
					httpRequest.Credentials = credentials;
				}
				else
				{
					httpRequest.UseDefaultCredentials = true;
				}
				// Keep-alive, shared authenticated connections and pre-authentication are set
				// together so requests in the same connection group can reuse an authenticated
				// connection.
				httpRequest.KeepAlive = true;
				httpRequest.UnsafeAuthenticatedConnectionSharing = true;
				httpRequest.PreAuthenticate = true;

				using (System.Net.WebResponse response = httpRequest.GetResponse())
				{
					using (Stream stream = response.GetResponseStream())
					{
						responseCallback(stream);
					}
				}
			}
			finally
			{
				HttpWrapper.UnregisterServerCertificateValidationCallback(httpRequest);
			}
		}
		catch (WebException ex)
		{
			throw new Exception(SR.ZaldeLioHttpGetFailed(Fmt.GetFullAppName(false), fileName, WebErrorText.Format(ex)), ex);
		}
	}
	override public SupportMask SupportMask
	{
		get { return SupportMask.RandomAccess; }
	}
	override public bool IsReady
	{
		get { return true; }
	}
	public string GetServerVersion()
	{
		string result = null;
		this.HttpGet("version.txt", (Stream stream) =>
		{
			result = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
		});
		return result;
	}
	override public GenericFolder GetFolders()
	{
		GenericFolder root = new GenericFolder();
		// Each row is id, parent id, name; the row with parent -1 becomes the root. A parent must
		// appear before its children, because folderlist throws KeyNotFoundException for an
		// unknown parent. Example: rows 1,-1,Root and 5,1,Inbox give root Key 1 with child Inbox
		// keyed 5.
		HttpGet("folders.csv", (Stream stream) =>
		{
			using (CsvReader csv = new CsvReader(new System.IO.StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd()))
			{
				Dictionary<long, GenericFolder> folderlist = new Dictionary<long, GenericFolder>();
				while (csv.Read())
				{
					long id = csv[0].ToInt64().Value;
					long parentid = csv[1].ToInt64().Value;
					string name = csv[2];
					if (parentid == -1)
					{
						root.Key = id;
						folderlist[id] = root;
					}
					else
					{
						GenericFolder gn = folderlist[parentid].CreateFolder(name);
						gn.Key = id;
						folderlist[id] = gn;
					}
				}
			}
		});
		root.Sort(true);
		return root;
	}
	override public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}
	override public void SelectFolder(object key)
	{
		if (key == null)
			throw new ArgumentNullException("key");
		// Keys from GetFolders are boxed long values, which this unboxing cast requires.
		this.selectedFolderID = (long)key;
		this.messages = null;
		this.currentMessageIndex = -1;
	}
	override public bool IsReadOnlyFolder
	{
		get { throw new InvalidOperationException(); }
	}
	override public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotSupportedException();
	}
	override public int EnumMessages(EnumMessagesCallbackFunction callback)
	{
		this.messages = new List<MailInfo>();
		this.currentMessageIndex = -1;
		// Requests folder-<id>.csv, e.g. folder-5.csv. Columns 0 and 1 form the MessageKey, 2
		// gives the date, 4 and 5 the normalized ID and header hash, and 6 the flags; column 3 is
		// not read.
		HttpGet("folder-" + this.selectedFolderID.ToString() + ".csv", (Stream stream) =>
		{
			using (CsvReader csv = new CsvReader(new System.IO.StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd()))
			{
				while (csv.Read())
				{
					MailInfo mi = new MailInfo();
					mi.Key = new MessageKey(csv[0].ToInt32().Value, csv[1].ToInt64().Value);
					mi.DateUtc = RalviRioConvert.DeserializeWithKind(csv[2]);
					mi.DisplayName = ((MessageKey)mi.Key).ToString(); // display name not sent from server
					mi.NormalizedMessageID = csv[4];
					mi.NormalizedHeaderHash = csv[5];
					mi.IsRead = true; // read state not sent from server
					MailInfoFlags flags = (MailInfoFlags)csv[6].ToInt32().Value;
					mi.IsSent = (flags & MailInfoFlags.Outgoing) == MailInfoFlags.Outgoing;
					// Every message is marked MustNotDelete, and DeleteMessage throws
					// NotSupportedException.
					mi.MustNotDelete = true;
					messages.Add(mi);
				}
			}
		});
		return messages.Count;
	}

	override public MailInfo NextMessage()
	{
		// Returns null once the last entry has been handed out; with two messages the index goes
		// -1, 0, 1 and the third call returns null.
		if (this.currentMessageIndex >= (this.messages.Count - 1))
			return null;
		this.currentMessageIndex++;
		return this.messages[this.currentMessageIndex];
	}

	override public void GetMessage(object key, Stream stream)
	{
		MessageKey mid = (MessageKey)key;
		// Requests message-<Gid>-<Mid>.eml, e.g. message-3-1200.eml, and copies the body into the
		// caller's stream.
		HttpGet("message-" + mid.Gid.ToString() + "-" + mid.Mid.ToString() + ".eml", (Stream rstream) =>
		{
			StreamOperation.CopyToEnd(rstream, stream);
		});
	}

	override public void DeleteMessage(object key)
	{
		throw new NotSupportedException();
	}

	override public void Purge()
	{
		throw new NotSupportedException();
	}

	override public void SetMessageStoreHint(object key, string storeHint)
	{
		throw new NotSupportedException();
	}
	public override void CancelAsync()
	{
	}
}

//----------------------------------------------------------------------------
