/*
 * Defines the settings and authentication contracts for mailbox back ends. IConnectionSettings
 * carries the host, credentials, timeout, certificate checks and cache, and the credential, HTTP,
 * Exchange and Graph mailbox interfaces extend it. An IMailboxProvider also reports its
 * MailboxKind and creates the IMailboxAuthentication that validates and logs a Rebex Imap client
 * in. Graph access goes through IGraphAuthentication, which builds authenticated GraphRequest
 * objects.
 */
using Rebex.Net;

internal interface IGraphAuthentication
{
	/// <summary>
	/// additionalheaders is a params array of (string, string) tuples, so a call may pass any
	/// number of extra headers, including none.
	/// </summary>
	GraphRequest GetAuthenticatedGraphRequest(string requestUri, string method, string acceptHeader, params (string, string)[] additionalheaders);

	string AuthorityBaseUrl { get; }

	string GraphApiBaseUrl { get; }

	string GraphApiScope { get; }

	int Timeout { get; }
}

internal interface IMailboxAuthentication
{
	void Validate();

	void Login(Imap imap);

	string RalviRioCachePrefix();
}

internal enum MailboxKind
{
	Generic = 0,
	Gmail = 1,
	GoogleMailLegacy = 2,
	OutlookCom = 3,
	M365 = 4,
}

internal interface ISignatureChecker
{
	bool GetSignatureCheckIsActive();

	void CheckSignature(MailInfo mailInfo);

	string GetPublicKeyHash();
}

internal static class MediaTypes
{
	public const string Json = "application/json";
	/// <summary>
	/// Stream is a comma-separated list of two media types, in the form an Accept header uses to
	/// allow either octet-stream or JSON.
	/// </summary>
	public const string Stream = "application/octet-stream,application/json";
}

internal interface IConnectionSettings
{
	string Host { get; }

	string Protocol { get; }

	string UserName { get; }

	string Password { get; }

	/// <summary>
	/// Timeout is the only member with a setter here, so a caller can change it after the settings
	/// object exists.
	/// </summary>
	int Timeout { get; set; }

	bool WriteConnectionDebugLog { get; }

	System.Net.Security.RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; }

	ICertificateVerifier CertificateVerifier { get; }

	IMailboxCache MailboxCache { get; }
}

internal interface IMailboxProvider : IConnectionSettings
{
	MailboxKind MailboxType { get; }

	IMailboxAuthentication CreateAuthentication();
}

/// <summary>
/// IMailboxProvider already extends IConnectionSettings, so listing it again here adds no members.
/// </summary>
internal interface ICredentialMailbox : IMailboxProvider, IConnectionSettings
{
	long? CredentialId { get; }

	string Mailbox { get; }
}

internal interface IHttpMailbox : IConnectionSettings
{
	string HttpMailbox { get; }
}

internal interface IExchangeSettings : IHttpMailbox, IConnectionSettings
{
	EwsAuthConfig EwsAuthentication { get; }

	bool UseExchangeAutodiscoverV2 { get; }

	string AutoDiscoverV2UrlTemplate { get; }

	string AutoDiscoverDomainName { get; }

	bool PublicFolders { get; }

	bool ArchiveMailbox { get; }

	bool IsMicrosoft365 { get; }

	string GetEmailAddressForAutoDiscover();
}

internal interface IGraphMailbox : IConnectionSettings
{
	long? CredentialId { get; }

	Credential Credential { get; }

	AuthSettings.AuthEnvironment Environment { get; }

	IGraphAuthentication GraphAuthentication { get; }

	string Mailbox { get; }
}

internal static class KerioImapConstants
{
	/// <summary>
	/// Fixed user name string; any code that compares or sends it needs these exact characters,
	/// including the braces.
	/// </summary>
	public const string KerioImapMasterUserName = "{0FA15A82-A5FF-409E-BCAC-484571B96578}";
}

internal enum OAuthMode
{
	OAuthServiceAccount = 0,
	OAuthInstalledApp = 1,
}
