/*
 * Two login paths, one with credentials and one with a completed OpenID session, each open a
 * server session and store it in a memory cache under a newly issued reference token. Later
 * members find the caller's token through the request token provider, look it up in that cache and
 * reach the server with the stored session id. Transient tokens are extra cache entries that point
 * at the same session object. Writes and removals on the cache go through a named lock, while
 * reads go directly to the cache. A token must be registered first; otherwise every session-based
 * member throws MissingAuthenticationToken.
 */
using System;
using System.Net;
using System.Runtime.Caching;
using AutoMapper;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.RestApi.Models;
using UserInfo = RalviRio.RestApi.Models.UserInfo;

/// <summary>
/// The on-premises REST API's sessions (the global line's name for RalviRio.RestApi.Managers.RalviRioServiceManager;
/// CloudInstanceClientManager is the cloud instances' counterpart): a login opens a server
/// session through this server's ServiceClient2 and hands out a reference token for it; tokens are kept in a
/// memory cache (reference tokens with sliding, transient ones with absolute expiry) that maps them to the session;
/// when the last use of a reference token expires or it is revoked, the session is logged out.
/// </summary>
internal sealed class SessionTokenManager : IServerHandle, IClientRegistration, ILicenseStatus, IUserProfileService
{
	/// <summary>
	/// Writers wait up to 1000 ms for the named lock.
	/// </summary>
	private const int xLockTimeoutMs = 1000;

	private readonly IRequestTokenProvider claimsManager;
	private readonly IEndpointSettings configuration;
	private readonly ITokenFactory tokenIssuer;
	private readonly ServiceClient2 serviceClient;

	/// <summary>
	/// The cache maps a token string to its SessionInformation. Reference and transient tokens
	/// share this one cache.
	/// </summary>
	private readonly MemoryCache accessTokenCache = new MemoryCache("Access Token Cache");
	private readonly NamedLock xLock = new NamedLock("RalviRio Rest API: SessionTokenManager", true);

	public SessionTokenManager(IRequestTokenProvider claimsManager, IEndpointSettings configuration, ITokenFactory tokenIssuer, ServiceClient2 serviceClient)
	{
		this.claimsManager = claimsManager;
		this.configuration = configuration;
		this.tokenIssuer = tokenIssuer;
		this.serviceClient = serviceClient;
	}

	/// <summary>
	/// Each read looks up the caller's session and sends a SessionKeepAlive to the server, so every
	/// read costs a server round trip.
	/// </summary>
	public SessionContext Server
	{
		get
		{
			SessionInformation sessionInformation = GetSessionInformation();
			// Port 0 is used because only the caller's IP address is passed on.
			return GetServiceInterface(sessionInformation, new RemoteClientInfo(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0)));
		}
	}

	public ServiceClient2 ServiceClient => serviceClient;

	public bool IsRegistered(TypedValue token)
	{
		// A null token or a token with a null value is never registered.
		return token != null && token.Value != null && accessTokenCache.Contains(token.Value);
	}

	public bool IsRegistered()
	{
		return claimsManager.TryGetToken(out TypedValue token) && IsRegistered(token);
	}

	/// <summary>
	/// The user name is passed by ref, so the server can rewrite it. The rewritten form is returned
	/// as sanitizedUsername and is also the name stored with the session.
	/// </summary>
	public TokenInformation RegisterClient(LoginCredentials credentials, out string sanitizedUsername, out bool mfaCodeRequired, out string mfaSecret)
	{
		if (credentials == null)
		{
			throw new ArgumentNullException(nameof(credentials));
		}

		RemoteClientInfo remoteInfo = new RemoteClientInfo(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));
		string userName = credentials.UserName;

		// The locale arguments are fixed to "en-US" for every REST login.
		MSBinaryString? sessionId = serviceClient.SessionLogin(remoteInfo, ref userName, credentials.Password, "en-US", "en-US",
			ClientType.RestAPI, null, credentials.TrustedDeviceToken, out mfaCodeRequired, out mfaSecret);

		sanitizedUsername = userName;

		// No session id means the login failed. The method throws before anything is cached, so
		// the cache is unchanged.
		if (!sessionId.HasValue)
		{
			throw new ApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
		}

		return RegisterClient(new SessionInformation(sessionId.Value, userName));
	}

	public TokenInformation RegisterClient(OpenIdState openIDState)
	{
		if (openIDState == null)
		{
			throw new ArgumentNullException(nameof(openIDState));
		}

		AuthenticationSessionState3 response = serviceClient.AuthenticationSessionState(openIDState.SessionId, false);

		// Only the OpenIDAuthenticated state is accepted; every other state is refused as
		// AuthenticationFailed.
		if (response.State == RalviRio.Common.Communication.AuthenticationSessionState.OpenIDAuthenticated)
		{
			return RegisterClient(new SessionInformation(response.SessionID.Value, response.UserName));
		}

		throw new ApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
	}

	/// <summary>
	/// The issuer's lifetime in seconds becomes a sliding expiry. With 3600, the entry is dropped
	/// after an hour without access, and each cache read of it restarts the hour.
	/// </summary>
	private TokenInformation RegisterClient(SessionInformation sessionInformation)
	{
		TypedValue token = tokenIssuer.CreateReferenceToken();
		TokenInformation tokenInformation = CreateTokenInformation(token, tokenIssuer.TokenLifetime);

		using (xLock.Acquire(true, xLockTimeoutMs, false, false, nameof(RegisterClient)))
		{
			// The removal callback runs when the entry expires or is removed, and that callback
			// logs the server session out.
			accessTokenCache.Set(tokenInformation.AccessToken, sessionInformation, new CacheItemPolicy
			{
				SlidingExpiration = TimeSpan.FromSeconds(tokenInformation.AccessTokenLifetime),
				RemovedCallback = CacheEntryRemovedCallback,
			});
		}

		return tokenInformation;
	}

	public bool UnlockSessionWithMFACode(string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
	{
		// A registered token is needed; its cached session id is what the MFA code unlocks.
		SessionInformation sessionInformation = GetSessionInformation();
		RemoteClientInfo remoteInfo = new RemoteClientInfo(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));

		return serviceClient.UnlockSessionWithMfaCode(remoteInfo, sessionInformation.SessionId, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
	}

	public void Revoke(TypedValue token)
	{
		// A missing token is ignored instead of raising an error.
		if (token == null || token.Value == null)
		{
			return;
		}

		// Removing a token the cache does not hold has no effect.
		using (xLock.Acquire(true, xLockTimeoutMs, false, false, nameof(Revoke)))
		{
			// a reference token's removal logs its session out (CacheEntryRemovedCallback)
			accessTokenCache.Remove(token.Value);
		}
	}

	public void Revoke()
	{
		if (claimsManager.TryGetToken(out TypedValue token))
		{
			Revoke(token);
		}
	}

	/// <summary>
	/// The checks run in order: null, then token type, then lifetime. The lifetime must lie in the
	/// inclusive range from MinLifeTime to the issuer's lifetime. For example, with an issuer
	/// lifetime of 3600, a request for 7200 is refused as too long.
	/// </summary>
	public TokenInformation CreateTransientToken(TypedValue token, int tokenLifetime)
	{
		if (token == null)
		{
			throw new ArgumentNullException(nameof(token));
		}

		if (token.Type != TokenKind.ReferenceToken)
		{
			throw new ApiException(SR.ReferenceTokenExpected, ApiErrorCode.AuthenticationFailed);
		}

		if (tokenLifetime < JsonConfig.TokenSettings.MinLifeTime)
		{
			throw new ApiException(SR.TokenLifeTimeTooShort(JsonConfig.TokenSettings.MinLifeTime), ApiErrorCode.BadRequest);
		}

		if (tokenLifetime > tokenIssuer.TokenLifetime)
		{
			throw new ApiException(SR.TokenLifeTimeTooLong(tokenIssuer.TokenLifetime), ApiErrorCode.BadRequest);
		}

		// The lookup is made outside the lock, and reading the reference entry also restarts its
		// sliding expiry. An unknown or expired reference token falls through to the throw below.
		if (accessTokenCache.Get(token.Value) is SessionInformation sessionInformation)
		{
			TokenInformation tokenInformation = CreateTokenInformation(tokenIssuer.CreateTransientToken(), tokenLifetime);

			using (xLock.Acquire(true, xLockTimeoutMs, false, false, nameof(CreateTransientToken)))
			{
				// The entry uses an absolute expiry and has no removal callback. Using it
				// therefore never extends it, and its expiry or revocation does not log the
				// session out.
				accessTokenCache.Set(tokenInformation.AccessToken, sessionInformation, new CacheItemPolicy
				{
					AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(tokenInformation.AccessTokenLifetime),
				});
			}

			return tokenInformation;
		}

		throw new ApiException(SR.ReferenceTokenExpiredOrUnknown, ApiErrorCode.AuthenticationFailed);
	}

	public TokenInformation CreateTransientToken(int timeToLive)
	{
		return CreateTransientToken(claimsManager.GetToken(), timeToLive);
	}

	public bool LicenseIsTrial()
	{
		// This goes through Server, so it needs a registered token and costs a keep-alive.
		// LicenseHasExpired instead reads the service client directly and needs no session.
		return Server.LicenseGetEffectiveIsLimitedTrial();
	}

	public bool LicenseHasExpired()
	{
		return !serviceClient.LicenseIsValid;
	}

	public UserInfo GetUserInformation()
	{
		SessionInformation sessionInformation = GetSessionInformation();

		// The user information is fetched on the first call and stored on the shared
		// SessionInformation. Later calls, through any token of the same session, reuse it without
		// asking the server.
		if (sessionInformation.UserInfo == null)
		{
			// Server is read once into a local so the two calls below cost one keep-alive, not
			// two.
			SessionContext server = Server;
			RalviRio.Common.Types.UserInfo userInfo = server.UserGetInfo(sessionInformation.UserName, true, true);

			sessionInformation.UserInfo = Mapper.Map<UserInfo>(userInfo);
			// Admins always get true, and for them the audit setting is never queried because of
			// the short-circuit. For other users the value follows whether message deletion is
			// audited.
			sessionInformation.UserInfo.MessageDeleteRequiresReason = sessionInformation.UserInfo.IsAdmin || server.AuditEnabled(AuditEventType.MessageDelete);
		}

		return sessionInformation.UserInfo;
	}

	public void ChangeOwnPassword(ChangePassword model)
	{
		try
		{
			Server.SessionChangePassword(model.CurrentPassword, model.NewPassword);
		}
		catch (ServerAccessDeniedException)
		{
			// Only an access-denied error is translated into an ApiException; any other error
			// propagates unchanged.
			throw new ApiException(SR.NoPrivilegeToChangeYourPassword, ApiErrorCode.NoPrivilegeToChangePassword);
		}
	}

	private static TokenInformation CreateTokenInformation(TypedValue token, int tokenLifetime)
	{
		// Both token kinds are described with the Bearer type.
		return new TokenInformation
		{
			AccessToken = token.Value,
			AccessTokenLifetime = tokenLifetime,
			TokenType = "Bearer",
		};
	}

	private SessionContext GetServiceInterface(SessionInformation sessionInformation, RemoteClientInfo remoteInfo)
	{
		SessionContext session = null;
		// The SessionContext given to the callback is captured after a keep-alive and returned to
		// the caller.
		serviceClient.SessionInvoke(remoteInfo, sessionInformation.SessionId, s =>
		{
			s.SessionKeepAlive();
			session = s;
		});
		return session;
	}

	private SessionInformation GetSessionInformation()
	{
		// A missing token, a token with a null value, and a token that has expired from the cache
		// all end in the same MissingAuthenticationToken error.
		if (claimsManager.TryGetToken(out TypedValue token) && token.Value != null && accessTokenCache.Get(token.Value) is SessionInformation sessionInformation)
		{
			return sessionInformation;
		}

		throw new ApiException(SR.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
	}

	private void CacheEntryRemovedCallback(CacheEntryRemovedArguments arguments)
	{
		// With no request available here, the logout is sent from the loopback address.
		SessionInformation sessionInformation = (SessionInformation)arguments.CacheItem.Value;
		try
		{
			serviceClient.SessionInvoke(new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0)), sessionInformation.SessionId, s => s.SessionLogout());
		}
		catch (ServerLoginFailedException)
		{
			// logged out elsewhere already
		}
		catch (Exception exception)
		{
			Logger.Exception(exception);
		}
	}

	/// <summary>
	/// The UserInfo property is the only mutable part. It is a per-session cache, and every token
	/// entry that points at this instance shares it.
	/// </summary>
	private sealed class SessionInformation
	{
		public SessionInformation(MSBinaryString sessionId, string userName)
		{
			SessionId = sessionId;
			UserName = userName;
		}

		public MSBinaryString SessionId { get; }

		public string UserName { get; }

		public UserInfo UserInfo { get; set; }
	}
}
