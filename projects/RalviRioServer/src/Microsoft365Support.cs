using System;

// What the Microsoft 365 profiles and their batch worker use beside the profiles themselves.

/// <summary>
/// How a Microsoft 365 profile signs in to Exchange Web Services: the app registration of the stored credential
/// (tenant, application, certificate), for the mailboxes or the public folders, against the cloud's authority for the
/// cloud's EWS scope. Nothing asks it for a token (the server opens no EWS mailbox, see MailboxFactory).
/// </summary>
internal sealed class ExchangeAuthentication : EwsCredentials
{
	public ExchangeAuthentication(Office365Credentials credential, bool publicFolders, string authorityBaseUrl, string ewsApiScope)
	{
		if (credential == null)
		{
			throw new ArgumentNullException(nameof(credential));
		}
		if (ewsApiScope == null)
		{
			throw new ArgumentNullException(nameof(ewsApiScope));
		}
		Credential = credential;
		PublicFolders = publicFolders;
		AuthorityBaseUrl = authorityBaseUrl;
		EwsApiScope = ewsApiScope;
	}

	public Office365Credentials Credential { get; }

	public bool PublicFolders { get; }

	public string AuthorityBaseUrl { get; }

	public string EwsApiScope { get; }
}

/// <summary>
/// The directory synchronization a batch profile runs before it makes its import profiles (PerformDirectorySync): the
/// archive's users brought up to date with the configured directory (the client's DirectorySynchronizer).
/// </summary>
internal static class DirectorySync
{
	public static DirectoryUser[] Synchronize(SessionContext service)
	{
		return service.DirectorySync(false);
	}
}
