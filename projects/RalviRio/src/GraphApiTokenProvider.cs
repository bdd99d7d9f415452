/*
 * Creates HTTP requests to Microsoft Graph that carry a bearer token obtained for an application
 * with a certificate credential. GetAuthenticatedGraphRequest calls RenewToken when no token is
 * held or the token expires within five minutes, then builds an HttpWebRequest with authorization,
 * user agent, cache and request-id headers. RenewToken runs the Microsoft Identity
 * client-credentials flow under a lock shared by every instance and retries two key-store errors
 * after a random pause. The token result is held per instance and reused across requests.
 */
using RalviRio.Connectors.Mailboxes;
using RalviRio.Core;
using Microsoft.Identity.Client;
using Rebex.Security.Certificates;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

internal sealed class GraphApiTokenProvider : IGraphAuthentication
{
    #region static fields & member initializers

    /// <summary>
    /// Built once per process from the product name with spaces removed, a slash and the app
    /// version: a name "A B" and version V give "AB/V".
    /// </summary>
    private static readonly string M365HttpUserAgent = ProductInfo.GetFullAppName(ProductInfo.ProductType, false).Replace(" ", "") + "/" + MSEnv.AppVersion;

    /// <summary>
    /// Shared by all instances for retry jitter. Next is called only inside LockObject, because
    /// Random is not thread-safe.
    /// </summary>
    private static readonly Random Rnd = new Random();

    private static readonly Object LockObject = new Object();

    #endregion

    #region hresults

    /// <summary>
    /// RenewToken retries only on these two key-store HResults.
    /// </summary>
    private const int KeysetDoesNotExistHResult = unchecked((int)0x80090016);

    private const int KeysetAsRegisteredIsInvalidHResult = unchecked((int)0x8009001A);

    #endregion

    #region constants

    /// <summary>
    /// Counts retries after the first attempt, so at most six token requests are made before giving
    /// up.
    /// </summary>
    private const int MaxRetries = 5;

    #endregion

    #region members/fields declarations

    private readonly AppCredential credential;

    private AuthenticationResult authenticationResult;

    #endregion

    #region properties

    public string AuthorityBaseUrl { get; }

    public string GraphApiBaseUrl { get; }

    public string GraphApiScope { get; }

    public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; }

    public int Timeout { get; }

    #endregion

    #region constructors

    public GraphApiTokenProvider(AppCredential credential,
                                    string authorityBaseUrl,
                                    string graphApiBaseUrl,
                                    string graphApiScope,
                                    RemoteCertificateValidationCallback remoteCertificateValidationCallback,
                                    int timeout)
    {
        // Only the credential, authority and scope are required, so graphApiBaseUrl and the
        // certificate callback may be null.
        if (credential == null)
        {
            throw new ArgumentNullException(nameof(credential));
        }

        if (authorityBaseUrl == null)
        {
            throw new ArgumentNullException(nameof(authorityBaseUrl));
        }

        if (graphApiScope == null)
        {
            throw new ArgumentNullException(nameof(graphApiScope));
        }

        this.credential = credential;
        this.AuthorityBaseUrl = authorityBaseUrl;
        this.GraphApiScope = graphApiScope;
        this.GraphApiBaseUrl = graphApiBaseUrl;
        this.RemoteCertificateValidationCallback = remoteCertificateValidationCallback;
        this.Timeout = timeout;
    }
    #endregion

    #region methods

    public IHttpRequestInfo GetAuthenticatedGraphRequest(string requestUri, string method, string acceptHeader, params (string key, string value)[] additionalheaders)
    {
        if (requestUri == null)
        {
            throw new ArgumentNullException(nameof(requestUri));
        }

        if (method == null)
        {
            throw new ArgumentNullException(nameof(method));
        }

        if (acceptHeader == null)
        {
            throw new ArgumentNullException(nameof(acceptHeader));
        }

        // A token is renewed when none is held or it expires less than five minutes from now. A
        // token expiring at 12:03 is renewed at 12:00, because 12:05 is later.
        if (this.authenticationResult == null || this.authenticationResult.ExpiresOn < new DateTimeOffset(DateTime.UtcNow.AddMinutes(5)))
        {
            this.RenewToken();
        }
        
        var request = (HttpWebRequest)WebRequest.Create(requestUri);
        request.ServerCertificateValidationCallback = this.RemoteCertificateValidationCallback;
        request.Timeout = this.Timeout;
        request.Method = method;
        request.Accept = acceptHeader;
        request.UserAgent = M365HttpUserAgent;
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            
        // Any existing Authorization header is removed before the bearer header is added, so only
        // one is sent.
        request.Headers.Remove(HttpRequestHeader.Authorization);
        request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.authenticationResult.AccessToken);
        request.Headers.Add(HttpRequestHeader.CacheControl, "no-store, no-cache");
        // Each request gets a new GUID as its client-request-id.
        request.Headers.Add("client-request-id", Guid.NewGuid().ToString());

        if (additionalheaders != null)
        {
            foreach (var h in additionalheaders)
            {
                string name = h.key;
                string value = h.value;

                // Extra headers with a null value are skipped, and a null array adds none.
                if (value != null)
                {
                    request.Headers.Add(name, value);
                }
            }
        }

        return new HttpRequestWrapper(request);
    }

    private void RenewToken()
    {
        int retry = 0;
        while (true)
        {
            try
            {
                // MS Identity library for .NET and certificate source are not thread-safe.
                lock (LockObject)
                {
                    // Each renewal reads the credential's certificate afresh, gives it a new
                    // random friendly name and disposes both certificate wrappers when the call
                    // ends.
                    using (Certificate certificate = this.credential.Certificate)
                    {
                        certificate.FriendlyName = Guid.NewGuid().ToString();
                        using (X509Certificate2 cert = (X509Certificate2)certificate)
                        {
                            // The authority is the base URL without trailing slashes, then a slash
                            // and the tenant ID: base "B/" and tenant "T" give "B/T".
                            IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(this.credential.ApplicationId)
                                                                                          .WithAuthority(this.AuthorityBaseUrl.TrimEnd('/') + "/" + this.credential.TenantId, true)
                                                                                          .WithTenantId(this.credential.TenantId)
                                                                                          .WithCertificate(cert)
                                                                                          .Build();

                            Logger.Info("Requesting OAuth2 token: ApplicationID = " + this.credential.ApplicationId + ", TenantID = " + this.credential.TenantId + ", Certificate = " + cert.Thumbprint + ".");

                            // The async token call is run synchronously, and only the Graph scope
                            // given at construction is requested.
                            this.authenticationResult = AsyncHelper.RunSyncContextFree(app.AcquireTokenForClient(new string[] { this.GraphApiScope }).ExecuteAsync());
                        }
                    }
                }
            }
            catch (CryptographicException ex) when (ex.HResult == KeysetDoesNotExistHResult || ex.HResult == KeysetAsRegisteredIsInvalidHResult)
            {
                // After the sixth failed attempt, the error is wrapped in an exception with a
                // localized message and the original as inner exception.
                retry++;
                if (retry > MaxRetries)
                {
                    ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
                    throw new Exception(SR.ExchangeOnlineOAuthTokenRequestFailed(ex.Message), ex);
                }
                // The token is cleared before waiting, so a failed renewal keeps no stale result.
                // The pause is 500 ms plus 0 to 999 ms of jitter.
                this.authenticationResult = null;
                int jitter;
                lock (LockObject) { jitter = Rnd.Next(1000); }
                Thread.Sleep(500 + jitter);
                continue;
            }
            // Reached only after a successful token request. Any other exception leaves the method
            // without a retry.
            break;
        }
    }

    #endregion
}
