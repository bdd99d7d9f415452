/*
 * Logs in to IMAP for a single mailbox using a server master password, sent through the
 * KerioExoConnect mechanism. Validate requires both the identity and the password, checking the
 * identity first. The cache prefix does not use any login user name. Instead, it joins a fixed
 * constant to the identity, so every master-password login for the same mailbox gets the same
 * cache key.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using Rebex.Net;

internal sealed class KerioMasterPasswordAuthenticator : IImapAuthentication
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

    private string password;
    /// <summary>
    /// Master-Password of KSS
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

        if (Password == null)
        {
            throw new ArgumentNullException(nameof(password));
        }
    }

    public void Login(Imap imap)
    {
        Logger.Info("Authenticating user $ with Kerio master password", IdentityToActAs);
        imap.Login(IdentityToActAs, Password, ImapAuthentication.KerioExoConnect);
    }

    public string RalviRioCachePrefix()
    {
        // The constant is followed by "$" and the mailbox identity, matching the separator used by
        // the other prefixes.
        return "{0FA15A82-A5FF-409E-BCAC-484571B96578}$" + IdentityToActAs;
    }
}
