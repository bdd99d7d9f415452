/// <summary>
/// Mail provider kinds: Generic is zero, followed by four named services.
/// </summary>
internal enum ProviderType
{
    Generic = 0,
    Gmail = 1,
    GoogleMailLegacy = 2,
    OutlookCom = 3,
    M365 = 4
}
