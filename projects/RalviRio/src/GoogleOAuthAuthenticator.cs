/*
 * Logs in to an IMAP server with Google OAuth on behalf of one mail address, using a client ID, a
 * client secret and a stored refresh token. Validate checks that all four values are set. Login
 * trades the refresh token for authorization with the mailbox scope and then signs in with an
 * XOAUTH2 token. RalviRioCachePrefix returns a key built from the client ID and the identity.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using Rebex.Net;

internal sealed class GoogleOAuthAuthenticator : IImapAuthentication
{
    private string clientID;
    public string ClientID
    {
        get { return clientID; }
        set { clientID = value; }
    }
    private string clientSecret;
    public string ClientSecret
    {
        get { return clientSecret; }
        set { clientSecret = value; }
    }
    private string refreshToken;
    public string RefreshToken
    {
        get { return refreshToken; }
        set { refreshToken = value; }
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
        if (ClientID == null)
        {
            throw new ArgumentNullException("userName");
        }

        if (ClientSecret == null)
        {
            throw new ArgumentNullException(nameof(clientSecret));
        }

        if (RefreshToken == null)
        {
            throw new ArgumentNullException(nameof(refreshToken));
        }

        if (IdentityToActAs == null)
        {
            throw new ArgumentNullException(nameof(identityToActAs));
        }
    }

    public void Login(Imap imap)
    {
        Logger.Info("Authenticating user $ with Google OAuth API using ClientID $", IdentityToActAs, ClientID);
        var oauth = new GoogleOAuthClient(ClientID, IdentityToActAs);
        oauth.Scope.Add(GoogleScope.MailBox);

        // A failed refresh-token authorization throws InvalidOperationException, so imap.Login is
        // reached only after a successful authorization.
        if (oauth.AuthorizeWithRefreshToken(RefreshToken, ClientSecret))
        {
            imap.Login(
                   oauth.BuildImapToken(IdentityToActAs),
                   ImapAuthentication.XOAuth2);
        }
        else
        {
            throw new InvalidOperationException("Google OAuth authorization with refresh token failed for " + IdentityToActAs + ".");
        }
    }

    public string RalviRioCachePrefix()
    {
        // Joins the client ID and the identity with "$": "c1" and "u1" give "c1$u1".
        return ClientID + "$" + IdentityToActAs;
    }
}
