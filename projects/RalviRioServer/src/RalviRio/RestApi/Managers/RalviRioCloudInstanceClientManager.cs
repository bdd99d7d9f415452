/*
 * Keeps web sessions for hosted instances. A password or single sign-on login yields a server
 * session id, which is wrapped in a SessionInformation and stored in an in-memory cache under a
 * newly issued access token, and also in a dictionary keyed by server session id. Later requests
 * take the caller's token from the claims, resolve it to that session, and build a fresh, pinged
 * service proxy bound to the session's instance, session id and client address. A timer walks the
 * dictionary and pings every session not refreshed within the last minute, so the server does not
 * log it out. Refresh tokens map to the same session object, and one named reader-writer lock
 * guards both collections.
 */
using RalviRio.Common;
using RalviRio.Common.Communication;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.RestApi.Managers.Interfaces;
using RalviRio.RestApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RalviRio;
using System.Runtime.Caching;
using System.Threading;
using RalviRio.Common.Interfaces.CloudInstanceManagement;

namespace RalviRio.RestApi.Managers
{
    public sealed class RalviRioCloudInstanceClientManager : ApiKeyManager, IRalviRioServiceManager, IAuthenticationManager, IValidLicenseManager, IUserInformationManager
    {
        #region private fields

        private readonly IClaimsManager claimsManager;
        private readonly IServiceClientHost serviceClientHost;
        private readonly IServiceClientProvider serviceClientProvider;
        private readonly ILogManager logManager;
        /// <summary>
        /// Fixed loopback endpoint with port 0. Only the keep-alive pings use it, because they run
        /// outside any request and so have no client address.
        /// </summary>
        private readonly ProxyEndPoint proxyLocalEndPoint = new ProxyEndPoint(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// Maps an access or refresh token value to its SessionInformation. A token is accepted
        /// only while its value is a key here, and each entry expires by the policy set when the
        /// token is issued.
        /// </summary>
        private readonly MemoryCache sessions = new MemoryCache(typeof(RalviRioCloudInstanceClientManager).Namespace);
        /// <summary>
        /// Indexes sessions by server session id for the keep-alive pass. Entries are added only at
        /// login and removed only when a reference token is revoked.
        /// </summary>
        private readonly Dictionary<MSBinaryString, SessionInformation> sessionsBySessionId = new Dictionary<MSBinaryString, SessionInformation>();
        private readonly Timer keepAliveTimer;
        /// <summary>
        /// Set while a keep-alive pass runs. A tick that arrives before the previous pass finishes
        /// then returns at once instead of pinging the same sessions again.
        /// </summary>
        private bool isKeepAliveRunning;
        private readonly NamedReaderWriterLock sync = new NamedReaderWriterLock(typeof(RalviRioCloudInstanceClientManager).Name, true);
        #endregion





        public RalviRioCloudInstanceClientManager(IClaimsManager claimsManager, IServiceClientHost serviceClientHost, IServiceClientProvider serviceClientProvider, ITokenIssuer tokenIssuer, ILogManager logManager)
            : base(tokenIssuer)
        {
            this.claimsManager = claimsManager;
            this.serviceClientHost = serviceClientHost;
            this.serviceClientProvider = serviceClientProvider;
            this.logManager = logManager;
            // The first tick comes after 60000 ms, then one every 5000 ms. Combined with the
            // 60-second offset in UpdateKeepAliveDate, each session is pinged about once a minute,
            // within five seconds of falling due.
            this.keepAliveTimer = new Timer(OnKeepAlive, null, 60000, 5000);
        }




        #region IRalviRioServiceManager Implementation

        public IRalviRioService Server
        {
            get
            {
                return GetServiceClient();
            }
        }

        public RalviRio.Common.Communication.CloudServiceClient ServiceClient
        {
            get
            {
                return GetCloudServiceClient();
            }
        }

        public bool AuthenticatedAccessValid(Token token)
        {
            // Expiry or revocation ends access with no other state to clear, because only cache
            // membership is checked.
            return token != null && sessions.Contains(token.Value);
        }

        public bool AuthenticatedAccessValid()
        {
            var token = claimsManager.GetAccessReference();
            return AuthenticatedAccessValid(token);
        }

        #endregion

        #region IAuthenticationManager Implementation

        public TokenSet Login(LoginCredentials credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            // The instance comes from the caller's claims, not from the credentials, so the user
            // name is checked against the instance the request was routed to.
            var instanceId = this.claimsManager.GetTotemInstanceClaimValue();
            var instance = this.serviceClientProvider.GetServiceClientInfo(instanceId);

            var proxyLocalEndpoint = new ProxyEndPoint(new IPEndPoint(this.claimsManager.GetClientIpAddress(), 0));
            var currentUserName = credentials.UserName;
            var currentPassword = credentials.Password;
            // The user name is passed by reference and may come back changed by the server; the
            // session keeps that returned form. A null session id means the credentials were
            // rejected.
            var sessionId = serviceClientHost.AuthenticateUser(instance.InstanceID, proxyLocalEndpoint, ref currentUserName, currentPassword, "DeviceName", "DeviceName", RestClient.WebClientsUserAgentString, null);
            if (!sessionId.HasValue)
            {
                throw new RestApiException(ExceptionMessages.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
            }

            var sessionInformation = new SessionInformation(instance.InstanceID, sessionId.Value, currentUserName);
            return Login(sessionInformation);
        }

        public TokenSet Login(AuthenticationSessionInformation authenticationSessionInformation)
        {
            if (authenticationSessionInformation == null) { throw new ArgumentNullException(nameof(authenticationSessionInformation)); }

            var instanceId = this.claimsManager.GetTotemInstanceClaimValue();
            var instance = this.serviceClientProvider.GetServiceClientInfo(instanceId);

            var sessionInformation = this.serviceClientHost.GetOpenIdAuthenticationSession(instance.InstanceID, authenticationSessionInformation.SessionId);

            // A single sign-on session becomes a web session only when the instance reports it as
            // OpenID-authenticated. Any other state is treated as a failed login.
            if (sessionInformation.State == AuthenticationSessionState.OpenIDAuthenticated)
            {
                var session = new SessionInformation(instance.InstanceID, sessionInformation.SessionID.Value, sessionInformation.UserName);
                return Login(session);
            }
            else
            {
                throw new RestApiException(ExceptionMessages.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
            }
        }

        /// <summary>
        /// Issues a new access token for an already authenticated server session. It registers the
        /// session in both collections under the write lock, waiting at most 1000 ms for that lock.
        /// </summary>
        private TokenSet Login(SessionInformation session)
        {
            var sessionToken = accessTokenProvider.Generate();
            var sessionTokenSet = CreateTokenSet(sessionToken, accessTokenProvider.TokenLifetime);

            using (this.sync.Acquire(true, 1000, false, false))
            {
                // Uses sliding expiration, so the token expires only after a full token lifetime
                // passes without the entry being accessed through the cache.
                this.sessions.Set(sessionTokenSet.AccessToken, session, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromSeconds(sessionTokenSet.AccessTokenLifetime), UpdateCallback = this.OnRpcClientCacheRemovalCallback });

                // This is what enrols the session in the keep-alive pass. A session already present
                // under the same server session id is replaced.
                this.sessionsBySessionId[session.SessionId] = session;

                return sessionTokenSet;
            }
        }

        /// <summary>
        /// Only a reference token ends the server session: it sends Logout and drops the keep-alive
        /// entry. Any other token type only loses its own cache entry, and the shared session and
        /// its other tokens stay in place.
        /// </summary>
        public override void Revoke(Token token)
        {
            if (token != null)
            {
                using (this.sync.Acquire(true, 1000, false, false))
                {
                    if (this.sessions.Contains(token.Value))
                    {
                        var session = (SessionInformation)this.sessions[token.Value];

                        var proxyLocalEndpoint = new ProxyEndPoint(new IPEndPoint(IPAddress.Loopback, 0));
                        try
                        {
                            if (token.Type == TokenType.Reference)
                            {
                                // fire and forget API key logout
                                this.GetServiceClient(session, proxyLocalEndpoint).Logout();
                            }
                        }
                        catch (ServerLoginFailedException)
                        {
                            // Ignore all login failures when logging out.
                        }
                        catch (Exception ex)
                        {
                            // Other logout errors are logged, and the token is still removed
                            // below.
                            this.logManager.LogError(GetType().Name, ex);
                        }

                        this.sessions.Remove(token.Value);
                        if (token.Type == TokenType.Reference)
                        {
                            this.sessionsBySessionId.Remove(session.SessionId);
                        }
                    }
                }
            }
        }


        public void Revoke()
        {
            if (this.claimsManager.TryGetAccessReference(out var token))
            {
                this.Revoke(token);
            }
        }


        /// <summary>
        /// Issues a token for the same session after two checks: the argument must be a reference
        /// token, and the lifetime must lie between the minimum and the access token lifetime.
        /// Example: with an access lifetime of 3600 s, a request for 300 s gives a token that
        /// expires 300 s after issue, however often it is used, because its policy is absolute
        /// rather than sliding.
        /// </summary>
        public TokenSet GetRefreshToken(Token token, int tokenLifetime)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (token.Type != TokenType.Reference)
            {
                throw new RestApiException(ExceptionMessages.ReferenceTokenExpected, ApiErrorCode.AuthenticationFailed);
            }

            if (tokenLifetime < SignInCore.MinimumApiTokenRefreshLifetimeSeconds)
            {
                throw new RestApiException(ExceptionMessages.ApiTokenRefreshLifetimeTooShort(SignInCore.MinimumApiTokenRefreshLifetimeSeconds), ApiErrorCode.BadRequest);
            }

            if (tokenLifetime > accessTokenProvider.TokenLifetime)
            {
                throw new RestApiException(ExceptionMessages.ApiTokenRefreshLifetimeExceedsOverallLifetime(accessTokenProvider.TokenLifetime), ApiErrorCode.BadRequest);
            }

            if (this.sessions.Contains(token.Value))
            {
                // The session is looked up from the access reference in the current claims, not
                // from the token argument.
                var session = GetAccessTokenSession();

                var newTokenSet = CreateTokenSet(accessTokenProvider.GetRefreshToken(), tokenLifetime);

                using (this.sync.Acquire(true, 1000, false, false))
                {
                    // The new token value maps to the same SessionInformation object, so it shares
                    // the cached user details and the keep-alive with the access token.
                    this.sessions.Set(newTokenSet.AccessToken, session, new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(newTokenSet.AccessTokenLifetime), UpdateCallback = this.OnRpcClientCacheRemovalCallback });

                    return newTokenSet;
                }
            }

            throw new RestApiException(ExceptionMessages.ReferenceTokenExpiredOrUnknown, ApiErrorCode.AuthenticationFailed);
        }


        public TokenSet GetRefreshToken(int tokenLifetimeSec)
        {
            var token = claimsManager.GetAccessReference();

            return GetRefreshToken(token, tokenLifetimeSec);
        }



        #endregion

        #region IValidLicenseManager Implementation

        /// <summary>
        /// Hosted instances are never reported as running in limited enterprise mode here.
        /// </summary>
        public bool IsLimitedAccessEnterpriseModeEnabled()
        {
            return false;
        }


        /// <summary>
        /// Always false: this manager never treats a hosted session as read-only.
        /// </summary>
        public bool IsReadOnlyAccess()
        {
            return false;
        }


        #endregion

        #region IUserInformationManager Implementation


        /// <summary>
        /// Loads user details once per session and caches them on the SessionInformation. Later
        /// calls, including those made through refresh tokens for the same session, return that
        /// cached object.
        /// </summary>
        public UserInfo GetUserInformation()
        {
            var sessionInformation = this.GetAccessTokenSession();

            if (sessionInformation.UserInfo == null)
            {
                var userInformation = Server.GetUserInformation(sessionInformation.UserName, true, true);
                sessionInformation.UserInfo = AutoMapper.Mapper.Map<UserInfo>(userInformation);
                // Admins always have to give a reason for deleting a message. For other users, the
                // instance's audit setting for message deletion decides.
                sessionInformation.UserInfo.MessageDeleteRequiresReason = sessionInformation.UserInfo.IsAdmin ? true : Server.IsMaintenanceDeleteReasonMandatory(AuditEventType.MessageDelete);
            }

            return sessionInformation.UserInfo;
        }



        public void ChangePassword(ChangePassword changePassword)
        {
            var userName = GetAccessTokenSession().UserName;
            // Each read of Server validates the token and builds and pings a fresh proxy for this
            // session.
            var rpcClient = Server;
            using (this.sync.Acquire(false, 1000, false, false))
            {
                try
                {
                    rpcClient.ChangePassword(changePassword.CurrentPassword, changePassword.NewPassword);
                    return;
                }
                catch (ServerAccessDeniedException)
                {
                    throw new RestApiException(ExceptionMessages.NoPrivilegeToChangeYourPassword, ApiErrorCode.NoPrivilegeToChangePassword);
                }
            }
        }



        #endregion

        #region private methods

        /// <summary>
        /// Each call checks the caller's token, then builds a new proxy bound to the session's
        /// instance and the client's IP address. Nothing is cached between calls.
        /// </summary>
        private IRalviRioService GetServiceClient()
        {
            var token = claimsManager.GetAccessReference();

            if (!AuthenticatedAccessValid(token))
            {
                throw new RestApiException(ExceptionMessages.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
            }

            var session = this.GetAccessTokenSession();

            var proxyLocalEndpoint = new ProxyEndPoint(new IPEndPoint(claimsManager.GetClientIpAddress(), 0));

            return this.GetServiceClient(session, proxyLocalEndpoint);
        }


        private IRalviRioService GetServiceClient(SessionInformation session, ProxyEndPoint proxyLocalEndpoint)
        {
            var instance = serviceClientProvider.GetServiceClientInfo(session.InstanceId);

            var amsProxy = new RalviRioServiceClient(serviceClientProvider.GetRpcContractManager(instance.InstanceID), instance.InstanceID, proxyLocalEndpoint, session.SessionId);
            // The ping makes a dead or unreachable session fail here, before the proxy reaches the
            // caller; its exceptions propagate.
            amsProxy.Proxy.Ping();
            return amsProxy.Proxy;
        }


        /// <summary>
        /// Unlike Server, this needs no token: it picks the client by the instance claim alone.
        /// </summary>
        private CloudServiceClient GetCloudServiceClient()
        {
            var instanceId = this.claimsManager.GetTotemInstanceClaimValue();
            return this.serviceClientProvider.GetCloudServiceClient(instanceId);
        }


        /// <summary>
        /// Returns the session for the caller's current token under the read lock. It throws an
        /// authentication failure if the token is missing, expired or revoked.
        /// </summary>
        private SessionInformation GetAccessTokenSession()
        {
            var sessionToken = this.claimsManager.GetAccessReference();

            using (this.sync.Acquire(false, 1000, false, false))
            {
                if (!AuthenticatedAccessValid(sessionToken))
                {
                    throw new RestApiException(ExceptionMessages.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
                }

                return (SessionInformation)sessions[sessionToken.Value];
            }
        }


        /// <summary>
        /// Timer callback, run on a thread-pool thread. It copies the due sessions under the read
        /// lock, then pings them outside it, so slow pings do not block logins and revocations.
        /// </summary>
        private void OnKeepAlive(object state)
        {
            lock (this.keepAliveTimer)
            {
                if (this.isKeepAliveRunning)
                {
                    return;
                }

                this.isKeepAliveRunning = true;
            }
            try
            {
                SessionInformation[] sessionsSinceLastKeepAlive;
                using (this.sync.Acquire(false, 1000, false, false))
                {
                    var lastKeepAlive = DateTime.UtcNow;
                    // A session is due once its KeepAliveDate, set 60 s ahead at each refresh, is
                    // earlier than now. Example: a session created at t=0 s has a date of t=60 s.
                    // A tick at t=60 s skips it, and a tick at t=62 s picks it up and moves the
                    // date to t=122 s.
                    sessionsSinceLastKeepAlive = this.sessionsBySessionId.Where(kvp => kvp.Value.KeepAliveDate < lastKeepAlive).Select(kvp => kvp.Value).ToArray();
                }

                foreach (var session in sessionsSinceLastKeepAlive)
                {
                    this.KeepAlive(session);
                }
            }
            finally
            {
                lock (this.keepAliveTimer)
                {
                    this.isKeepAliveRunning = false;
                }
            }
        }


        /// <summary>
        /// Pings one session through a new client that uses the fixed loopback endpoint and the
        /// session's own instance and session id.
        /// </summary>
        private void KeepAlive(SessionInformation session)
        {
            try
            {
                // Refresh session to prevent automatic logout of session.
                session.UpdateKeepAliveDate();
                var instance = this.serviceClientProvider.GetServiceClientInfo(session.InstanceId);
                var amsProxy = new RalviRioServiceClient(serviceClientProvider.GetRpcContractManager(instance.InstanceID), instance.InstanceID, proxyLocalEndPoint, session.SessionId);
                // The due date moves forward before the ping, so a failed ping is not retried
                // until the next minute.
                amsProxy.Proxy.Ping();
            }
            catch (ServerLoginFailedException)
            {
                // Ignore all login failures when sending KeepAlive messages.
            }
            catch (Exception ex)
            {
                this.logManager.LogError(GetType().Name, ex);
            }
        }


        /// <summary>
        /// Per-login state shared by the access token and any refresh tokens issued from it. It
        /// holds the owning instance, the server session id, the user name as returned by the
        /// server, the lazily loaded user details and the time the next keep-alive is due.
        /// </summary>
        private sealed class SessionInformation
        {
            private readonly string instanceId;
            private MSBinaryString sessionId;
            private readonly string userName;
            private UserInfo userInfo;
            private DateTime keepAliveDate;

            public SessionInformation(string instanceId, MSBinaryString sessionId, string userName)
            {
                this.instanceId = instanceId;
                this.SessionId = sessionId;
                this.userName = userName;
                this.UpdateKeepAliveDate();
            }

            public string InstanceId
            {
                get
                {
                    return this.instanceId;
                }
            }

            public MSBinaryString SessionId
            {
                get
                {
                    return this.sessionId;
                }
                set
                {
                    this.sessionId = value;
                }
            }

            public string UserName
            {
                get
                {
                    return this.userName;
                }
            }

            public UserInfo UserInfo
            {
                get
                {
                    return this.userInfo;
                }
                set
                {
                    this.userInfo = value;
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

            public void UpdateKeepAliveDate()
            {
                // The next ping falls due 60 s from now; OnKeepAlive pings sessions whose due time
                // has passed.
                this.KeepAliveDate = DateTime.UtcNow.AddMilliseconds(60000);
            }
        }
        #endregion
    }
}
