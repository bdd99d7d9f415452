/// <summary>
/// Holds one fixed string constant that is used as an IMAP master user name.
/// </summary>
internal static class KerioImapConstants
{
    public const string KerioImapMasterUserName = "{0FA15A82-A5FF-409E-BCAC-484571B96578}";
}
