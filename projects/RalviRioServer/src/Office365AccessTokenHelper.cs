/*
 * The Microsoft 365 application's own access token for the OpenID Connect sign-in checks (ArchiveComplianceService.OpenID.cs): acquired with the
 * configured application's certificate (client credentials, MSAL) from the environment's authority for its Graph
 * scope; GetSubjectIdentifier gives the token's subject ("sub" claim). Without configured credentials the token is
 * null when an anonymous response is allowed, and otherwise the call fails.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Identity.Client;

internal sealed class Office365AccessTokenHelper
{
	private readonly Office365Credentials credentials;
	private readonly AuthSettings.AuthEnvironment environment;
	private readonly bool anonymousResponse;
	private string accessToken;

	public Office365AccessTokenHelper(Office365Credentials credentials = null, AuthSettings.AuthEnvironment environment = AuthSettings.AuthEnvironment.Global, bool anonymousResponse = true)
	{
		this.credentials = credentials;
		this.environment = environment;
		this.anonymousResponse = anonymousResponse;
	}

	public string GetAccessToken()
	{
		if (accessToken != null)
			return accessToken;

		if (credentials == null)
		{
			if (anonymousResponse)
				return null;
			throw new InvalidOperationException("No " + AuthSettings.GetName(environment) + " application credentials are configured.");
		}

		string authority = environment == AuthSettings.AuthEnvironment.China ? "https://login.chinacloudapi.cn/" : "https://login.microsoftonline.com/";
		string scope = environment == AuthSettings.AuthEnvironment.China ? "https://microsoftgraph.chinacloudapi.cn/.default" : "https://graph.microsoft.com/.default";
		using (var certificate = (X509Certificate2)credentials.Certificate)
		{
			var application = ConfidentialClientApplicationBuilder.Create(credentials.ApplicationId)
				.WithAuthority(authority + credentials.TenantId, true)
				.WithTenantId(credentials.TenantId)
				.WithCertificate(certificate)
				.Build();
			accessToken = AsyncHelper.RunSyncContextFree(application.AcquireTokenForClient(new[] { scope }).ExecuteAsync()).AccessToken;
		}
		return accessToken;
	}

	public string GetSubjectIdentifier()
	{
		string token = GetAccessToken();
		return token == null ? null : new JwtSecurityTokenHandler().ReadJwtToken(token).Subject;
	}
}
