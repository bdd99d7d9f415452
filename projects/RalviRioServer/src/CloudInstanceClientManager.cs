/*
 * Manages REST API clients of cloud instances. A login, either with credentials or through a
 * completed OpenID flow, opens a server session, wraps it in a SessionInformation and stores it in
 * accessTokenCache under a newly issued reference token and in sessionsToKeepAliveList. Transient
 * tokens derived from a reference token map to the same SessionInformation object. Request-time
 * members resolve the caller's token through claimsManager, look up the session and build a server
 * proxy bound to its session id. A timer pings every tracked session about once a minute until
 * Revoke of its reference token logs it out and drops it.
 */
using AutoMapper;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.RestApi.Managers;
using RalviRio.RestApi.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Caching;
using System.Threading;
using UserInfo = RalviRio.RestApi.Models.UserInfo;

internal sealed class CloudInstanceClientManager : TokenManagerBase, IClientRegistration, ITokenRevocation, IServiceAccess, ILicenseStatus
{
    /// <summary>
    /// Per-login state shared by every token that points at the same server session; UserInfo stays
    /// null until GetUserInformation fills it.
    /// </summary>
    private class SessionInformation
    {
        private readonly string instanceId;
        private MSBinaryString sessionId;
        private readonly string userName;
        private UserInfo userInfo;
        /// <summary>
        /// UTC time after which the timer callback sends the next keep-alive for this session.
        /// </summary>
        private DateTime keepAliveDate;

        public SessionInformation(string instanceId, MSBinaryString sessionId, string userName)
        {
            this.instanceId = instanceId;
            this.SessionId = sessionId;
            this.userName = userName;

            // A fresh session starts with a full interval, so it is not pinged until
            // keepAliveInterval has passed.
            Touch();
        }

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

        /// <summary>
        /// Moves the next due time keepAliveInterval ahead: a touch at time T makes the session due
        /// again only after T + 60 s.
        /// </summary>
        public void Touch()
        {
            KeepAliveDate = DateTime.UtcNow.AddMilliseconds(keepAliveInterval);
        }
    }

    /// <summary>
    /// Milliseconds between timer ticks, so a due session is pinged up to this long after its
    /// KeepAliveDate.
    /// </summary>
    private const int keepAliveCheckInterval = 5000;
    /// <summary>
    /// Milliseconds a session waits between keep-alives; also used as the timer's initial delay.
    /// </summary>
    private const int keepAliveInterval = 60000;
    private const string UserAgent = "Web Access";
    /// <summary>
    /// Milliseconds passed as the timeout to every xLock.Acquire call.
    /// </summary>
    private const int xLockTimeout = 1000;

    private readonly IClaimsManager claimsManager;
    private readonly IServiceClientHost serviceClientHost;
    private readonly IServiceClientProvider serviceClientProvider;
    private readonly ILogManager logManager;
    private readonly System.Threading.Timer keepAliveTimer;
    /// <summary>
    /// Identity used for keep-alives from the timer, which run outside any request and so have no
    /// caller address.
    /// </summary>
    private readonly ClientIdentity localhostRemoteInfo = new ClientIdentity(new IPEndPoint(IPAddress.Loopback, 0));
    /// <summary>
    /// Maps access token values to SessionInformation; each entry expires by the policy set when it
    /// was added.
    /// </summary>
    private readonly MemoryCache accessTokenCache = new MemoryCache("Access Token Cache");
    /// <summary>
    /// Sessions the timer keeps alive, keyed by server session id, so there is one entry per
    /// session however many tokens point at it.
    /// </summary>
    private readonly Dictionary<MSBinaryString, SessionInformation> sessionsToKeepAliveList = new Dictionary<MSBinaryString, SessionInformation>();
    private NamedLock xLock = new NamedLock("RalviRio Rest API: RalviRioCloudInstanceClientManager", true);
    /// <summary>
    /// Stops timer callbacks from overlapping; read and written only under lock on keepAliveTimer.
    /// </summary>
    private bool keepAliveTimerCallBackRunning;

    public CloudInstanceClientManager(IClaimsManager claimsManager, IServiceClientHost serviceClientHost, IServiceClientProvider serviceClientProvider, ITokenIssuer tokenIssuer, ILogManager logManager)
        : base(tokenIssuer)
    {
        this.claimsManager = claimsManager;
        this.serviceClientHost = serviceClientHost;
        this.serviceClientProvider = serviceClientProvider;
        this.logManager = logManager;

        // First tick after keepAliveInterval, then one every keepAliveCheckInterval.
        keepAliveTimer = new Timer(KeepAliveTimerCallBack, null, keepAliveInterval, keepAliveCheckInterval);
    }

    /// <summary>
    /// Each read builds a new proxy for the current request's session and sends a keep-alive;
    /// throws RestApiException when the token is not registered.
    /// </summary>
    public IServerProxy Server
    {
        get
        {
            return GetServiceInterface();
        }
    }

    /// <summary>
    /// Resolved from the request's cloud instance id or alias, not from the session.
    /// </summary>
    public ServiceClient2 ServiceClient
    {
        get
        {
            return GetServiceClientInterface();
        }
    }

    /// <summary>
    /// True only while the token's value is still an unexpired entry in accessTokenCache.
    /// </summary>
    public bool IsRegistered(AccessToken token)
    {
        return token != null && accessTokenCache.Contains(token.Value);
    }

    public bool IsRegistered()
    {
        var accessToken = claimsManager.GetToken();
        return IsRegistered(accessToken);
    }

    public TokenInformation RegisterClient(LoginCredentials credentials)
    {
        if (credentials == null)
        {
            throw new ArgumentNullException(nameof(credentials));
        }

        // The instance comes from the request's claims, so the login applies to the instance the
        // request was routed to.
        string instanceIdOrAlias = claimsManager.GetCloudInstanceIdOrAlias();
        InstanceConfig instance = serviceClientProvider.GetInstanceConfiguration(instanceIdOrAlias);
        // The caller's IP address from the claims; port 0 because only the address is passed on.
        ClientIdentity receiverRemoteInfo = new ClientIdentity(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));

        string userName = credentials.UserName;
        // userName is passed by ref, so the session stores the name as Login leaves it, which can
        // differ from what the client sent.
        var sessionId = serviceClientHost.Login(instance.InstanceID, receiverRemoteInfo, ref userName, credentials.Password, "en-US", "en-US", UserAgent, null);

        // A session id without a value means the server refused the credentials.
        if (!sessionId.HasValue)
        {
            throw new RestApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
        }

        SessionInformation sessionInformation = new SessionInformation(instance.InstanceID, sessionId.Value, userName);

        return RegisterClient(sessionInformation);
    }

    public TokenInformation RegisterClient(OpenIDState openIDState)
    {
        if (openIDState == null)
        {
            throw new ArgumentNullException(nameof(openIDState));
        }

        string instanceIdOrAlias = claimsManager.GetCloudInstanceIdOrAlias();
        InstanceConfig instance = serviceClientProvider.GetInstanceConfiguration(instanceIdOrAlias);

        // Only a state reported as OpenIDAuthenticated yields a session; any other state fails
        // authentication.
        var openIDAuthResult = serviceClientHost.AuthenticationSessionState(instance.InstanceID, openIDState.SessionId);
        if (openIDAuthResult.State == AuthenticationState.OpenIDAuthenticated)
        {
            SessionInformation sessionInformation = new SessionInformation(instance.InstanceID, openIDAuthResult.SessionID.Value, openIDAuthResult.UserName);

            return RegisterClient(sessionInformation);
        }
        else
        {
            throw new RestApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
        }
    }

    /// <summary>
    /// Shared tail of both public logins: issues a reference token, then registers the session in
    /// the cache and in the keep-alive list within one locked step.
    /// </summary>
    private TokenInformation RegisterClient(SessionInformation sessionInformation)
    {
        var referenceToken = tokenIssuer.CreateReferenceToken();
        var tokenInformation = CreateTokenInformation(referenceToken, tokenIssuer.TokenLifetime);

        using (xLock.Acquire(true, xLockTimeout, false, false, nameof(RegisterClient)))
        {
            // Sliding expiration: the entry lives as long as it is read again within
            // AccessTokenLifetime seconds.
            accessTokenCache.Set(tokenInformation.AccessToken, sessionInformation, new CacheItemPolicy
            {
                SlidingExpiration = TimeSpan.FromSeconds(tokenInformation.AccessTokenLifetime),
                UpdateCallback = CacheEntryUpdateCallback
            });

            // The indexer replaces an existing entry with the same session id instead of throwing.
            sessionsToKeepAliveList[sessionInformation.SessionId] = sessionInformation;

            return tokenInformation;
        }
    }

    /// <summary>
    /// Revoking a reference token logs out its server session and stops its keep-alives. Revoking a
    /// transient token only drops that token's cache entry and leaves the shared session running. A
    /// null, unknown or already expired token is ignored.
    /// </summary>
    public override void Revoke(AccessToken token)
    {
        if (token != null)
        {
            using (xLock.Acquire(true, xLockTimeout, false, false, nameof(Revoke)))
            {
                if (accessTokenCache.Contains(token.Value))
                {
                    SessionInformation sessionInformation = (SessionInformation)accessTokenCache[token.Value];
                    ClientIdentity receiverRemoteInfo = new ClientIdentity(new IPEndPoint(IPAddress.Loopback, 0));

                    // Logout errors don't stop the revocation: a ServerLoginFailedException is
                    // ignored, any other exception is logged, and the cache entry is removed
                    // either way.
                    try
                    {
                        if (token.Type == TokenType.ReferenceToken)
                        {
                            GetServiceInterface(sessionInformation, receiverRemoteInfo).SessionLogout();
                        }
                    }
                    catch (ServerLoginFailedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        logManager.ExceptionInContext(GetType().Name, ex, nameof(Revoke), lineNumber: 161);
                    }

                    accessTokenCache.Remove(token.Value);
                    if (token.Type == TokenType.ReferenceToken)
                    {
                        sessionsToKeepAliveList.Remove(sessionInformation.SessionId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when the current principal carries no token.
    /// </summary>
    public void Revoke()
    {
        if (claimsManager.TryGetToken(out var token))
        {
            Revoke(token);
        }
    }

    /// <summary>
    /// Derives a short-lived token bound to the same session as the given reference token. The
    /// lifetime in seconds must lie between Constants.TokenLifetimeLimits.MinLifeTime and
    /// tokenIssuer.TokenLifetime, both inclusive.
    /// </summary>
    public TokenInformation CreateTransientToken(AccessToken token, int tokenLifetime)
    {
        if (token == null)
        {
            throw new ArgumentNullException(nameof(token));
        }

        if (token.Type != TokenType.ReferenceToken)
        {
            throw new RestApiException(SR.ReferenceTokenExpected, ApiErrorCode.AuthenticationFailed);
        }
        if (tokenLifetime < Constants.TokenLifetimeLimits.MinLifeTime)
        {
            throw new RestApiException(SR.TokenLifeTimeTooShort(Constants.TokenLifetimeLimits.MinLifeTime), ApiErrorCode.BadRequest);
        }
        if (tokenLifetime > tokenIssuer.TokenLifetime)
        {
            throw new RestApiException(SR.TokenLifeTimeTooLong(tokenIssuer.TokenLifetime), ApiErrorCode.BadRequest);
        }

        if (accessTokenCache.Contains(token.Value))
        {
            var sessionInformation = (SessionInformation)accessTokenCache[token.Value];
            var transientAccessInformation = CreateTokenInformation(tokenIssuer.CreateTransientToken(), tokenLifetime);

            using (xLock.Acquire(true, xLockTimeout, false, false, nameof(CreateTransientToken)))
            {
                // Absolute expiration: unlike a reference token, use does not extend it, so with
                // tokenLifetime 300 the entry is gone 300 seconds after this call.
                accessTokenCache.Set(transientAccessInformation.AccessToken, sessionInformation, new CacheItemPolicy
                {
                    AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(transientAccessInformation.AccessTokenLifetime),
                    UpdateCallback = CacheEntryUpdateCallback
                });

                return transientAccessInformation;
            }
        }
        else
        {
            // Also reached when the reference token has already expired from the cache.
            throw new RestApiException(SR.ReferenceTokenExpiredOrUnknown, ApiErrorCode.AuthenticationFailed);
        }
    }

    public TokenInformation CreateTransientToken(int timeToLive)
    {
        var token = claimsManager.GetToken();
        return CreateTransientToken(token, timeToLive);
    }

    public bool LicenseIsTrial()
    {
        return false;
    }

    public bool LicenseHasExpired()
    {
        return false;
    }

    /// <summary>
    /// Fetches the user once per session and caches the mapped result on the shared
    /// SessionInformation, so all tokens of one session see the same object.
    /// MessageDeleteRequiresReason becomes true for admins or when MessageDelete auditing is
    /// enabled. Each Server read here builds its own proxy.
    /// </summary>
    public UserInfo GetUserInformation()
    {
        var sessionInformation = GetSessionInformation();
        if (sessionInformation.UserInfo == null)
        {
            var userInfo = Server.UserGetInfo(sessionInformation.UserName, true, true);
            sessionInformation.UserInfo = Mapper.Map<UserInfo>(userInfo);
            sessionInformation.UserInfo.MessageDeleteRequiresReason = sessionInformation.UserInfo.IsAdmin || Server.AuditEnabled(AuditEventType.MessageDelete);
        }
        return sessionInformation.UserInfo;
    }

    public void ChangeOwnPassword(ChangePassword model)
    {
        var userName = GetSessionInformation().UserName;
        // The proxy is obtained before the lock is taken, so registration errors surface without
        // holding xLock.
        var server = Server;

        using (xLock.Acquire(false, xLockTimeout, false, false, nameof(ChangeOwnPassword)))
        {
            try
            {
                server.SessionChangePassword(model.CurrentPassword, model.NewPassword);
            }
            catch (ServerAccessDeniedException)
            {
                throw new RestApiException(SR.NoPrivilegeToChangeYourPassword, ApiErrorCode.NoPrivilegeToChangePassword);
            }
        }
    }

    /// <summary>
    /// Checks the current request's token, resolves its session and binds a proxy to the caller's
    /// IP address.
    /// </summary>
    private IServerProxy GetServiceInterface()
    {
        AccessToken token = claimsManager.GetToken();

        if (!IsRegistered(token))
        {
            throw new RestApiException(SR.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
        }

        SessionInformation sessionInformation = GetSessionInformation();

        ClientIdentity receiverRemoteInfo = new ClientIdentity(new IPEndPoint(claimsManager.GetRemoteIpAddress(), 0));

        return GetServiceInterface(sessionInformation, receiverRemoteInfo);
    }

    private IServerProxy GetServiceInterface(SessionInformation sessionInformation, ClientIdentity remoteInfo)
    {
        // The instance is looked up from the session's stored id, so the proxy targets the host of
        // the session's own instance.
        InstanceConfig instance = serviceClientProvider.GetInstanceConfiguration(sessionInformation.InstanceId);

        var client = new ServiceProxyClient(serviceClientProvider.GetInstanceHost(instance.InstanceID), instance.InstanceID, remoteInfo, sessionInformation.SessionId);
        // Every proxy handed out first sends SessionKeepAlive for its session.
        client.Proxy.SessionKeepAlive();
        return client.Proxy;
    }

    private ServiceClient2 GetServiceClientInterface()
    {
        var instanceIdOrAlias = claimsManager.GetCloudInstanceIdOrAlias();
        return serviceClientProvider.GetServiceClient(instanceIdOrAlias);
    }

    /// <summary>
    /// Reads the cache under xLock; throws RestApiException with MissingAuthenticationToken when
    /// the token is not in the cache.
    /// </summary>
    private SessionInformation GetSessionInformation()
    {
        var accessToken = claimsManager.GetToken();

        using (xLock.Acquire(false, xLockTimeout, false, false, nameof(GetSessionInformation)))
        {
            if (!IsRegistered(accessToken))
            {
                throw new RestApiException(SR.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
            }

            return (SessionInformation)accessTokenCache[accessToken.Value];
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread at each tick, and returns at once if the previous tick is still
    /// running. Due sessions are copied under xLock and pinged only after the lock is released, so
    /// slow server calls don't hold up registration or revocation.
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
            SessionInformation[] sessionsToKeepAlive;

            using (xLock.Acquire(false, xLockTimeout, false, false, nameof(KeepAliveTimerCallBack)))
            {
                var now = DateTime.UtcNow;

                sessionsToKeepAlive = sessionsToKeepAliveList.
                    Where(x => x.Value.KeepAliveDate < now).
                    Select(x => x.Value).ToArray();
            }

            foreach (var sessionInformation in sessionsToKeepAlive)
            {
                KeepAlive(sessionInformation);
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
    /// Touches first, so a failing session waits a full interval before the next try instead of
    /// being retried every tick. A ServerLoginFailedException is ignored, other errors are logged,
    /// and the session stays in the list in both cases.
    /// </summary>
    private void KeepAlive(SessionInformation session)
    {
        try
        {
            session.Touch();
            InstanceConfig instance = serviceClientProvider.GetInstanceConfiguration(session.InstanceId);
            ServiceProxyClient serviceInterfaceClient = new ServiceProxyClient(serviceClientProvider.GetInstanceHost(instance.InstanceID), instance.InstanceID, localhostRemoteInfo, session.SessionId);
            serviceInterfaceClient.Proxy.SessionKeepAlive();
        }
        catch (ServerLoginFailedException)
        {
        }
        catch (Exception ex)
        {
            logManager.ExceptionInContext(GetType().Name, ex, nameof(KeepAlive), lineNumber: 355);
        }
    }
}
