using System;

/// <summary>
/// The user agents the server's own listeners and workers sign in with, and what each may do: which login
/// privilege a user agent needs, which sessions run without a person at the keyboard (they sign in with app
/// passwords), which agents are Outlook's. Any other agent (the Windows client sends "RalviRio/version") is the
/// Windows client.
/// </summary>
internal static class ClientType
{
	public const string ManagementAPI = "ManagementAPI";
	public const string ImapClient = "IMAP";
	public const string WebAccess = "WebAccess";
	public const string RestAPI = "RestAPI";
	public const string RalviRioOutlookApp = "RalviRio Outlook";
	public const string WhitelabelOutlookApp = "Outlook";
	public const string JobScheduler = "JobScheduler";
	public const string AsyncSearch = "AsyncSearch";
	public const string ZaldeLio = "ZaldeLio";

	public static bool IsNonInteractiveSession(string userAgent)
	{
		return userAgent == ImapClient || userAgent == ManagementAPI || userAgent == RestAPI;
	}

	public static bool IsValidOutlookAddInUserAgent(string userAgent)
	{
		return userAgent != null && userAgent.IndexOf(WhitelabelOutlookApp, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	public static bool IsLoginAllowed(string userAgent, LoginPrivileges privileges)
	{
		switch (userAgent)
		{
			case JobScheduler:
			case AsyncSearch:
			case ZaldeLio:
				return true;
			case ImapClient:
				return (privileges & LoginPrivileges.IMAP) != 0;
			case ManagementAPI:
				return (privileges & LoginPrivileges.ManagementAPI) != 0;
			case WebAccess:
			case RestAPI:
				return (privileges & LoginPrivileges.WebAccess) != 0;
		}
		if (IsValidOutlookAddInUserAgent(userAgent))
			return (privileges & LoginPrivileges.Outlook) != 0;
		return (privileges & LoginPrivileges.WinClient) != 0;
	}
}
