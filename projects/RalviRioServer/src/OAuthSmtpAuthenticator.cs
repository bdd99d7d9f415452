/*
 * Logs in to SMTP with OAuth 2.0 using a Microsoft 365 app-only token. Every Login requests a new
 * token through the client-credentials flow, signed with the certificate from the supplied
 * credentials, and then passes the access token to the Rebex Smtp client. Token requests from all
 * instances are serialized by a static lock. Two specific CryptographicException HResults are
 * retried after a random delay, and any other exception propagates at once.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Identity.Client;
using Rebex.Net;

internal sealed class OAuthSmtpAuthenticator : ISmtpLoginHandler
{
	private readonly string userName;
	private readonly Office365Credentials credential;
	private readonly string[] smtpApiScopes;
	private readonly string authorityBaseUrl;

	private const int MaxRetries = 5;

	private AuthenticationResult authenticationResult;

	private static readonly Random Rnd = new Random();

	private static readonly object LockObject = new object();

	/// <summary>
	/// The two HResults that trigger a retry in RenewToken.
	/// </summary>
	private const int KeysetDoesNotExistHResult = -2146893802;

	private const int KeysetAsRegisteredIsInvalidHResult = -2146893798;

	public OAuthSmtpAuthenticator(string userName, string[] smtpApiScopes, string authorityBaseUrl, Office365Credentials credential)
	{
		this.userName = userName;
		this.smtpApiScopes = smtpApiScopes;
		this.authorityBaseUrl = authorityBaseUrl;
		this.credential = credential;
	}

	public bool AuthenticationRequired()
	{
		return true;
	}

	private void RenewToken()
	{
		var failedAttempts = 0;
		while (true)
		{
			try
			{
				lock (LockObject)
				{
					using (var certificate = credential.Certificate)
					{
						certificate.FriendlyName = Guid.NewGuid().ToString();
						using (var certificateOriginal = (X509Certificate2)certificate)
						{
							// The authority is the base URL without trailing slashes, plus "/" and
							// the tenant ID.
							var clientApplication = ConfidentialClientApplicationBuilder.Create(credential.ApplicationId).WithAuthority(authorityBaseUrl.TrimEnd(new char[]
							{
								'/'
							}) + "/" + credential.TenantId, true).WithTenantId(credential.TenantId).WithCertificate(certificateOriginal).Build();
							Logger.Info("Requesting OAuth2 token: ApplicationID = " + credential.ApplicationId + ", TenantID = " + credential.TenantId + ", Certificate = " + certificate.Thumbprint + ".");
							// Runs the asynchronous token request synchronously and stores the
							// result in the field that Login reads.
							authenticationResult = AsyncHelper.RunSyncContextFree(clientApplication.AcquireTokenForClient(smtpApiScopes).ExecuteAsync());
						}
					}
				}
				break;
			}
			catch (CryptographicException ex) when (ex.HResult == KeysetDoesNotExistHResult || ex.HResult == KeysetAsRegisteredIsInvalidHResult)
			{
				failedAttempts++;
				// The literal 5 allows six attempts in all: the sixth failure makes failedAttempts
				// 6 and throws, wrapping the original exception.
				if (failedAttempts > 5)
				{
					ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);
					throw new Exception(RalviRio.Storage.SR.SmtpOAuthTokenRequestFailed(ex.Message), ex);
				}
				authenticationResult = null;
				int jitter;
				// Random is not thread-safe, so the shared instance is only used under the static
				// lock; the wait comes out between 500 and 1499 ms.
				lock (LockObject) { jitter = Rnd.Next(1000); }
				Thread.Sleep(500 + jitter);
			}
		}
	}

	public void Login(Smtp smtp)
	{
		Logger.Info("Authenticating user $ with Microsoft 365.", new object[]
		{
			userName
		});
		RenewToken();
		// Uses the token just obtained; no token is reused between logins.
		smtp.Login(userName, authenticationResult.AccessToken, SmtpAuthentication.OAuth20);
	}
}
