/*
 * Maps access tokens to sessions on remote server instances and keeps those sessions alive. A
 * login opens a session through the web access service, either by password with optional MFA or by
 * a completed OpenID flow. RegisterClient then issues a reference token and caches the session
 * under it with sliding expiration. Transient tokens made from it share the same session object
 * but expire at a fixed time. Request handlers resolve the token from the thread's claims, look up
 * the session and build a remote proxy, while a timer sends keep-alives for listed sessions; the
 * code's writes to the cache and keep-alive list happen under xLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Threading;
using AutoMapper;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.RestApi.Managers;
using RalviRio.RestApi.Models;
using UserInfo = RalviRio.RestApi.Models.UserInfo;

// ----------------------------------------------------------------------------------------------------
#region [Class: CloudInstanceClientManager]

internal sealed class CloudInstanceClientManager : TokenManagerBase, IServerHandle, IClientRegistration, ILicenseStatus, IUserProfileService
{
	#region [Variables: Class Level]

	/// <summary>
	/// Source of the current request's token, cloud instance id and remote address, all read from
	/// the thread's ClaimsPrincipal.
	/// </summary>
	private readonly IRequestTokenProvider claimsManager;
	private readonly IWebAccessService serviceClientHost;
	private readonly IInstanceResolver serviceClientProvider;
	private readonly ILogWriter logManager;
	/// <summary>
	/// First fires after keepAliveInterval (60 s), then every keepAliveCheckInterval (5 s). It also
	/// serves as the lock object for keepAliveTimerCallBackRunning.
	/// </summary>
	private readonly Timer keepAliveTimer;

	private const int keepAliveCheckInterval = 5000;
	/// <summary>
	/// Also the delay that Touch adds to a session's due time, so each listed session is pinged
	/// about once a minute, checked every 5 s.
	/// </summary>
	private const int keepAliveInterval = 60000;
	/// <summary>
	/// Timeout in milliseconds passed to every xLock.Acquire call in this class.
	/// </summary>
	private const int xLockTimeoutMs = 1000;

	/// <summary>
	/// True while a callback is running, so an overlapping timer tick returns at once instead of
	/// sending duplicate keep-alives.
	/// </summary>
	private bool keepAliveTimerCallBackRunning;

	/// <summary>
	/// Fixed loopback client info for timer-driven keep-alives, which have no request to take an
	/// address from.
	/// </summary>
	private readonly RemoteClientInfo localhostRemoteInfo = new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));
	/// <summary>
	/// Keyed by token string. A reference token and the transient tokens made from it all point to
	/// one shared SessionInformation object.
	/// </summary>
	private readonly MemoryCache accessTokenCache = new MemoryCache("Access Token Cache");
	/// <summary>
	/// Keyed by session id, so adding the same session again overwrites its entry instead of
	/// duplicating it.
	/// </summary>
	private readonly Dictionary<MSBinaryString, SessionInformation> sessionsToKeepAliveList = new Dictionary<MSBinaryString, SessionInformation>();
	private NamedLock xLock = new NamedLock("RalviRio Rest API: RalviRioCloudInstanceClientManager", true);

	#endregion

	#region [Constructor: Default]

	public CloudInstanceClientManager(IRequestTokenProvider claimsManager, IWebAccessService serviceClientHost, IInstanceResolver serviceClientProvider, ITokenFactory tokenIssuer, ILogWriter logManager)
		: base(tokenIssuer)
	{
		this.claimsManager = claimsManager;
		this.serviceClientHost = serviceClientHost;
		this.serviceClientProvider = serviceClientProvider;
		this.logManager = logManager;

		keepAliveTimer = new Timer(KeepAliveTimerCallBack, null, keepAliveInterval, keepAliveCheckInterval);
	}

	#endregion

	#region [Properties: Service Access]

	/// <summary>
	/// Each access builds a new proxy for the current request's session and sends a keep-alive
	/// through it.
	/// </summary>
	public SessionContext Server
	{
		get
		{
			return GetServiceInterface();
		}
	}

	/// <summary>
	/// Resolved from the cloud instance id on the thread, not from the cached session.
	/// </summary>
	public ServiceClient2 ServiceClient
	{
		get
		{
			return GetServiceClientInterface();
		}
	}

	#endregion

	#region [Methods: Client Registration]

	/// <summary>
	/// A token counts as registered only while its string is still a live cache key. Expired
	/// entries have dropped out, and a null token is never registered.
	/// </summary>
	public bool IsRegistered(TypedValue token)
	{
		return token != null && accessTokenCache.Contains(token.Value);
	}

	/// <summary>
	/// Throws through GetToken when the thread carries no token.
	/// </summary>
	public bool IsRegistered()
	{
		TypedValue token = claimsManager.GetToken();

		return IsRegistered(token);
	}

	/// <summary>
	/// Password login. It resolves the instance from the thread's cloud id and logs in with the
	/// caller's remote IP. The username is passed by ref, so the name reported back and stored in
	/// the session is the one the Login call returns. A null session id means the login failed and
	/// becomes AuthenticationFailed.
	/// </summary>
	public TokenInformation RegisterClient(LoginCredentials credentials, out string sanitizedUsername, out bool mfaCodeRequired, out string mfaSecret)
	{
		if (credentials == null)
		{
			throw new ArgumentNullException(nameof(credentials));
		}

		string cloudInstanceIdOrAlias = claimsManager.GetCloudInstanceIdOrAlias();

		InstanceConfig serverInstanceConfiguration = serviceClientProvider.GetInstanceConfiguration(cloudInstanceIdOrAlias);

		RemoteClientInfo remoteInfo = new RemoteClientInfo(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));

		string userName = credentials.UserName;

		string password = credentials.Password;

		string trustedDeviceToken = credentials.TrustedDeviceToken;

		MSBinaryString? sessionId = serviceClientHost.Login(
			serverInstanceConfiguration.InstanceID,
			remoteInfo,
			ref userName,
			password,
			"en-US",
			"en-US",
			ClientType.WebAccess,
			null,
			trustedDeviceToken,
			out mfaCodeRequired,
			out mfaSecret
		);

		sanitizedUsername = userName;

		if (!sessionId.HasValue)
		{
			throw new ApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
		}

		SessionInformation sessionInformation = new SessionInformation(
			serverInstanceConfiguration.InstanceID,
			sessionId.Value,
			userName
		);

		// When more steps are required before the login has been completed, the session
		// has to be re-validated by the user, therefor we don't want to add the session
		// to the list of timed-out sessions (that we need to send KeepAlive to to keep
		// the session running)

		return RegisterClient(sessionInformation, !mfaCodeRequired);
	}

	/// <summary>
	/// OpenID login. It asks the instance for the state of an existing authentication session
	/// without creating one. Only the OpenIDAuthenticated state yields a token, registered with
	/// keep-alive enabled; every other state throws AuthenticationFailed.
	/// </summary>
	public TokenInformation RegisterClient(OpenIdState openIDState)
	{
		if (openIDState == null)
		{
			throw new ArgumentNullException(nameof(openIDState));
		}

		string cloudInstanceIdOrAlias = claimsManager.GetCloudInstanceIdOrAlias();

		InstanceConfig serverInstanceConfiguration = serviceClientProvider.GetInstanceConfiguration(cloudInstanceIdOrAlias);

		AuthenticationSessionState3 response = serviceClientHost.AuthenticationSessionState(serverInstanceConfiguration.InstanceID, openIDState.SessionId,
			createToTouchSession: false);

		if (response.State == AuthenticationSessionState2.OpenIDAuthenticated)
		{
			SessionInformation sessionInformation = new SessionInformation(
				serverInstanceConfiguration.InstanceID,
				response.SessionID.Value,
				response.UserName
			);

			return RegisterClient(sessionInformation, true);
		}

		throw new ApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
	}

	/// <summary>
	/// Issues a new reference token with the factory's TokenLifetime. The session is cached under
	/// it with a sliding expiration of that many seconds, so a keyed lookup such as the one in
	/// GetSessionInformation renews it. Example: with a lifetime of 3600, a token used every few
	/// minutes stays valid, while one left idle for an hour drops out.
	/// </summary>
	private TokenInformation RegisterClient(SessionInformation sessionInformation, bool addToKeepAlive)
	{
		TypedValue token = tokenIssuer.CreateReferenceToken();

		TokenInformation tokenInformation = CreateTokenInformation(token, tokenIssuer.TokenLifetime);

		using (xLock.Acquire(true, xLockTimeoutMs, processInputQueue: false, logRepeat: false, stackInformation: nameof(RegisterClient)))
		{
			accessTokenCache.Set(
				tokenInformation.AccessToken,
				sessionInformation,
				new CacheItemPolicy
				{
					SlidingExpiration = TimeSpan.FromSeconds(tokenInformation.AccessTokenLifetime),
					UpdateCallback = CacheEntryUpdateCallback,
				}
			);

			if (addToKeepAlive)
			{
				sessionsToKeepAliveList[sessionInformation.SessionId] = sessionInformation;
			}

			return tokenInformation;
		}
	}

	/// <summary>
	/// Works on the session cached for the current token at password login and sends the caller's
	/// remote IP with the MFA code. The trusted device token is whatever the unlock call hands
	/// back.
	/// </summary>
	public bool UnlockSessionWithMFACode(string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
	{
		SessionInformation sessionInformation = GetSessionInformation();

		RemoteClientInfo clientInformation = new RemoteClientInfo(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));

		bool result = serviceClientHost.UnlockSessionWithMfaCode(
			sessionInformation.InstanceId,
			clientInformation,
			sessionInformation.SessionId,
			mfaCode,
			requestTrustedDeviceToken,
			out trustedDeviceToken
		);

		if (result == true)
		{
			// Session is unlocked now, add the session to the list of timed-out sessions which we need to keep
			// running on the Server Device (via a KeepAlive message)
			using (xLock.Acquire(true, xLockTimeoutMs, processInputQueue: false, logRepeat: false, stackInformation: nameof(UnlockSessionWithMFACode)))
			{
				sessionsToKeepAliveList[sessionInformation.SessionId] = sessionInformation;
			}
		}

		return result;
	}

	/// <summary>
	/// For a cached reference token, it first logs the remote session out; a login failure there is
	/// ignored and any other error is logged. The cache entry is removed in every case. A transient
	/// token is only dropped from the cache, so the shared session and its other tokens stay
	/// intact. An unknown or null token does nothing.
	/// </summary>
	public override void Revoke(TypedValue token)
	{
		if (token == null)
		{
			return;
		}

		using (xLock.Acquire(true, xLockTimeoutMs, processInputQueue: false, logRepeat: false, stackInformation: nameof(Revoke)))
		{
			if (accessTokenCache.Contains(token.Value))
			{
				SessionInformation sessionInformation = (SessionInformation)accessTokenCache[token.Value];

				RemoteClientInfo remoteInfo = new RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 0));

				try
				{
					if (token.Type == TokenKind.ReferenceToken)
					{
						// Uses a loopback client address instead of the caller's. Building the
						// proxy also sends a keep-alive just before the logout.
						SessionContext server = GetServiceInterface(sessionInformation, remoteInfo);

						server.SessionLogout();
					}
				}
				catch (ServerLoginFailedException)
				{
				}
				catch (Exception exception)
				{
					// Removal from cache while logout fails
					logManager.ExceptionInContext(GetType().Name, exception, nameof(Revoke), 177);
				}

				accessTokenCache.Remove(token.Value);

				if (token.Type == TokenKind.ReferenceToken)
				{
					// Once more ... better safe than sorry
					sessionsToKeepAliveList.Remove(sessionInformation.SessionId);
				}
			}
		}
	}

	/// <summary>
	/// Revokes the token found on the thread; no token means no action.
	/// </summary>
	public void Revoke()
	{
		if (claimsManager.TryGetToken(out TypedValue token))
		{
			Revoke(token);
		}
	}

	/// <summary>
	/// Derives a transient token for the same session. The source must be a reference token still
	/// in the cache, and the lifetime must lie between MinLifeTime and the factory's TokenLifetime
	/// inclusive. The new entry uses absolute expiration and is not added to keep-alive. Example:
	/// with limits 60 and 3600, 30 is too short, 7200 too long, and 600 creates a token that
	/// expires after ten minutes however often it is used.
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

		if (accessTokenCache.Contains(token.Value))
		{
			SessionInformation sessionInformation = (SessionInformation)accessTokenCache[token.Value];

			TypedValue transientToken = tokenIssuer.CreateTransientToken();

			TokenInformation tokenInformation = CreateTokenInformation(transientToken, tokenLifetime);

			using (xLock.Acquire(true, xLockTimeoutMs, processInputQueue: false, logRepeat: false, stackInformation: nameof(CreateTransientToken)))
			{
				accessTokenCache.Set(
					tokenInformation.AccessToken,
					sessionInformation,
					new CacheItemPolicy
					{
						AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(tokenInformation.AccessTokenLifetime),
						UpdateCallback = CacheEntryUpdateCallback,
					}
				);

				return tokenInformation;
			}
		}

		throw new ApiException(SR.ReferenceTokenExpiredOrUnknown, ApiErrorCode.AuthenticationFailed);
	}

	/// <summary>
	/// Uses the token on the current thread as the source reference token.
	/// </summary>
	public TokenInformation CreateTransientToken(int timeToLive)
	{
		TypedValue token = claimsManager.GetToken();

		return CreateTransientToken(token, timeToLive);
	}
	#endregion

	#region [Methods: Licensing]

	/// <summary>
	/// Both licence checks report a non-trial, unexpired licence unconditionally.
	/// </summary>
	public bool LicenseIsTrial()
	{
		return false;
	}

	public bool LicenseHasExpired()
	{
		return false;
	}
	#endregion

	#region [Methods: User Profile]

	/// <summary>
	/// Fetches the user's profile from the server once per session and stores it on the shared
	/// SessionInformation, so every token of that session reuses it. Each Server access builds a
	/// fresh proxy. A first call therefore sends one keep-alive, or two when the user is not an
	/// admin and the audit check runs.
	/// </summary>
	public UserInfo GetUserInformation()
	{
		SessionInformation tokenInformation = GetSessionInformation();

		if (tokenInformation.UserInfo == null)
		{
			RalviRio.Common.Types.UserInfo userInfo = Server.UserGetInfo(tokenInformation.UserName, true, true);

			tokenInformation.UserInfo = Mapper.Map<UserInfo>(userInfo);

			// Workaround until RalviRio 10.1 when either MessageDeleteRequiresReason will be settable, or MessageDelete audit event will be added to UserGetInfo result.
			tokenInformation.UserInfo.MessageDeleteRequiresReason = tokenInformation.UserInfo.IsAdmin || Server.AuditEnabled(AuditEventType.MessageDelete);
		}

		return tokenInformation.UserInfo;
	}

	/// <summary>
	/// Changes the session user's password through a fresh proxy. An access-denied response becomes
	/// an ApiException with its own error code.
	/// </summary>
	public void ChangeOwnPassword(ChangePassword model)
	{
		string username = GetSessionInformation().UserName;
		SessionContext server = Server;

		using (xLock.Acquire(false, xLockTimeoutMs, false, false, nameof(ChangeOwnPassword)))
		{
			try
			{
				server.SessionChangePassword(model.CurrentPassword, model.NewPassword);
			}
			catch (ServerAccessDeniedException)
			{
				throw new ApiException(SR.NoPrivilegeToChangeYourPassword, ApiErrorCode.NoPrivilegeToChangePassword);
			}
		}
	}
	#endregion

	#region [Helpers: KeepAlive and Logout]
	/// <summary>
	/// Builds the proxy for the current request. It checks the token is cached, looks up its
	/// session, which repeats the check under the lock, and passes the caller's remote IP.
	/// </summary>
	private SessionContext GetServiceInterface()
	{
		TypedValue accessToken = claimsManager.GetToken();

		if (!IsRegistered(accessToken))
		{
			throw new ApiException(SR.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
		}

		SessionInformation sessionInformation = GetSessionInformation();

		RemoteClientInfo remoteInfo = new RemoteClientInfo(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));

		return GetServiceInterface(sessionInformation, remoteInfo);
	}

	/// <summary>
	/// Creates a new RemoteStorageClient for the session's instance and session id on every call,
	/// and sends a keep-alive before returning its proxy.
	/// </summary>
	private SessionContext GetServiceInterface(SessionInformation sessionInformation, RemoteClientInfo remoteInfo)
	{
		InstanceConfig serverInstanceConfiguration = serviceClientProvider.GetInstanceConfiguration(sessionInformation.InstanceId);

		RemoteStorageClient serverServiceClient = new RemoteStorageClient(
			serviceClientProvider.GetInstanceHost(serverInstanceConfiguration.InstanceID),
			serverInstanceConfiguration.InstanceID,
			remoteInfo,
			sessionInformation.SessionId
		);

		serverServiceClient.Proxy.SessionKeepAlive();

		return serverServiceClient.Proxy;
	}

	private ServiceClient2 GetServiceClientInterface()
	{
		string cloudInstanceIdOrAlias = claimsManager.GetCloudInstanceIdOrAlias();

		return serviceClientProvider.GetServiceClient(cloudInstanceIdOrAlias);
	}

	/// <summary>
	/// Throws AuthenticationFailed when the token is absent from the cache. The cached object is
	/// returned by reference, so changes such as a filled UserInfo are seen by later requests.
	/// </summary>
	private SessionInformation GetSessionInformation()
	{
		TypedValue token = claimsManager.GetToken();

		using (xLock.Acquire(false, xLockTimeoutMs, false, false, nameof(GetSessionInformation)))
		{
			if (!IsRegistered(token))
			{
				throw new ApiException(SR.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
			}

			SessionInformation sessionInformation = (SessionInformation)accessTokenCache[token.Value];

			return sessionInformation;
		}
	}

	/// <summary>
	/// Runs on a timer thread. Checking and setting the flag under the timer lock makes overlapping
	/// ticks skip, and the finally clears it even if a keep-alive throws. Due sessions are copied
	/// out under xLock so the remote calls run without holding it. Example: a session touched at
	/// time t becomes due at t plus 60 s and is pinged on the first tick after that.
	/// </summary>
	private void KeepAliveTimerCallBack(object state)
	{
		lock (keepAliveTimer)
		{
			if (keepAliveTimerCallBackRunning)
			{
				return;
			}

			keepAliveTimerCallBackRunning = true;
		}

		try
		{
			SessionInformation[] keepAliveList;
			using (xLock.Acquire(false, xLockTimeoutMs, false, false, nameof(KeepAliveTimerCallBack)))
			{
				DateTime now = DateTime.UtcNow;
				keepAliveList = sessionsToKeepAliveList.Where(x => x.Value.KeepAliveDate < now).Select(x => x.Value).ToArray();
			}
			foreach (SessionInformation session in keepAliveList)
			{
				try
				{
					KeepAlive(session);
				}
				catch (ServerUnknownInstanceException)
				{
					// The instance no longer exists. Most likely it has been deleted in the meantime.
					// Cleaning up by removing this session.
					logManager.Info($"Failed to send keep-alive for session. Instance {session.InstanceId} no longer exists.");
					using (xLock.Acquire(true, xLockTimeoutMs, false, false, nameof(KeepAliveTimerCallBack)))
					{
						sessionsToKeepAliveList.Remove(session.SessionId);
					}
				}
			}
		}
		finally
		{
			lock (keepAliveTimer)
			{
				keepAliveTimerCallBackRunning = false;
			}
		}
	}

	/// <summary>
	/// Touches the session before sending, so even a failed keep-alive postpones the next one by a
	/// full interval. Login failures are ignored and other errors from the send are logged, and the
	/// session stays listed either way. Errors from resolving the instance or building the client
	/// lie outside the try and reach the timer callback, where an unknown instance removes the
	/// session.
	/// </summary>
	private void KeepAlive(SessionInformation session)
	{
		InstanceConfig serverInstanceConfiguration = serviceClientProvider.GetInstanceConfiguration(session.InstanceId);

		RemoteStorageClient serverServiceClient = new RemoteStorageClient(
			serviceClientProvider.GetInstanceHost(serverInstanceConfiguration.InstanceID),
			serverInstanceConfiguration.InstanceID,
			localhostRemoteInfo,
			session.SessionId
		);

		try
		{
			session.Touch();

			serverServiceClient.Proxy.SessionKeepAlive();
		}
		catch (ServerLoginFailedException)
		{
			// User possibly logged out elsewhere so keep alive fails. Not a problem. We are logged out here.
		}
		catch (Exception exception)
		{
			logManager.ExceptionInContext(GetType().Name, exception, nameof(KeepAlive), 382);
		}
	}
	#endregion

	#region [Class: SessionInformation]

	/// <summary>
	/// Per-login state shared by every token of one session. It holds the instance, the session id,
	/// the username returned at login, a lazily filled profile, and the time after which the next
	/// keep-alive is due.
	/// </summary>
	private class SessionInformation
	{
		#region [Variables: Class Level]
		private readonly string instanceId;
		private MSBinaryString sessionId;
		private readonly string userName;
		private UserInfo userInfo;
		private DateTime keepAliveDate;
		#endregion

		#region [Constructor: Default]

		public SessionInformation(string instanceId, MSBinaryString sessionId, string userName)
		{
			this.instanceId = instanceId;
			SessionId = sessionId;
			this.userName = userName;
			Touch();
		}

		#endregion

		#region [Properties: Public]

		public string InstanceId
		{
			get
			{
				return instanceId;
			}
		}

		public MSBinaryString SessionId
		{
			get
			{
				return sessionId;
			}
			set
			{
				sessionId = value;
			}
		}

		public string UserName
		{
			get
			{
				return userName;
			}
		}

		public UserInfo UserInfo
		{
			get
			{
				return userInfo;
			}
			set
			{
				userInfo = value;
			}
		}

		public DateTime KeepAliveDate
		{
			get
			{
				return keepAliveDate;
			}
			private set
			{
				keepAliveDate = value;
			}
		}

		#endregion

		#region [Methods: Public]

		/// <summary>
		/// Sets the due time to the current UTC time plus keepAliveInterval. Called once at
		/// creation and again before each keep-alive.
		/// </summary>
		public void Touch()
		{
			KeepAliveDate = DateTime.UtcNow.AddMilliseconds(keepAliveInterval);
		}

		#endregion
	}

	#endregion
}

#endregion
