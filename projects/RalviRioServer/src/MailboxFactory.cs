/*
 * Opens the source mailbox that a profile's connection settings name, picking an IMAP or a POP3
 * session by the exact protocol string. IMAP sign-in goes through an IMailboxAuthentication
 * object, which is either the profile's own or a user name and password pair. Both mailbox classes
 * follow the same order of use. EnumMessages fills a queue of message entries, NextMessage hands
 * them out one at a time, and GetMessage, DeleteMessage and Purge act on the keys those entries
 * carry. Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Identity.Client;
using Rebex.Net;
using RalviRio.Common.Interfaces;
using Rebex.Mime.Headers;
using RalviRio.Core;

// The server's mailbox layer under its import profiles (the client's is its MailboxFactory, ImapMailbox and the
// IImapAuthentication classes): a profile's connection settings open its source mailbox, the credentials it creates
// sign in to the IMAP server.

/// <summary>
/// Opens the mailbox a profile's connection settings name (MailboxFactory.OpenMailbox(profile)).
/// </summary>
internal static class MailboxFactory
{
	/// <summary>
	/// Given in seconds. It applies whenever the settings' timeout is below 1, and the value is
	/// multiplied by 1000 before it reaches the session, so the default becomes 300000 ms.
	/// </summary>
	public const int DefaultTimeout = 300;

	/// <summary>
	/// Matching is exact and case-sensitive. Any other value, including a null protocol (a null
	/// string falls to default), throws NotSupportedException.
	/// </summary>
	public static IMailbox OpenMailbox(IConnectionSettings settings)
	{
		switch (settings.Protocol)
		{
			case "IMAP":
			case "IMAP-TLS":
			case "IMAP-SSL":
				return OpenMailboxImap(settings);
			case "POP3":
			case "POP3-TLS":
			case "POP3-SSL":
				return OpenMailboxPop3(settings);
			default:
				throw new NotSupportedException();
		}
	}

	/// <summary>
	/// The folders of the mailbox the settings name; withkeys keeps the open mailbox as the root's key.
	/// </summary>
	public static FolderTree GetFolders(IConnectionSettings settings, bool withkeys)
	{
		// With withkeys, the open mailbox is handed to the caller through the root's Key, and the
		// caller must dispose it. Without withkeys, the mailbox is disposed here once the tree has
		// been read.
		IMailbox mailbox = OpenMailbox(settings);
		FolderTree folders = mailbox.GetFolders();
		if (withkeys)
		{
			folders.Key = mailbox;
		}
		else
		{
			mailbox.Dispose();
		}
		return folders;
	}

	private static IMailbox OpenMailboxImap(IConnectionSettings settings)
	{
		IMailboxAuthentication authentication;
		MailboxKind mailboxType = MailboxKind.Generic;
		// A provider supplies its own sign-in and mailbox kind (for example Gmail, which changes
		// CreateFolder). Any other settings sign in with a plain user name and password as
		// MailboxKind.Generic.
		if (settings is IMailboxProvider provider)
		{
			authentication = provider.CreateAuthentication();
			mailboxType = provider.MailboxType;
		}
		else
		{
			authentication = new GenericAuthentication { UserName = settings.UserName, Password = settings.Password };
		}
		// Throws ArgumentNullException for a missing credential before any connection is opened.
		authentication.Validate();

		// Example: a timeout of 0 or -5 becomes 300 s, which is 300000 ms. A timeout of 60 becomes
		// 60000 ms.
		int timeout = settings.Timeout < 1 ? DefaultTimeout : settings.Timeout; // 0 = unlimited is not allowed
		// The host string may carry its own port. Otherwise 0 is passed as the default port
		// argument.
		HostPortAddress address = HostPortAddress.Parse(settings.Host, 0, HostPortAddress.AddressParseMode.Legacy);
		return new AutoDiscoverMailboxSession(address.Host, address.Port, settings.Protocol, timeout * 1000, settings.CertificateVerifier, mailboxType, authentication);
	}

	private static IMailbox OpenMailboxPop3(IConnectionSettings settings)
	{
		int timeout = settings.Timeout < 1 ? DefaultTimeout : settings.Timeout;
		HostPortAddress address = HostPortAddress.Parse(settings.Host, 0, HostPortAddress.AddressParseMode.Legacy);
		return new Pop3Mailbox(address.Host, address.Port, settings.Protocol, timeout * 1000, settings.CertificateVerifier, settings.UserName, settings.Password);
	}
}

/// <summary>
/// A POP3 mailbox (the client's Pop3Mailbox): one folder, its messages by their unique IDs; deleted messages go when
/// the session ends.
/// </summary>
internal sealed class Pop3Mailbox : IMailbox
{
	/// <summary>
	/// Set to null by Dispose, which also makes IsReady false.
	/// </summary>
	private Pop3 _pop3;
	private Queue<MessageEntry> _messages;
	/// <summary>
	/// Maps each unique ID to the server's sequence number for this session. It is filled only by
	/// EnumMessages, so GetMessage or DeleteMessage with a key not seen there throws
	/// KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<string, int> _sequenceNumbers = new Dictionary<string, int>();

	public Pop3Mailbox(string serverName, int port, string protocol, int timeout, ICertificateVerifier certificateVerifier, string userName, string password)
	{
		_pop3 = new Pop3();
		_pop3.Timeout = timeout;
		if (certificateVerifier != null)
		{
			_pop3.Settings.SslServerCertificateVerifier = certificateVerifier;
		}
		// POP3-SSL uses implicit TLS and POP3-TLS uses explicit TLS. Every other protocol value
		// connects without encryption. A failed connect or login throws out of the constructor.
		_pop3.Connect(serverName, port, protocol == "POP3-SSL" ? SslMode.Implicit : protocol == "POP3-TLS" ? SslMode.Explicit : SslMode.None);
		_pop3.Login(userName, password);
	}

	public AccessMode SupportMask
	{
		get { return AccessMode.RandomAccess; }
	}

	public bool IsReady
	{
		get { return _pop3 != null; }
	}

	public FolderTree GetFolders()
	{
		FolderTree root = new FolderTree();
		// POP3 has a single mailbox, so the tree always holds one inbox node keyed "INBOX".
		// SelectFolder ignores its key.
		FolderTree inbox = root.CreateFolder("Inbox");
		inbox.Key = "INBOX";
		inbox.IsInboxFolder = true;
		return root;
	}

	public object CreateFolder(object parentKey, string name)
	{
		throw new NotSupportedException();
	}

	public void SelectFolder(object key)
	{
		// Drops the queue, so NextMessage returns null until EnumMessages runs again.
		_messages = null;
	}

	public bool IsReadOnlyFolder
	{
		get { return false; }
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		throw new NotSupportedException();
	}

	public int EnumMessages(IMessageCallback callback)
	{
		_messages = new Queue<MessageEntry>();
		// Only the headers of each message are downloaded here. Bodies are fetched later by
		// GetMessage.
		foreach (Pop3MessageInfo info in _pop3.GetMessageList(Pop3ListFields.UniqueId))
		{
			_sequenceNumbers[info.UniqueId] = info.SequenceNumber;
			using (MemoryStream headers = new MemoryStream())
			{
				_pop3.GetMessageHeaders(info.SequenceNumber, headers);
				EmailValidator header = new EmailValidator { HeaderString = Encodings.Encoding.GetString(headers.ToArray()) };
				// POP3 keeps no read flag, so every entry is marked read. A missing header date
				// falls back to the current UTC time. The header hash is taken over the raw header
				// bytes, the same way the IMAP session computes it.
				_messages.Enqueue(new MessageEntry
				{
					Key = info.UniqueId,
					DisplayName = header.Subject,
					DateUtc = header.SupposedDate ?? DateTime.UtcNow,
					NormalizedMessageID = HashHelper.NormalizeMessageID(header.GetRawFieldValue("Message-ID")),
					NormalizedHeaderHash = StreamHelper.ComputeHash(headers.ToArray()),
					IsRead = true,
				});
			}
		}
		return _messages.Count;
	}

	public MessageEntry NextMessage()
	{
		return _messages != null && _messages.Count != 0 ? _messages.Dequeue() : null;
	}

	public void GetMessage(object key, Stream stream)
	{
		_pop3.GetMessage(_sequenceNumbers[(string)key], stream);
	}

	public void DeleteMessage(object key)
	{
		// Under POP3, DELE only marks the message. The server removes it when the session ends
		// normally, which is why Purge has nothing to do.
		_pop3.Delete(_sequenceNumbers[(string)key]);
	}

	public void Purge()
	{
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
	}

	public void CancelAsync()
	{
	}

	public void Dispose()
	{
		if (_pop3 != null)
		{
			// Disconnects before disposing. Setting the field to null makes a second Dispose do
			// nothing.
			_pop3.Disconnect();
			_pop3.Dispose();
			_pop3 = null;
		}
	}
}

/// <summary>
/// An IMAP mailbox (the client's ImapMailbox): its folders, the messages of the selected folder with the Message-ID and
/// header hash the archive matches them by, and reading, storing and deleting messages.
/// </summary>
internal sealed class AutoDiscoverMailboxSession : IMailbox
{
	/// <summary>
	/// Characters replaced by '_' in new folder names, together with the server's hierarchy
	/// separator.
	/// </summary>
	private static readonly char[] InvalidFolderNameChars = { '"', '<', '>', '|', ':', '*', '?', '\\', '/' };

	private readonly MailboxKind _mailboxType;
	private Imap _imap;
	private Queue<MessageEntry> _messages;

	public AutoDiscoverMailboxSession(string serverName, int port, string protocol, int timeout, ICertificateVerifier certificateVerifier, MailboxKind mailboxType, IMailboxAuthentication authentication)
	{
		_mailboxType = mailboxType;
		_imap = new Imap();
		_imap.Timeout = timeout;
		if (certificateVerifier != null)
		{
			_imap.Settings.SslServerCertificateVerifier = certificateVerifier;
		}
		// IMAP-SSL uses implicit TLS and IMAP-TLS uses explicit TLS. Any other value connects
		// without encryption.
		SslMode security = protocol == "IMAP-SSL" ? SslMode.Implicit : protocol == "IMAP-TLS" ? SslMode.Explicit : SslMode.None;
		Logger.Info("Connecting to $:$ ($)", serverName, port, protocol);
		_imap.Connect(serverName, port, security);
		// The connection must be open before the authentication object logs in. A failure throws
		// out of the constructor.
		authentication.Login(_imap);
	}

	public AccessMode SupportMask
	{
		get { return AccessMode.RandomAccess; }
	}

	public bool IsReady
	{
		get { return _imap != null && _imap.IsConnected; }
	}

	public FolderTree GetFolders()
	{
		return GetFolders(null, false);
	}

	public FolderTree GetFolders(Action<string, string[]> rawFlagsCallback, bool autodetectSentItemsFolders)
	{
		Logger.Info("Retrieving folders");
		FolderTree root = new FolderTree();
		foreach (ImapFolder folder in _imap.GetFolderList())
		{
			// Called for every listed folder, including the non-selectable ones the next step
			// skips.
			rawFlagsCallback?.Invoke(folder.Name, folder.DiRawFlags);
			if (!folder.IsSelectable)
			{
				continue;
			}
			// The server's name is split on its delimiter, with "/" used when none is given, and
			// empty segments are dropped. For example, "Archive/Clients" becomes the node Clients
			// under the node Archive. Key keeps the full server name for SelectFolder.
			FolderTree node = root.CreateFolders(folder.Name.Split(new[] { folder.Delimiter ?? "/" }, StringSplitOptions.RemoveEmptyEntries));
			node.Key = folder.Name;
			// Only a top-level name equal to "inbox" in any case counts. "INBOX" matches, but
			// "Work/Inbox" does not.
			node.IsInboxFolder = folder.Name.ToLowerInvariant() == "inbox";
			if (autodetectSentItemsFolders && folder.SpecialUse == ImapFolderSpecialUse.Sent)
			{
				node.Purpose = FolderPurpose.SentItems;
			}
		}
		return root;
	}

	public object CreateFolder(object parentKey, string name)
	{
		ImapFolderCollection folders = _imap.GetFolderList(null, ImapFolderListMode.Default, false);
		// The separator is the first listed folder's delimiter when that delimiter is exactly one
		// character, and "/" otherwise.
		string separator = folders.Count != 0 && folders[0].Delimiter != null && folders[0].Delimiter.Length == 1 ? folders[0].Delimiter : "/";
		StringBuilder folderName = new StringBuilder(parentKey != null ? (string)parentKey + separator : string.Empty);
		foreach (char ch in name)
		{
			// Example: with separator "/", parent key "Work" and name "a/b:c", the result is
			// "Work/a_b_c".
			folderName.Append(ch == separator[0] || Array.IndexOf(InvalidFolderNameChars, ch) != -1 ? '_' : ch);
		}
		// For Gmail, every call targets the single folder "RalviRio Export", whatever the parent
		// and name.
		string fullFolderName = _mailboxType == MailboxKind.Gmail ? "RalviRio Export" : folderName.ToString();
		try
		{
			// Selecting is the existence test here. Any ImapException is taken to mean the folder
			// is absent, and the folder is created.
			_imap.SelectFolder(fullFolderName);
		}
		catch (ImapException)
		{
			Logger.Info("Creating folder $", fullFolderName);
			_imap.CreateFolder(fullFolderName);
		}
		return fullFolderName;
	}

	public void SelectFolder(object key)
	{
		if (key == null)
		{
			throw new ArgumentNullException(nameof(key));
		}
		Logger.Info("Selecting folder $", key);
		_messages = null;
		_imap.SelectFolder((string)key);
	}

	public bool IsReadOnlyFolder
	{
		get { return _imap.CurrentFolder.ReadOnly; }
	}

	public void CreateMessage(Stream stream, DateTime? internalDate)
	{
		// Rewinds the stream so that a stream already read is stored in full. The message is
		// stored in the current folder, marked Seen, with the given internal date or the current
		// UTC time.
		stream.Seek(0, SeekOrigin.Begin);
		_imap.StoreRawMessage(_imap.CurrentFolder.Name, stream, ImapMessageFlags.Seen, new MailDateTime(internalDate ?? DateTime.UtcNow, TimeSpan.Zero));
	}

	/// <summary>
	/// Lists the selected folder's messages (headers and flags); NextMessage then returns them one by one.
	/// </summary>
	public int EnumMessages(IMessageCallback callback)
	{
		_messages = new Queue<MessageEntry>();
		foreach (ImapMessageInfo info in _imap.GetMessageList(ImapListFields.FullHeaders))
		{
			// Messages already flagged Deleted are left out of the queue, as are messages without
			// headers. The returned count can therefore be lower than the folder's message count.
			if ((info.Flags & ImapMessageFlags.Deleted) != ImapMessageFlags.None)
			{
				continue;
			}
			byte[] rawHeaders = info.GetRawHeaders();
			if (rawHeaders == null || rawHeaders.Length == 0)
			{
				Logger.Error("Message without headers, UID $", info.UniqueId);
				continue;
			}
			EmailValidator header = new EmailValidator { HeaderString = Encodings.Encoding.GetString(rawHeaders) };
			_messages.Enqueue(new MessageEntry
			{
				Key = info.UniqueId,
				DisplayName = header.Subject,
				DateUtc = info.ReceivedDate != null ? info.ReceivedDate.UniversalTime : header.SupposedDate ?? DateTime.UtcNow,
				NormalizedMessageID = HashHelper.NormalizeMessageID(header.GetRawFieldValue("Message-ID")),
				NormalizedHeaderHash = StreamHelper.ComputeHash(rawHeaders),
				IsRead = (info.Flags & ImapMessageFlags.Seen) != ImapMessageFlags.None,
				IsFlaggedOrFollowUpRequired = (info.Flags & ImapMessageFlags.Flagged) != ImapMessageFlags.None,
			});
		}
		return _messages.Count;
	}

	public MessageEntry NextMessage()
	{
		return _messages != null && _messages.Count != 0 ? _messages.Dequeue() : null;
	}

	public void GetMessage(object key, Stream stream)
	{
		Logger.Info("Retrieving message $", key);
		_imap.GetMessage((string)key, stream);
	}

	public void DeleteMessage(object key)
	{
		// Only flags the message. It disappears from the folder when Purge expunges it.
		_imap.DeleteMessage((string)key);
	}

	public void Purge()
	{
		_imap.Purge();
	}

	public void SetMessageStoreHint(object key, string storeHint)
	{
	}

	public void CancelAsync()
	{
	}

	public void Dispose()
	{
		if (_imap != null)
		{
			// Disconnect is skipped when the server already dropped the connection. Dispose still
			// runs in that case.
			if (_imap.IsConnected)
			{
				_imap.Disconnect();
			}
			_imap.Dispose();
			_imap = null;
		}
	}
}

/// <summary>
/// Signs in with the profile's user name and password (clear text when the server refuses the other methods).
/// </summary>
internal sealed class GenericAuthentication : IMailboxAuthentication
{
	public string UserName { get; set; }

	public string Password { get; set; }

	public void Validate()
	{
		if (UserName == null) throw new ArgumentNullException("userName");
		if (Password == null) throw new ArgumentNullException("password");
	}

	public void Login(Imap imap)
	{
		Logger.Info("Authenticating user $", UserName);
		try
		{
			// Lets the library choose the mechanism. Only a protocol error triggers the clear-text
			// retry, and every other failure propagates.
			imap.Login(UserName, Password, ImapAuthentication.Auto);
		}
		catch (ImapException x) when (x.Status == ImapExceptionStatus.ProtocolError)
		{
			Logger.Info("Unable to authenticate, retrying with clear-text authentication...");
			imap.Login(UserName, Password, ImapAuthentication.ClearText);
		}
	}

	public string RalviRioCachePrefix()
	{
		// Key prefix for this account, for example "user$".
		return UserName + "$";
	}
}

/// <summary>
/// Signs in as a master user who acts as IdentityToActAs (SASL PLAIN with an authorization identity).
/// </summary>
internal sealed class MasterUserAuthentication : IMailboxAuthentication
{
	public string UserName { get; set; }

	public string Password { get; set; }

	public string IdentityToActAs { get; set; }

	public void Validate()
	{
		if (IdentityToActAs == null) throw new ArgumentNullException("identityToActAs");
		if (UserName == null) throw new ArgumentNullException("userName");
		if (Password == null) throw new ArgumentNullException("password");
	}

	public void Login(Imap imap)
	{
		Logger.Info("Authenticating user $ acting as user $", UserName, IdentityToActAs);
		// Example: acting as "target" with master "admin" sends "target\0admin", which is the
		// authorization identity, a NUL, then the master user, as the PLAIN login name.
		imap.Login(IdentityToActAs + "\0" + UserName, Password, ImapAuthentication.Plain);
	}

	public string RalviRioCachePrefix()
	{
		// Includes the acted identity, so each target account gets its own prefix under the same
		// master user.
		return UserName + "$" + IdentityToActAs;
	}
}

/// <summary>
/// Signs in to a Kerio server as IdentityToActAs with the server's master password.
/// </summary>
internal sealed class KerioMasterUserAuthentication : IMailboxAuthentication
{
	public string IdentityToActAs { get; set; }

	public string Password { get; set; }

	public void Validate()
	{
		if (IdentityToActAs == null) throw new ArgumentNullException("identityToActAs");
		if (Password == null) throw new ArgumentNullException("password");
	}

	public void Login(Imap imap)
	{
		Logger.Info("Authenticating user $ with Kerio master password", IdentityToActAs);
		imap.Login(IdentityToActAs, Password, ImapAuthentication.KerioExoConnect);
	}

	public string RalviRioCachePrefix()
	{
		// Uses the fixed Kerio master user name, so the prefix depends only on the acted identity.
		return KerioImapConstants.KerioImapMasterUserName + "$" + IdentityToActAs;
	}
}

/// <summary>
/// Signs in to Outlook.com with an access token that Microsoft's identity platform gives for the profile's refresh
/// token (XOAUTH2); the refresh token it gets back replaces the old one.
/// </summary>
internal sealed class OAuthCredentials : IMailboxAuthentication
{
	public string UserName { get; set; }

	public string RefreshToken { get; set; }

	public void Validate()
	{
		if (UserName == null) throw new ArgumentNullException(nameof(UserName));
		if (RefreshToken == null) throw new ArgumentNullException(nameof(RefreshToken));
	}

	public void Login(Imap imap)
	{
		Logger.Info("Authenticating user $ with Microsoft Outlook.com.", UserName);
		IPublicClientApplication application = PublicClientApplicationBuilder.Create(OutlookComSettings.ClientId).WithAuthority(OutlookComSettings.Authority).Build();
		string newRefreshToken = null;
		// RefreshToken holds the Base64 of a serialized MSAL v3 token cache. It is loaded before
		// each cache access, and the cache written after access is captured as the new value.
		application.UserTokenCache.SetBeforeAccess(args => args.TokenCache.DeserializeMsalV3(Convert.FromBase64String(RefreshToken)));
		application.UserTokenCache.SetAfterAccess(args => newRefreshToken = Convert.ToBase64String(args.TokenCache.SerializeMsalV3()));
		AuthenticationResult result;
		try
		{
			// Force-refresh skips any cached access token. A refusal that needs the user to sign
			// in again becomes a UserErrorException, and other MSAL failures propagate.
			result = AsyncHelper.RunSyncContextFree(() => application.AcquireTokenSilent(OutlookComSettings.Scopes, UserName).WithForceRefresh(true).ExecuteAsync());
		}
		catch (MsalUiRequiredException x)
		{
			Logger.Exception("Failed to acquire access token from Microsoft Identity Provider for user " + UserName + ".", x);
			throw new UserErrorException(x.Message);
		}
		// Keeps the old value when the after-access callback never ran. Callers that persist
		// RefreshToken after Login therefore keep the newest cache.
		RefreshToken = newRefreshToken ?? RefreshToken;
		// The access token goes in the password slot for XOAUTH2.
		imap.Login(UserName, result.AccessToken, ImapAuthentication.XOAuth2);
	}

	public string RalviRioCachePrefix()
	{
		return UserName + "$";
	}
}

/// <summary>
/// How a profile signs in to Exchange Web Services (the Microsoft 365 profiles' ExchangeAuthentication); no file
/// of the server asks it for anything.
/// </summary>
internal abstract class EwsCredentials
{
}

/// <summary>
/// EWS sign-in with a user name and password.
/// </summary>
internal sealed class EwsBasicCredentials : EwsCredentials
{
	/// <summary>
	/// Stores the values as given, with no check for null.
	/// </summary>
	public EwsBasicCredentials(string userName, string password)
	{
		UserName = userName;
		Password = password;
	}

	public string UserName { get; }

	public string Password { get; }
}
