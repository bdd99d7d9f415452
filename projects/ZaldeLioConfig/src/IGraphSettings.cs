/// <summary>
/// Graph connection settings that add a credential and its id, an environment, an authenticator and
/// a mailbox.
/// </summary>
internal interface IGraphSettings : IServerConnectionSettings
{
    long? CredentialId { get; }
    MailboxCredential Credential { get; }
    ServiceEnvironment Environment { get; }
    IGraphAuthentication GraphAuthentication { get; }
    string Mailbox { get; }
}
