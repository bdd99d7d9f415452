// The server's import profiles name the mailbox contracts of MailboxContracts.cs by other names: a profile that opens its
// mailbox with its own credentials (MailboxType, CreateAuthentication) is an IMailboxProvider, and the credentials it
// creates are an IMailboxAuthentication. One type each, two names.
global using IAuthenticatingProfile = global::IMailboxProvider;
global using Authentication = global::IMailboxAuthentication;
// What a mailbox lists (IMailbox.NextMessage) is a MessageEntry; the signature checker calls it MailInfo.
global using MailInfo = global::MessageEntry;
// A Graph request as the Graph authentication builds it (the common library's IGraphRequest).
global using GraphRequest = global::IGraphRequest;
// The EWS credentials of a profile (EwsCredentials) are what the Exchange settings call EwsAuthConfig.
global using EwsAuthConfig = global::EwsCredentials;
// The batch import profiles add missing users with the import scope and sign-in mode that UserAdd calls
// LoginPrivileges and AuthenticationType.
global using ImportScope = global::LoginPrivileges;
global using AuthenticationMode = global::AuthenticationType;
// The Outlook.com profile reads the Outlook.com IMAP server's name from ServerSettings (OutlookComSettings).
global using ServerSettings = global::OutlookComSettings;
// Archive-wide constants (the catch-all archive's name) are Common's Encodings; the client calls them ArchiveNames.
global using ArchiveDefaults = global::Encodings;
// The mail client whose profile a ProfileMailbox reads (RalviRioContracts.cs calls it MailClientKind).
global using ClientKind = global::MailClientKind;
// Whether a host is Google Mail's IMAP server (the client's GoogleHostDetector, in the common library).
global using GoogleServerCheck = global::GoogleHostDetector;
