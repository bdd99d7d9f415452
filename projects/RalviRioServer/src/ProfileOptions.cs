// ArchiveComplianceService asks a profile whether it is an ITestableProfile to try its connection; the
// connectors' profiles say so as IOutboundConnectionSecurity (every profile with Test() declares it). One interface,
// two names. Whether a profile's connection is secure (IOutboundConnection, the dashboard) it says as
// IProfileMetaInformation, through ICatchallProfile (ProfileInterfaces.cs).
global using ITestableProfile = global::IOutboundConnectionSecurity;
global using IOutboundConnection = RalviRio.Connectors.IProfileMetaInformation;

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
}
