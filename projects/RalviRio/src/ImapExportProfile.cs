/// <summary>
/// Holds the export settings for an IMAP target as named entries in the profile's indexer (host,
/// protocol, user name and timeout), with protocol defaulting to "IMAP-TLS". It runs on the server
/// side and creates the IMAP connector and export worker. Test opens a mailbox and disposes it. The
/// link counts as secure only when the protocol is secure and SSL policy errors are not ignored.
/// </summary>
sealed class ImapExportProfile : ExportProfile, IConnectionSettings, ITimeoutSettings, ITestable, IOutboundSecurity
{
    public ImapExportProfile(IServerContext host)
    : base(host)
    {
        Protocol = "IMAP-TLS";
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    bool IConnectionSettings.WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    protected override Connector CreateConnector()
    {
        return new ImapConnector();
    }

    public override ExportWorker CreateExportWorker()
    {
        return new ImapExportWorker(this);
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
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public void Test()
    {
        MailboxFactory.OpenMailbox(this).Dispose();
    }

    public bool OutboundConnectionSecure
    {
        get
        {
            return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !IgnoreSSLPolicyErrors;
        }
    }
}
