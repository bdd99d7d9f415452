/*
 * Logs in to an IMAP server through a Google service account. The account's address, private key
 * and key password authorize the service account to act as another mailbox user, and the resulting
 * token is used for an XOAUTH2 login. Validate checks the three settings it treats as required,
 * and Login does not call it. RalviRioCachePrefix builds a key from the two addresses.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Rebex.Net;
using Rebex.Security.Certificates;
using SR = RalviRio.Connectors.Mailboxes.SR;

internal sealed class ServiceAccountAuthenticator : IImapAuthentication
{
    private string serviceAccountEmailAddress;
    public string ServiceAccountEmailAddress
    {
        get { return serviceAccountEmailAddress; }
        set { serviceAccountEmailAddress = value; }
    }
    private string privateKey;
    public string PrivateKey
    {
        get { return privateKey; }
        set { privateKey = value; }
    }
    private string privateKeyPassword;
    public string PrivateKeyPassword
    {
        get { return privateKeyPassword; }
        set { privateKeyPassword = value; }
    }
    private string identityToActAs;
    /// <summary>
    /// Mail address of the user to authenticate as and act as once authenticated.
    /// </summary>
    public string IdentityToActAs
    {
        get { return identityToActAs; }
        set { identityToActAs = value; }
    }

    public void Validate()
    {
        if (ServiceAccountEmailAddress == null)
        {
            // nameof is applied to the backing fields, so the exception's parameter name is the
            // lower-case field name, e.g. serviceAccountEmailAddress.
            throw new ArgumentNullException(nameof(serviceAccountEmailAddress));
        }

        if (PrivateKey == null)
        {
            throw new ArgumentNullException(nameof(privateKey));
        }

        if (IdentityToActAs == null)
        {
            throw new ArgumentNullException(nameof(identityToActAs));
        }
    }

    public void Login(Imap imap)
    {
        Logger.Info("Authenticating user $ with Google OAuth API using service account $", IdentityToActAs, ServiceAccountEmailAddress);
        var oauth = new GoogleOAuthClient(ServiceAccountEmailAddress, IdentityToActAs);
        oauth.Scope.Add(GoogleScope.MailBox);

        // A false result means authorization failed. No IMAP login is tried; an
        // UnauthorizedAccessException naming the user is thrown instead.
        if (oauth.AuthorizeServiceAccount(PrivateKey, PrivateKeyPassword))
        {
            imap.Login(
                   oauth.BuildImapToken(IdentityToActAs),
                   ImapAuthentication.XOAuth2);
        }
        else
        {
            throw new UnauthorizedAccessException("Service account authorization failed for " + IdentityToActAs + ".");
        }
    }

    public string RalviRioCachePrefix()
    {
        // The two addresses are joined with $, so service account A acting as user B gives "A$B".
        // Each user acted for under one service account therefore gets its own key.
        return ServiceAccountEmailAddress + "$" + IdentityToActAs;
    }
}
