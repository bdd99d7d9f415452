/*
 * Manages web sessions against a local archive server over RPC. Login authenticates through the
 * cloud service client, opens an RpcClient for the user and caches the new access token against
 * the user name. A dictionary keyed by user name holds one connected RpcClient per user, so all of
 * a user's tokens share it, and a new login replaces and disposes the previous one. Requests
 * resolve token to user name to RpcClient under a named reader-writer lock, and the client is
 * logged out and disposed once the user's last token is revoked. Licence state, user details and
 * password changes all go through that same client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RalviRio.Common;
using RalviRio.Common.Communication;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.RestApi.Managers.Interfaces;
using RalviRio.RestApi.Models;
using System.Net.Security;
using System.Runtime.Caching;
using System.Security.Cryptography.X509Certificates;

namespace RalviRio.RestApi.Managers
{
    public sealed class RalviRioServiceManager : ApiKeyManager, IRalviRioServiceManager, IAuthenticationManager, IValidLicenseManager, IUserInformationManager
    {
        /// <summary>
        /// Longest wait, in milliseconds, for the reader-writer lock in every method that takes it.
        /// </summary>
        private static readonly int readWriteTimeoutMs = 1000;

        #region private fields

        private readonly IClaimsManager claimsManager;
        /// <summary>
        /// Maps a token value to a user name. Several tokens may point to one user, and a token is
        /// accepted only while it is a key here.
        /// </summary>
        private readonly MemoryCache sessions = new MemoryCache(typeof(RalviRioServiceManager).Namespace);
        /// <summary>
        /// Maps a user name to the one connected RpcClient shared by all of that user's tokens. The
        /// manager owns these clients and disposes them.
        /// </summary>
        private readonly Dictionary<string, RpcClient> rpcClients = new Dictionary<string, RpcClient>();
        private readonly IConfigurationManager configuration;
        private readonly CloudServiceClient cloudServiceClient;
        private readonly NamedReaderWriterLock readerWriterLock = new NamedReaderWriterLock(typeof(RalviRioServiceManager).Name, true);

        #endregion


        public RalviRioServiceManager(IClaimsManager claimsManager, IConfigurationManager configurationManager, ITokenIssuer tokenIssuer, CloudServiceClient serviceClient)
            : base(tokenIssuer)
        {
            this.claimsManager = claimsManager;
            this.configuration = configurationManager;
            this.cloudServiceClient = serviceClient;
        }


        #region IRalviRioServiceManager Implementation

        public IRalviRioService Server
        {
            get
            {
                // GetRpcClient reads both collections, so every caller holds at least the read
                // lock while calling it.
                using (this.readerWriterLock.Acquire(false, readWriteTimeoutMs, false, false))
                {
                    return this.GetRpcClient().Intf;
                }
            }
        }

        public CloudServiceClient ServiceClient
        {
            get
            {
                return this.cloudServiceClient;
            }
        }

        #endregion

        #region IAuthenticationManager Implementation

        public TokenSet Login(LoginCredentials credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            var proxyLocalEndpoint = new ProxyEndPoint(new IPEndPoint(this.claimsManager.GetClientIpAddress(), 0));
            var currentUserName = credentials.UserName;
            var currentPassword = credentials.Password;
            // The user name is passed by reference and may be changed by the server; the returned
            // form becomes the key of the RpcClient dictionary.
            var sessionId = cloudServiceClient.AuthenticateUser(proxyLocalEndpoint, ref currentUserName, currentPassword, "DeviceName", "DeviceName", RestClient.WebClientsUserAgentString, null);
            if (!sessionId.HasValue)
            {
                throw new RestApiException(ExceptionMessages.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
            }

            // The password is passed on so the new RpcClient can authenticate with it.
            return Login(sessionId.Value, currentUserName, currentPassword);
        }

        public TokenSet Login(AuthenticationSessionInformation authenticationSessionInformation)
        {
            if (authenticationSessionInformation == null) { throw new ArgumentNullException(nameof(authenticationSessionInformation)); }

            var sessionInformation = cloudServiceClient.GetOpenIdAuthenticationSession(authenticationSessionInformation.SessionId);

            if (sessionInformation.State == AuthenticationSessionState.OpenIDAuthenticated)
            {
                // Single sign-on gives no password, so the RpcClient is created with the session
                // id only.
                return Login(sessionInformation.SessionID.Value, sessionInformation.UserName, null);
            }
            else
            {
                throw new RestApiException(ExceptionMessages.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
            }
        }

        /// <summary>
        /// Connects a new client before taking the lock, then installs it as the user's client and
        /// registers the token. If anything after connecting fails, including a lock timeout, the
        /// new client is disposed and the exception rethrown.
        /// </summary>
        private TokenSet Login(MSBinaryString sessionId, string userName, string password)
        {
            var rpcClient = this.GetRpcClient(sessionId, userName, password);
            try
            {


                using (this.readerWriterLock.Acquire(true, readWriteTimeoutMs, false, false))
                {
                    var sessionTokenSet = CreateTokenSet(accessTokenProvider.Generate(), accessTokenProvider.TokenLifetime);

                    RpcClient previousRpcClient;
                    var previousRpcClientExisted = this.rpcClients.TryGetValue(userName, out previousRpcClient);
                    // A second login by the same user replaces the client. Tokens from the earlier
                    // login still map to the user name and now resolve to the new client, while
                    // the old one is disposed.
                    this.rpcClients[userName] = rpcClient;
                    if (previousRpcClientExisted)
                    {
                        previousRpcClient.Dispose();
                    }

                    // can not dispose the rpcclient because we need it later on
                    this.sessions.Set(sessionTokenSet.AccessToken, userName, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromSeconds(sessionTokenSet.AccessTokenLifetime), UpdateCallback = this.OnRpcClientCacheRemovalCallback });

                    return sessionTokenSet;
                }
            }
            catch (Exception)
            {
                rpcClient.Dispose();
                throw;
            }
        }


        /// <summary>
        /// Removes the token under the write lock. Only when no other token still maps to the same
        /// user is the shared client taken out; it is then logged out and disposed after the lock
        /// is released, so a slow logout does not hold the lock.
        /// </summary>
        public override void Revoke(Token token)
        {
            if (token != null)
            {
                RpcClient rpcClient = null;

                using (this.readerWriterLock.Acquire(true, readWriteTimeoutMs, false, false))
                {
                    if (this.sessions.Contains(token.Value))
                    {
                        var userName = (string)this.sessions[token.Value];

                        this.sessions.Remove(token.Value);
                        // Scans every cache entry, refresh tokens included, so the client stays
                        // while any token of the user remains.
                        if (!this.sessions.Any(cache => cache.Value as string == userName))
                        {
                            // Revoke rpc client when this is the last access token to be revoked.
                            rpcClient = this.rpcClients[userName];
                            this.rpcClients.Remove(userName);
                        }
                    }
                }

                if (rpcClient != null)
                {
                    try
                    {
                        rpcClient.Intf.Logout();
                    }
                    catch (Exception)
                    {
                        // ignore all errors.
                    }

                    // Dispose runs whether or not Logout succeeded.
                    rpcClient.Dispose();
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


        public bool AuthenticatedAccessValid(Token token)
        {
            return token != null && sessions.Contains(token.Value);
        }

        public bool AuthenticatedAccessValid()
        {
            var token = claimsManager.GetAccessReference();
            return AuthenticatedAccessValid(token);
        }




        /// <summary>
        /// Checks the token type, and that the lifetime lies between the minimum and the access
        /// token lifetime. It then issues a token mapped to the same user name with an absolute
        /// expiry. Example: with an access lifetime of 3600 s, a request for 600 s gives a token
        /// that expires 600 s after issue, however often it is used.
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
                using (this.readerWriterLock.Acquire(true, readWriteTimeoutMs, false, false))
                {
                    // Checked again under the write lock, because the token may expire or be
                    // revoked between the unlocked check and acquiring the lock.
                    if (this.sessions.Contains(token.Value))
                    {
                        var newTokenSet = CreateTokenSet(accessTokenProvider.GetRefreshToken(), tokenLifetime);

                        var userName = (string)this.sessions[token.Value];

                        this.sessions.Set(newTokenSet.AccessToken, userName, new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(newTokenSet.AccessTokenLifetime), UpdateCallback = this.OnRpcClientCacheRemovalCallback });

                        return newTokenSet;
                    }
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

        public bool IsLimitedAccessEnterpriseModeEnabled()
        {
            using (this.readerWriterLock.Acquire(false, readWriteTimeoutMs, false, false))
            {
                // Missing licence information on the client is reported as a licence error rather
                // than as false.
                var licenseInfo = this.GetRpcClient().ValidLicense ?? throw new ServerLicenseException(ExceptionMessages.LicenseInformationUnavailable, ApiErrorCode.LicenseError);

                return licenseInfo.EffectiveIsLimitedTrial;
            }
        }


        public bool IsReadOnlyAccess()
        {
            bool hasRejected;
            string rawLicense;
            using (this.readerWriterLock.Acquire(false, readWriteTimeoutMs, false, false))
            {
                // Only the raw licence fetch needs the lock; parsing runs after the lock is
                // released. The rejected flag is not used.
                rawLicense = this.GetRpcClient().Intf.GetXmlLicense(out hasRejected);
            }

            try
            {
                var licenseInfo = new MSLicenseV3();
                licenseInfo.Load(rawLicense);
                // Access is read-only once the licence has an end date earlier than today's UTC
                // date. Example: ValidTo yesterday gives true, ValidTo today gives false, and no
                // ValidTo gives false.
                return licenseInfo.ValidTo != null && licenseInfo.ValidTo < DateTime.UtcNow.Date;
            }
            catch (Exception)
            {
                // Any load or parse failure becomes a licence error.
                throw new ServerLicenseException(ExceptionMessages.LicenseInformationUnavailable, ApiErrorCode.LicenseError);
            }
        }


        #endregion

        #region IUserInformationManager Implementation


        public UserInfo GetUserInformation()
        {
            RpcClient rpcClient;
            using (this.readerWriterLock.Acquire(false, readWriteTimeoutMs, false, false))
            {
                rpcClient = this.GetRpcClient();

                // Starts from the user details cached on the client. It then copies POP3 user names
                // and SMTP addresses from a fresh server query that includes disabled addresses.
                var userInfo = AutoMapper.Mapper.Map<UserInfo>(rpcClient.UserInfo);
                var userCreate = AutoMapper.Mapper.Map<UserInfo>(rpcClient.Intf.GetUserInformation(rpcClient.UserInfo.UserName, false /* only the information */, true /* including the disabled mail addresses */));
                userInfo.Pop3Usernames = userCreate.Pop3Usernames;
                userInfo.SmtpAddresses = userCreate.SmtpAddresses;
                // Admins always have to give a reason for deleting a message. For other users, the
                // server's audit setting for message deletion decides.
                userInfo.MessageDeleteRequiresReason = userInfo.IsAdmin ? true : rpcClient.Intf.IsMaintenanceDeleteReasonMandatory(AuditEventType.MessageDelete);
                return userInfo;
            }
        }



        public void ChangePassword(ChangePassword changePassword)
        {
            // Takes the write lock, because the shared client's stored password is changed below
            // and other tokens of the same user use that client.
            using (this.readerWriterLock.Acquire(true, readWriteTimeoutMs, false, false))
            {
                try
                {
                    var rpcClient = this.GetRpcClient();

                    rpcClient.Intf.ChangePassword(changePassword.CurrentPassword, changePassword.NewPassword);

                    // Update Password for further RPC connections
                    rpcClient.Password = changePassword.NewPassword;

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
        /// Resolves the caller's token to the user's RpcClient; callers hold the lock. It fails
        /// with an authentication error if the token is not in the cache or no client exists for
        /// its user.
        /// </summary>
        private RpcClient GetRpcClient()
        {
            var token = claimsManager.GetAccessReference();
            if (!this.sessions.Contains(token.Value))
            {
                throw new RestApiException(ExceptionMessages.MissingAuthenticationToken, ApiErrorCode.AuthenticationFailed);
            }

            var userName = (string)this.sessions[token.Value];
            RpcClient rpcClient;
            if (userName == null || !this.rpcClients.TryGetValue(userName, out rpcClient))
            {
                throw new RestApiException(ExceptionMessages.MissingRpcClient, ApiErrorCode.AuthenticationFailed);
            }

            return rpcClient;
        }

        private string GetMasterServerEndpoint()
        {
            // No host together with the any-port marker means no endpoint is configured, and this
            // returns an empty string. Otherwise host and port are joined with a colon, with an
            // absent host becoming empty: a null host and port 5000 give ":5000".
            if (this.configuration.FastRpcEndpointHost == null && this.configuration.FastRpcEndpointPort == NetUtilities.PortAny)
            {
                return String.Empty;
            }

            return String.Format("{0}:{1}", this.configuration.FastRpcEndpointHost ?? String.Empty, this.configuration.FastRpcEndpointPort);
        }

        /// <summary>
        /// A null or whitespace password selects the session-only constructor, which is the single
        /// sign-on path; otherwise the password is passed as well. The client is connected before
        /// it is returned, and disposed if connecting throws.
        /// </summary>
        private RpcClient GetRpcClient(MSBinaryString sessionId, string userName, string password)
        {
            RpcClient rpcClient;
            if (string.IsNullOrWhiteSpace(password))
            {
                rpcClient = new RpcClient(this.GetMasterServerEndpoint(), sessionId, userName, false, RestApiConstants.RpcClientName);
            }
            else
            {
                rpcClient = new RpcClient(this.GetMasterServerEndpoint(), sessionId, userName, password, false, 300, RestApiConstants.RpcClientName);
            }

            rpcClient.RemoteCertificateValidationCallback = OnRemoteCertificateValidationCallback;

            try
            {
                rpcClient.Connect();
            }
            catch
            {
                rpcClient.Dispose();
                throw;
            }

            return rpcClient;
        }


        /// <summary>
        /// Accepts the server certificate only when TLS reports no policy errors.
        /// </summary>
        private static bool OnRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion
    }
}
