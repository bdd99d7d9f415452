/*
 * Stand-in for the maker's Outlook.com app registration (Microsoft identity platform): the application (client) ID the
 * Outlook.com connector signs in with is the maker's and is not in the first commit, so none is set here and Microsoft's
 * sign-in refuses it. The rest are Microsoft's public values for personal accounts with IMAP access.
 */
internal static class OutlookComSettings
{
    public const string ClientId = "";

    public const string Authority = "https://login.microsoftonline.com/consumers";

    public const string RedirectUri = "http://localhost";

    public const string ImapServerHostname = "outlook.office365.com";

    public static readonly string[] Scopes = new[] { "https://outlook.office.com/IMAP.AccessAsUser.All", "offline_access" };

    public static readonly string[] ExtraScopes = new string[0];
}
