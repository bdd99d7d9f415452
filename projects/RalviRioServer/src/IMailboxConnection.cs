// The connectors call the profile host ProfileHost2; the server's host (ServerSessionContext) implements it
// as IMailboxConnection. One interface, two names.
global using ProfileHost2 = global::IMailboxConnection;

using System.Collections.Generic;

using RalviRio.Common.Types;

/// <summary>
/// What a connector profile and its worker reach of the server: the signed-in session, the server's
/// environment and global properties, and the mailbox cache.
/// </summary>
internal interface IMailboxConnection
{
    ProductType ProductType { get; }

    EnvironmentInfo ServerEnvironmentInfo { get; }

    bool IsLocal { get; }

    string UserName { get; }

    SessionContext Service { get; }

    Dictionary<string, string> UserPrimarySmtpMappingDictByUserName();

    StoreProperties GlobalProperties { get; }

    IMailboxCache MailboxCache { get; }
}
