/*
 * Holds the state of one pending OpenID Connect sign-in, from its creation until the outcome marks
 * it failed or authenticated. Each session gets a random identifier and nonce, and it expires a
 * fixed number of minutes after it is built. SessionManager stores sessions by SessionId and drops
 * them once ValidUntil has passed. The client details captured at creation are read-only
 * afterwards, while the two Set methods move State forward.
 */
using System;
using Duende.IdentityModel.Client;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;
using AuthenticationSessionState2 = RalviRio.Common.Communication.AuthenticationSessionState;

internal sealed class AuthenticationSession3
{
	/// <summary>
	/// Lifetime in minutes, added to the UTC construction time to give ValidUntil.
	/// </summary>
	private const int SessionTimeToLive = 15;

	public MSBinaryString SessionId { get; }

	public string Nonce { get; }

	public AuthenticationType2 Type { get; }

	public DateTime ValidUntil { get; }

	public AuthenticationSessionState2 State { get; private set; }

	public string Username { get; private set; }

	public MSBinaryString? RalviRioSessionId { get; private set; }

	public RemoteClientInfo RemoteInfo { get; private set; }

	public string ClientCulture { get; private set; }

	public string ClientUICulture { get; private set; }

	public string UserAgent { get; private set; }

	public string MachineName { get; private set; }

	public string TokenAudience { get; private set; }

	public string WebAppRedirectUrl { get; set; }

	public string OpenIDError { get; set; }

	public bool TestSession { get; private set; }

	public DiscoveryDocumentResponse DiscoveryDocumentResponse { get; private set; }

	public AuthenticationSession3(AuthenticationType2 authenticationSessionType)
	{
		Type = authenticationSessionType;
		// Twenty random bytes form the key under which SessionManager stores this session.
		SessionId = new MSBinaryString(CryptoSettings.GetRandomBytes(20));
		// The nonce is a hex SHA-1 digest of 32 fresh random bytes, so it is new for each session.
		Nonce = PasswordHasher.GetSHA1HashHex(CryptoSettings.GetRandomBytes(32));
		ValidUntil = DateTime.UtcNow.AddMinutes(SessionTimeToLive);
	}

	public static AuthenticationSession3 CreateForOpenIDConnect(RemoteClientInfo remoteInfo, string username, string clientCulture, string clientUICulture, string userAgent, string machineName, DiscoveryDocumentResponse discoveryDocumentResponse, string tokenAudience, string webAppRedirectUrl, bool testSession)
	{
		// Sessions built here start in the in-progress state with every client detail filled in;
		// only the two Set methods change State later.
		return new AuthenticationSession3(AuthenticationType2.OpenIDConnect)
		{
			RemoteInfo = remoteInfo,
			State = AuthenticationSessionState2.OpenIDConnectInProgress,
			Username = username,
			ClientCulture = clientCulture,
			ClientUICulture = clientUICulture,
			MachineName = machineName,
			UserAgent = userAgent,
			DiscoveryDocumentResponse = discoveryDocumentResponse,
			TokenAudience = tokenAudience,
			WebAppRedirectUrl = webAppRedirectUrl,
			TestSession = testSession
		};
	}

	public void SetOpenIDFailed(string openIDError = null)
	{
		State = AuthenticationSessionState2.OpenIDConnectFailed;
		// A null error is allowed and is stored as is, replacing any earlier message.
		OpenIDError = openIDError;
	}

	public void SetOpenIDAuthenticated(string username, MSBinaryString? ralvirioSessionId)
	{
		// The username reported after authentication replaces the one given when the session was
		// created.
		Username = username;
		RalviRioSessionId = ralvirioSessionId;
		State = AuthenticationSessionState2.OpenIDAuthenticated;
	}
}
