/// <summary>
/// A profile with the settings of an Exchange mailbox.
/// </summary>
internal interface IExchangeMailboxSettings
{
}
