/*
 * Logs in to IMAP as one user while acting as another mailbox. It requires all three properties,
 * checked by Validate in a fixed order, so the first missing one is the one reported. The cache
 * prefix combines both identities, which gives each login and mailbox pair its own cache keys.
 */
using System;
using System.Collections.Concurrent;
using Rebex.Net;
using SR = RalviRio.Connectors.Mailboxes.SR;

internal sealed class ImpersonationAuthenticator : IImapAuthentication
{
    private string identityToActAs;
    /// <summary>
    /// Mail address of the user to authenticate as and act as once authenticated.
    /// </summary>
    public string IdentityToActAs
    {
        get { return identityToActAs; }
        set { identityToActAs = value; }
    }

    private string userName;
    /// <summary>
    /// The user name.
    /// </summary>
    public string UserName
    {
        get { return userName; }
        set { userName = value; }
    }

    private string password;
    /// <summary>
    /// The Password.
    /// </summary>
    public string Password
    {
        get { return password; }
        set { password = value; }
    }

    public void Validate()
    {
        if (IdentityToActAs == null)
        {
            throw new ArgumentNullException(nameof(identityToActAs));
        }

        if (UserName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        if (Password == null)
        {
            throw new ArgumentNullException(nameof(password));
        }
    }

    public void Login(Imap imap)
    {
        Logger.Info("Authenticating user $ acting as user $", UserName, IdentityToActAs);
        // The identity to act as and the user name are joined with a NUL, the separator used
        // between identities in SASL PLAIN.
        imap.Login(IdentityToActAs + "\0" + UserName, Password, ImapAuthentication.Plain);
    }

    public string RalviRioCachePrefix()
    {
        // For example, user name "admin" acting as "alice" gives "admin$alice".
        return UserName + "$" + IdentityToActAs;
    }
}
