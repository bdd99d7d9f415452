/*
 * Obtains OAuth2 access tokens for EWS with a client certificate and attaches them to requests.
 * AuthenticateEwsRequest and GetExchangeAutodiscoverCredentials both reuse the cached
 * authenticationResult until it is within five minutes of expiry, and then call RenewToken.
 * RenewToken builds a confidential client from the credential's certificate under a lock shared by
 * all instances. It retries a limited number of times on two specific cryptographic errors.
 * ThrowEwsHttpException turns failed EWS calls into HttpErrorException, with a dedicated message
 * for 401.
 */
using RalviRio.Connectors.Mailboxes;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Rebex.Security.Certificates;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

internal sealed class TokenEwsAuthenticator : IEwsAuthenticationHandler
{
    #region members/fields declarations

    private readonly AppCredential credential;
    private readonly bool publicFolder;
    private readonly string authorityBaseUrl;
    private readonly string ewsApiScope;

    /// <summary>
    /// Null until the first renewal, and reset to null after a failed attempt caught in RenewToken,
    /// so the next caller renews again.
    /// </summary>
    private AuthenticationResult authenticationResult;

    #endregion

    #region hresults

    /// <summary>
    /// The catch filter in RenewToken retries only on this HResult and the next one; any other
    /// CryptographicException propagates at once.
    /// </summary>
    private const int KeysetDoesNotExistHResult = unchecked((int)0x80090016);

    private const int KeysetAsRegisteredIsInvalidHResult = unchecked((int)0x8009001A);

    #endregion

    #region constants

    private const int MaxRetries = 5;

    #endregion

    #region static fields & member initializers

    /// <summary>
    /// Shared by all instances; every use of it is under LockObject.
    /// </summary>
    private static readonly Random Rnd = new Random();

    private static readonly Object LockObject = new Object();

    #endregion

    #region constructors

    public TokenEwsAuthenticator(AppCredential credential, bool publicFolder, string authorityBaseUrl, string ewsApiScope)
    {
        if (credential == null)
        {
            throw new ArgumentNullException(nameof(credential));
        }

        if (ewsApiScope == null)
        {
            throw new ArgumentNullException(nameof(ewsApiScope));
        }

        this.credential = credential;
        this.publicFolder = publicFolder;
        this.authorityBaseUrl = authorityBaseUrl;
        this.ewsApiScope = ewsApiScope;
    }

    #endregion


    #region prooperties
    
    public string MailboxCacheIdentifierPrefix
    {
        get
        {
            // Example: ApplicationId "abc" with publicFolder true gives "abc$1", so one
            // application yields different prefixes for public folder and mailbox access.
            return this.credential.ApplicationId + "$" + (this.publicFolder ? "1" : "0");
        }
    }
    
    #endregion


    #region methods

    public void AuthenticateEwsRequest(HttpWebRequest request)
    {
        // Renews when the token expires within five minutes, not only once it has expired; a token
        // expiring in four minutes is replaced before this request.
        if (this.authenticationResult == null || this.authenticationResult.ExpiresOn < new DateTimeOffset(DateTime.UtcNow.AddMinutes(5)))
        {
            this.RenewToken();
        }

        // Removing first keeps a single Authorization value when the same request is authenticated
        // again.
        request.Headers.Remove(HttpRequestHeader.Authorization);
        request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.authenticationResult.AccessToken);
    }

    public ExchangeCredentials GetExchangeAutodiscoverCredentials()
    {
        if (this.authenticationResult == null || this.authenticationResult.ExpiresOn < new DateTimeOffset(DateTime.UtcNow.AddMinutes(5)))
        {
            this.RenewToken();
        }

        return new OAuthCredentials(authenticationResult.AccessToken);
    }

    private void RenewToken()
    {
        // Counts caught failures; with MaxRetries 5 the sixth failure throws, so at most six
        // acquisition attempts are made.
        int retry = 0;
        while (true)
        {
            try
            {
                // MS Identity library for .NET and certificate source are not thread-safe.
                lock (LockObject)
                {
                    using (Certificate certificate = this.credential.Certificate)
                    {
                        certificate.FriendlyName = Guid.NewGuid().ToString();
                        using (X509Certificate2 cert = (X509Certificate2)certificate)
                        {
                            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(this.credential.ApplicationId)
                                                                                          .WithAuthority(this.authorityBaseUrl.TrimEnd('/') + "/" + this.credential.TenantId, true)
                                                                                          .WithTenantId(this.credential.TenantId)
                                                                                          .WithCertificate(cert)
                                                                                          .Build();

                            Logger.Info("Requesting OAuth2 token: ApplicationID = " + this.credential.ApplicationId + ", TenantID = " + this.credential.TenantId + ", Certificate = " + cert.Thumbprint + ".");

                            // Runs the asynchronous token request to completion while still inside
                            // the lock, so only one acquisition proceeds at a time across all
                            // instances.
                            this.authenticationResult = AsyncHelper.RunSyncContextFree(app.AcquireTokenForClient(new string[] { this.ewsApiScope }).ExecuteAsync());
                        }
                    }
                }
            }
            catch (CryptographicException ex) when (ex.HResult == KeysetDoesNotExistHResult || ex.HResult == KeysetAsRegisteredIsInvalidHResult)
            {
                retry++;
                if (retry > MaxRetries)
                {
                    ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                    throw new Exception(SR.ExchangeOnlineOAuthTokenRequestFailed(ex.Message), ex);
                }
                this.authenticationResult = null;
                int jitter;
                // The random value is drawn under the lock, but the sleep below runs outside it,
                // so other threads can acquire tokens meanwhile.
                lock (LockObject) { jitter = Rnd.Next(1000); }
                // Waits between 500 and 1499 ms before the next attempt.
                Thread.Sleep(500 + jitter);
                continue;
            }
            break;
        }
    }

    public void ThrowEwsHttpException(WebException ex)
    {
        HttpWebResponse webResponse = ex.Response as HttpWebResponse;
        // A 401 gets the OAuth2-specific message; any other status, or a WebException with no HTTP
        // response, goes to the generic constructor. Both paths throw, so this method never
        // returns normally.
        if (webResponse != null && webResponse.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new HttpErrorException(SR.EwsHttpOAuth2UnauthorizedException, ex);
        }
        else
        {
            throw new HttpErrorException(ex);
        }
    }
    #endregion
}
