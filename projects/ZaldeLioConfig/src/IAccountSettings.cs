/// <summary>
/// Account settings that combine a mailbox provider with connection details, a credential id and a
/// mailbox.
/// </summary>
internal interface IAccountSettings : IMailboxProvider, IServerConnectionSettings
{
    long? CredentialId { get; }
    string Mailbox { get; }
}
