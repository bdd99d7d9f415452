using System.Net;
using Microsoft.Exchange.WebServices.Data;

/// <summary>
/// Microsoft Exchange Web Services (EWS) authentication.
/// </summary>
internal interface IEwsAuthentication
{
    /// <summary>
    /// Authenticates EWS requests (per mailbox).
    /// </summary>
    /// <param name="request">
    /// The web request instance to authenticate.
    /// </param>
    void AuthenticateEwsRequest(HttpWebRequest request);

    /// <summary>
    /// Provides an object that can be used to authenticate Autodiscover web requests.
    /// </summary>
    Microsoft.Exchange.WebServices.Data.ExchangeCredentials GetExchangeAutodiscoverCredentials();

    void ThrowEwsHttpException(WebException ex);

    string MailboxCacheIdentifierPrefix { get; }
}
