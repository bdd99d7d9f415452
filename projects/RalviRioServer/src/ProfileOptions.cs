// ArchiveComplianceService asks a profile whether it is an ITestableProfile to try its connection, and whether as an
// IOutboundConnection its connection is secure (dashboard); the connectors' profiles say both as
// IOutboundConnectionSecurity (every profile with Test() declares it). One interface, three names.
global using ITestableProfile = global::IOutboundConnectionSecurity;
global using IOutboundConnection = global::IOutboundConnectionSecurity;

/// <summary>
/// A profile that can leave unread messages in the mailbox.
/// </summary>
internal interface IExcludeUnReadOption
{
    bool ExcludeUnReadSupported { get; }
}

/// <summary>
/// A profile that deletes archived messages from the source mailbox under a condition, and optionally
/// the flagged ones too.
/// </summary>
internal interface IDeleteConditional
{
    string DeleteCondition { get; set; }

    bool DeleteFlaggedMailsSupported { get; }

    bool DeleteFlaggedMails { get; set; }

    string DeleteFlaggedMailsCheckboxText { get; }

    string DeleteFlaggedMailsSummaryText { get; }
}

/// <summary>
/// A profile whose connection to its mail server can be tried out (ArchiveComplianceService's ProfileTest,
/// the EWS automatic configuration).
/// </summary>
internal interface IOutboundConnectionSecurity
{
    void Test();

    /// <summary>
    /// The connection to the mail server is encrypted and its certificate checked.
    /// </summary>
    bool OutboundConnectionSecure { get; }
}
