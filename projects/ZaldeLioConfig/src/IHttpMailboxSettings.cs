/// <summary>
/// Adds an HTTP mailbox string to the common server connection settings.
/// </summary>
internal interface IHttpMailboxSettings : IServerConnectionSettings
{
    string HttpMailbox { get; }
}
