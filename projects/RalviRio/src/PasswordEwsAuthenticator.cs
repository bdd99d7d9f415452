/*
 * Authenticates EWS traffic with a fixed user name and password. One NetworkCredential built in
 * the constructor is attached to each request and is also returned for autodiscover. The user name
 * doubles as the mailbox cache prefix.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Net;

internal sealed class PasswordEwsAuthenticator : IEwsAuthenticationHandler
{
    #region members/fields declarations

    private readonly NetworkCredential credentials;
    private readonly string userName;

    #endregion

    #region constructors

    public PasswordEwsAuthenticator(string userName, string password)
    {
        if (userName == null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        if (password == null)
        {
            throw new ArgumentNullException(nameof(password));
        }

        this.userName = userName;
        // NetworkCredential converts implicitly to ExchangeCredentials, which lets
        // GetExchangeAutodiscoverCredentials return this same object.
        this.credentials = new NetworkCredential(userName, password);
    }

    #endregion


    #region properties

    public string MailboxCacheIdentifierPrefix
    {
        get
        {
            return this.userName;
        }
    }

    #endregion


    #region methods

    public void AuthenticateEwsRequest(HttpWebRequest request)
    {
        request.Credentials = this.credentials;
    }

    public ExchangeCredentials GetExchangeAutodiscoverCredentials()
    {
        return this.credentials;
    }

    /// <summary>
    /// Always throws, and every WebException passed in becomes HttpErrorException.
    /// </summary>
    public void ThrowEwsHttpException(WebException ex)
    {
        throw new HttpErrorException(ex);
    }

    #endregion
}
