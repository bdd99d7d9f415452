/// <summary>
/// Adds Exchange details to the HTTP mailbox and connection settings: an EWS authenticator,
/// Autodiscover version, URL template and domain, and flags for public folders, archive mailbox and
/// Microsoft 365.
/// </summary>
internal interface IExchangeSettings : IHttpMailboxSettings, IServerConnectionSettings
{
    IEwsAuthentication EwsAuthentication { get; }
    bool UseExchangeAutodiscoverV2 { get; }
    string AutoDiscoverV2UrlTemplate { get; }
    string AutoDiscoverDomainName { get; }
    bool PublicFolders { get; }
    bool ArchiveMailbox { get; }
    bool IsMicrosoft365 { get; }
    string GetEmailAddressForAutoDiscover();
}
