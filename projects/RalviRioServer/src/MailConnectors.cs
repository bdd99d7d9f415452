using System;

// The server's connectors and profiles that the server's files name and no other server file holds (the client has them as
// FileSystemConnector, Pop3Connector/Pop3ImportProfile, ExchangeProfile, MailboxNaming and OutlookComAuthorization).

/// <summary>
/// The connector of a folder of message files (FileSystemImportProfile).
/// </summary>
internal sealed class FileSystemConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "File System";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.FileSystem.SR.DisplayNameForImport;
	}

	public override string GetImageKey()
	{
		return "FileSystem";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new FileSystemImportProfile(host);
	}
}

/// <summary>
/// The connector of a POP3 mailbox (Pop3Profile).
/// </summary>
internal sealed class Pop3Connector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "POP3";
	}

	public override string GetDisplayName()
	{
		return "POP3";
	}

	public override string GetImageKey()
	{
		return "GlobeDown";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new Pop3Profile(host);
	}
}

/// <summary>
/// Archives a POP3 mailbox (ThunderbirdAutoConfig makes one for a POP3 server).
/// </summary>
internal sealed class Pop3Profile : ImportProfileBase, IConnectionSettings, IDeleteConditional, IOutboundConnectionSecurity
{
	public Pop3Profile(ProfileHost2 host)
		: base(host)
	{
		Protocol = "POP3-SSL";
	}

	public override bool RunOnServerSide
	{
		get { return true; }
	}

	protected override ConnectorBase CreateConnector()
	{
		return new Pop3Connector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker(this);
	}

	public string EmailAddress
	{
		get { return this["emailAddress"]; }
		set { this["emailAddress"] = value; }
	}

	public string Host
	{
		get { return this["host"]; }
		set { this["host"] = value; }
	}

	public string Protocol
	{
		get { return this["protocol"]; }
		set { this["protocol"] = value; }
	}

	public string UserName
	{
		get { return this["userName"]; }
		set { this["userName"] = value; }
	}

	public int Timeout
	{
		get { return GetInt32("timeout") ?? 0; }
		set { this["timeout"] = value.ToString(); }
	}

	bool IConnectionSettings.WriteConnectionDebugLog
	{
		get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
	}

	public string DeleteCondition
	{
		get { return this["deleteInMailbox"]; }
		set { this["deleteInMailbox"] = value; }
	}

	public bool DeleteFlaggedMailsSupported => false;

	public bool DeleteFlaggedMails
	{
		get { return false; }
		set { }
	}

	public string DeleteFlaggedMailsCheckboxText => null;

	public string DeleteFlaggedMailsSummaryText => null;

	public override FolderTree GetSourceFolders(bool withkeys)
	{
		return MailboxFactory.GetFolders(this, withkeys);
	}

	public void Test()
	{
		MailboxFactory.OpenMailbox(this).Dispose();
	}

	protected override void PostProcessContext(ImportContext context)
	{
		context.SourceEmailAddress = EmailAddress;
		context.TargetFolderPatternReceived = "{p-email}/{folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}
}

/// <summary>
/// The connector of an Exchange mailbox read through Exchange Web Services (EwsProfile).
/// </summary>
internal sealed class EwsConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Exchange";
	}

	public override string GetDisplayName()
	{
		return "Microsoft Exchange";
	}

	public override string GetImageKey()
	{
		return "Exchange";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new EwsProfile(host);
	}
}

/// <summary>
/// Archives an Exchange mailbox through Exchange Web Services (EwsProfileFactory makes one for an address).
/// </summary>
internal sealed class EwsProfile : ImportProfileBase, IConnectionSettings, IOutboundConnectionSecurity
{
	public EwsProfile(ProfileHost2 host)
		: base(host)
	{
		Protocol = "HTTPS";
	}

	public override bool RunOnServerSide
	{
		get { return true; }
	}

	protected override ConnectorBase CreateConnector()
	{
		return new EwsConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker(this);
	}

	public string Host
	{
		get { return this["host"]; }
		set { this["host"] = value; }
	}

	public string Protocol
	{
		get { return this["protocol"]; }
		set { this["protocol"] = value; }
	}

	public string UserName
	{
		get { return this["userName"]; }
		set { this["userName"] = value; }
	}

	public string HttpMailbox
	{
		get { return this["httpMailbox"]; }
		set { this["httpMailbox"] = value; }
	}

	public int Timeout
	{
		get { return GetInt32("timeout") ?? 0; }
		set { this["timeout"] = value.ToString(); }
	}

	bool IConnectionSettings.WriteConnectionDebugLog
	{
		get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
	}

	public override FolderTree GetSourceFolders(bool withkeys)
	{
		return MailboxFactory.GetFolders(this, withkeys);
	}

	public void Test()
	{
		MailboxFactory.OpenMailbox(this).Dispose();
	}

	protected override void PostProcessContext(ImportContext context)
	{
		context.SourceMailboxName = MailboxNameHelper.GetMailboxDisplayName(UserName, HttpMailbox);
		context.TargetFolderPatternReceived = "{p-mailbox}/{folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}
}

/// <summary>
/// The mailbox name a profile shows: the last part of an HTTP mailbox, else the mailbox of a "domain/user/mailbox"
/// login, else the user (without a "domain\" prefix).
/// </summary>
internal static class MailboxNameHelper
{
	public static string GetMailboxDisplayName(string userName, string httpMailbox)
	{
		if (httpMailbox != null)
		{
			return httpMailbox.Contains("/") ? StringNormalizer.Normalize(httpMailbox.TrimEnd('/').Substring(httpMailbox.TrimEnd('/').LastIndexOf('/') + 1)) : UserPart(httpMailbox);
		}
		if (userName != null)
		{
			string[] parts = userName.Split('/');
			return parts.Length == 3 ? parts[2] : UserPart(userName);
		}
		return null;
	}

	private static string UserPart(string login)
	{
		return login.Substring(login.LastIndexOf('\\') + 1);
	}
}

/// <summary>
/// Whether a host is Outlook.com's IMAP server.
/// </summary>
internal static class OutlookComServerCheck
{
	public static bool IsOutlookComServer(string hostName)
	{
		return string.Compare(hostName, OutlookComSettings.ImapServerHostname, StringComparison.InvariantCultureIgnoreCase) == 0;
	}
}
