/*
 * Signs an IMAP session in to a mailbox using an OAuth2 access token, which a confidential client
 * application obtains with the credential's certificate. Login renews the token first and then
 * passes it to the IMAP login as XOAuth2. Renewal runs under a lock shared by every instance, so
 * only one certificate is opened and only one token is requested at a time in the process. It
 * retries two key-set errors after a random pause.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Microsoft.Identity.Client;
using Rebex.Net;
using Rebex.Security.Certificates;
using SR = RalviRio.Connectors.Mailboxes.SR;

internal sealed class CertificateAuthenticator : IImapAuthentication
{
    /// <summary>
    /// Random is not thread-safe, so this shared instance is only read under LockObject.
    /// </summary>
    private readonly static Random Rnd = new Random();
    /// <summary>
    /// Serializes certificate use and token requests across all instances, and guards Rnd.
    /// </summary>
    private readonly static object LockObject = new object();
    private readonly AppCredential credential;
    private readonly string authorityBaseUrl;
    private readonly string imapApiScope;
    private readonly string mailbox;
    private AuthenticationResult authenticationResult;
    private const int KeysetDoesNotExistHResult = unchecked((int)0x80090016);
    private const int KeysetAsRegisteredIsInvalidHResult = unchecked((int)0x8009001A);
    private const int MaxRetries = 5;

    public CertificateAuthenticator(AppCredential credential, string mailbox, string authorityBaseUrl, string imapApiScope)
    {
        this.credential = credential;
        this.authorityBaseUrl = authorityBaseUrl;
        this.imapApiScope = imapApiScope;
        this.mailbox = mailbox;
    }

    /// <summary>
    /// Checks the three values the token request needs; mailbox is not checked.
    /// </summary>
    public void Validate()
    {
        if (credential == null)
        {
            throw new ArgumentNullException(nameof(credential));
        }

        if (authorityBaseUrl == null)
        {
            throw new ArgumentNullException(nameof(authorityBaseUrl));
        }

        if (imapApiScope == null)
        {
            throw new ArgumentNullException(nameof(imapApiScope));
        }
    }

    public void Login(Imap imap)
    {
        // A new token is requested on every login; an earlier result is never reused.
        RenewToken();
        imap.Login(mailbox, authenticationResult.AccessToken, ImapAuthentication.XOAuth2);
    }

    private void RenewToken()
    {
        int retries = 0;
        while (true)
        {
            try 
            {
                lock (LockObject)
                {
                    // Both the Rebex certificate and its X509 conversion are disposed when the
                    // request ends.
                    using (Certificate rebexCert = credential.Certificate)
                    {
                        rebexCert.FriendlyName = Guid.NewGuid().ToString();
                        using (X509Certificate2 x509cert = (X509Certificate2)rebexCert)
                        {
                            // Trimming the trailing slash means a base URL ending in "/" gives no
                            // doubled slash before the tenant ID.
                            var confidentialClientApplication = ConfidentialClientApplicationBuilder
                                .Create(credential.ApplicationId)
                                .WithAuthority(authorityBaseUrl.TrimEnd('/') + "/" + credential.TenantId)
                                .WithTenantId(credential.TenantId)
                                .WithCertificate(x509cert)
                                .Build();

                            Logger.Info("Requesting OAuth2 token: ApplicationID = " + credential.ApplicationId + ", TenantID = " + credential.TenantId + ", Certificate = " + x509cert.Thumbprint + ".");
                            authenticationResult = AsyncHelper.RunSyncContextFree(() => confidentialClientApplication.AcquireTokenForClient(new string[] { imapApiScope }).ExecuteAsync());
                        }
                    }
                }

                return;
            }
            catch (System.Security.Cryptography.CryptographicException x) when (x.HResult == KeysetDoesNotExistHResult || x.HResult == KeysetAsRegisteredIsInvalidHResult)
            {
                retries++;
                // With MaxRetries at 5, the sixth such failure is wrapped and thrown, so there are
                // at most six attempts.
                if (retries > MaxRetries)
                {
                    ExceptionHelper.PreserveStackTraceBeforeRethrow(x);
                    throw new Exception(SR.ExchangeOnlineOAuthTokenRequestFailed(x.Message), x);
                }
                authenticationResult = null;
                int jitter;
                lock (LockObject) { jitter = Rnd.Next(1000); }
                // Waits 500 to 1499 ms, so instances that fail together do not retry in step.
                Thread.Sleep(500 + jitter);
                continue;
            }
        }
    }

    public string RalviRioCachePrefix()
    {
        // Application ID "A1" and mailbox "box1" give "A1$box1".
        return credential.ApplicationId + "$" + mailbox;
    }
}
