/// <summary>
/// The Microsoft 365 endpoints of the worldwide cloud and of the cloud operated in China.
/// </summary>
internal static class EndpointRegistry
{
    /// <summary>
    /// Two values, Global and China; nothing in this class maps a value to its endpoint set, so
    /// callers must pick GlobalEndpoints or ChinaEndpoints themselves.
    /// </summary>
    public enum CloudEnvironment
    {
        Global,
        China,
    }

    public static class GlobalEndpoints
    {
        public const string Name = "Microsoft 365";
        /// <summary>
        /// Each scope below ends in "/.default", the OAuth form that requests every permission
        /// already granted to the application rather than naming single ones.
        /// </summary>
        public const string AuthorityBaseUrl = "https://login.microsoftonline.com/";
        public const string AutoDiscoverDomainName = "outlook.office365.com";
        /// <summary>
        /// {0} is a composite-format placeholder, to be filled with string.Format before the
        /// request is made.
        /// </summary>
        public const string AutoDiscoverV2UrlTemplate = "https://outlook.office365.com/autodiscover/autodiscover.json/v1.0/{0}?Protocol=EWS";
        public const string EwsApiScope = "https://outlook.office365.com/.default";
        /// <summary>
        /// The trailing slash matters: when a relative path is combined with this base through Uri,
        /// "v1.0" is kept only because the base ends in "/".
        /// </summary>
        public const string GraphApiBaseUrl = "https://graph.microsoft.com/v1.0/";
        public const string GraphApiScope = "https://graph.microsoft.com/.default";
        public const string IMAPApiScope = "https://outlook.office365.com/.default";
        public const string ImapServerGlobalHostname = "outlook.office365.com";
        public const string ImapServerGlobalProtocol = "IMAP-SSL";
    }

    public static class ChinaEndpoints
    {
        public const string Name = "Microsoft 365 (China)";
        public const string AuthorityBaseUrl = "https://login.chinacloudapi.cn/";
        public const string AutoDiscoverDomainName = "partner.outlook.cn";
        public const string AutoDiscoverV2UrlTemplate = "https://partner.outlook.cn/autodiscover/autodiscover.json/v1.0/{0}?Protocol=EWS";
        public const string EwsApiScope = "https://partner.outlook.cn/.default";
        public const string GraphApiBaseUrl = "https://microsoftgraph.chinacloudapi.cn/v1.0/";
        public const string GraphApiScope = "https://microsoftgraph.chinacloudapi.cn/.default";
        public const string IMAPApiScope = "https://partner.outlook.cn/.default";
        /// <summary>
        /// The IMAP host and protocol names here differ from their GlobalEndpoints counterparts, so
        /// code choosing by cloud cannot read them under one shared name.
        /// </summary>
        public const string ImapServerChinaHostname = "partner.outlook.cn";
        public const string ImapServerChinaProtocol = "IMAP-SSL";
    }
}
