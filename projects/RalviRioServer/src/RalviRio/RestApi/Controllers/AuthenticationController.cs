/*
 * REST endpoints that start and finish a login. The main route asks the server to create an
 * authentication session and answers by its type: an internal session, an OpenID Connect redirect
 * with an encoded state, or an error. The internal route registers the client from login
 * credentials and returns an MFA QR image and a display code when a secret comes back. The OIDC
 * route turns a decoded state into a registered session, and the polling route reports that
 * state's progress. Each action first stores the cloud instance and remote IP on the claims
 * manager, which later calls in the same action read back.
 */
using AutoMapper;
using RalviRio.Common.Interfaces;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.RestApi.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace RalviRio.RestApi.Controllers
{
    /// <summary>
    /// Derives from ApiController, not BaseApiController, so each action logs and converts its own
    /// exceptions instead of using CreateHttpResponse.
    /// </summary>
    internal sealed class AuthenticationController : ApiController
    {
        private readonly IExceptionHandler exceptionHandlingService;

        private readonly IClientRegistration authenticationManager;
        /// <summary>
        /// Its ServiceClient creates sessions, answers state polls and supplies the web branding
        /// name for the MFA label.
        /// </summary>
        private readonly IServerHandle ralviRioServiceManager;
        private readonly IRequestTokenProvider claimsManager;
        private readonly ILogWriter logManager;

        public AuthenticationController(ILogWriter logManager, IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager, IClientRegistration authenticationManager, IServerHandle ralviRioServiceManager)
        {
            this.logManager = logManager;
            this.exceptionHandlingService = exceptionHandlingService;
            this.authenticationManager = authenticationManager;
            this.ralviRioServiceManager = ralviRioServiceManager;
            this.claimsManager = claimsManager;
        }

        /// <summary>
        /// Passed to the log writer with each caught exception.
        /// </summary>
        protected string ControllerName
        {
            get {
                return nameof(AuthenticationController);
            }
        }

        [HttpPost]
        [Route("authenticate")]
        public HttpResponseMessage Authenticate(HttpRequestMessage request, Credentials credentials)
        {
            // Passed to ExceptionInContext as the line value together with funcName, since this
            // action logs by hand rather than through caller attributes.
            const int nLine = 105;
            const string funcName = nameof(Authenticate);

            try
            {
                // Throwing here, rather than returning, sends invalid input through the catch
                // below, so it is logged and shaped by the exception handler.
                if (!this.ModelState.IsValid)
                {
                    throw new ModelValidationException(SR.InvalidLoginCredentials, this.ModelState);
                }
                // Must run before GetRemoteIpAddress below, which reads what AddRemoteIpAddress
                // stored.
                this.claimsManager.AddCloudInstanceIdOrAlias(request);
                this.claimsManager.AddRemoteIpAddress(request);

                var remoteIpAddress = this.claimsManager.GetRemoteIpAddress();
                // A RestApi context yields RestAPI. Otherwise the Server product yields
                // RalviRioOutlookApp and any other product WhitelabelOutlookApp, so a non-REST
                // login on another product sends the user agent "WhitelabelOutlookApp" followed by
                // the app version.
                var defaultUserAgent = credentials.AuthenticationSessionContext == AuthenticationSessionContextEnum.RestApi
                    ? ClientType.RestAPI
                    : (ProductInfo.ProductType == ProductType.Server
                        ? ClientType.RalviRioOutlookApp
                        : ClientType.WhitelabelOutlookApp);

                // The remote IP is sent as MachineName, and both cultures come from the configured
                // default culture, not from the client.
                var authenticationSessionCreateRequest = new AuthenticationSessionRequest
                {
                    ClientCulture = JsonConfig.CultureSettings.DefaultCulture.Name,
                    ClientUICulture = JsonConfig.CultureSettings.DefaultCulture.Name,
                    ClientVersion = MSEnv.AppVersion,
                    MachineName = remoteIpAddress.ToString(),
                    SessionContext = Mapper.Map<AuthenticationContext>(credentials.AuthenticationSessionContext),
                    UserAgent = $"{defaultUserAgent} {MSEnv.AppVersion}",
                    Username = credentials.UserName,
                    WebAppRedirectUrl = credentials.WebAppRedirectUrl
                };

                // Only the client's address is known here, so the endpoint is built with port 0.
                var authenticationSessionCreateResponse = this.ralviRioServiceManager.ServiceClient.AuthenticationSessionCreate(
                        new RemoteClientInfo(new IPEndPoint(remoteIpAddress, 0)), authenticationSessionCreateRequest);

                switch (authenticationSessionCreateResponse.AuthenticationType)
                {
                    case AuthenticationType2.Internal:
                        return request.CreateResponse(HttpStatusCode.OK, AuthenticationSession.Internal());

                    case AuthenticationType2.OpenIDConnect:
                        // The redirect URL the client gave must have the same host as the one the
                        // server will redirect to; a mismatch fails the login before any redirect
                        // is returned.
                        if (!CompareRedirectUrls(credentials.WebAppRedirectUrl, authenticationSessionCreateResponse.OpenIDRedirectUrl))
                        {
                            throw new ApiException(SR.AuthenticationFailed, ApiErrorCode.OpenIdRedirectUrlMismatch);
                        }

                        // REST clients get the redirect URL without a state. Other clients get the
                        // encoded OpenID state, which they later send to authenticate/oidc and
                        // authenticate/polloidcstate.
                        if (credentials.AuthenticationSessionContext == AuthenticationSessionContextEnum.RestApi)
                        {
                            return request.CreateResponse(HttpStatusCode.OK, AuthenticationSession.OpenIDConnect(authenticationSessionCreateResponse.OpenIDRedirectUrl, default(string)));
                        }
                        return request.CreateResponse(HttpStatusCode.OK, AuthenticationSession.OpenIDConnect(authenticationSessionCreateResponse.OpenIDRedirectUrl, authenticationSessionCreateResponse.OpenIDState.Encode()));

                    default:
                        // A ServerException from the server keeps its error code, cast straight to
                        // ApiErrorCode. Any other outcome, including a null LoginException,
                        // becomes the generic AuthenticationFailed code.
                        if (authenticationSessionCreateResponse.LoginException != null && authenticationSessionCreateResponse.LoginException is ServerException serverException)
                        {
                            throw new ApiException(SR.AuthenticationFailed, (ApiErrorCode)serverException.ErrorCode, serverException);
                        }
                        throw new ApiException(SR.AuthenticationFailed, ApiErrorCode.AuthenticationFailed);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception, then lets the exception handler build the error response, so
                // validation, API and server failures share one path.
                this.logManager.ExceptionInContext(ControllerName, ex, funcName, nLine);
                return this.exceptionHandlingService.HandleException(request, ex);
            }
        }

        [HttpPost]
        [Route("authenticate/internal")]
        public HttpResponseMessage Authenticate(HttpRequestMessage request, LoginCredentials credentials)
        {
            const int nLine = 148;
            const string funcName = nameof(Authenticate);

            try
            {
                if (!this.ModelState.IsValid)
                {
                    throw new ModelValidationException(SR.InvalidLoginCredentials, this.ModelState);
                }
                this.claimsManager.AddCloudInstanceIdOrAlias(request);
                this.claimsManager.AddRemoteIpAddress(request);

                bool mfaRequired;
                string userName;
                string mfaSecret;
                // Returns the session state and, through out parameters, the resolved user name,
                // whether MFA is required and an MFA secret, which may be null.
                var sessionState = this.authenticationManager.RegisterClient(credentials, out userName, out mfaRequired, out mfaSecret);

                string mfaQrImageAsBase64 = null;
                // The QR image and display code are only produced when a secret was returned,
                // which lets a client enrol an authenticator; otherwise both stay null.
                if (mfaSecret != null)
                {
                    string sessionHost;
                    // Chooses the account label shown in the authenticator app. Service Provider
                    // Edition uses the branded web name, or a fixed product name when the branding
                    // is missing, plus " - " and the instance ID or alias. Other products use
                    // "RalviRio Server - " and the host of the request URL.
                    if (ProductInfo.ProductType == ProductType.ServiceProviderEdition)
                    {
                        var instanceId = claimsManager.GetCloudInstanceIdOrAlias();
                        var htmlValidationDomain = ralviRioServiceManager.ServiceClient?.WebBranding?.WebName ?? "RalviRio Service Provider Edition";
                        sessionHost = htmlValidationDomain + " - " + instanceId;
                    }
                    else
                    {
                        var host = request.RequestUri.Host;
                        sessionHost = $"RalviRio Server - {host}";
                    }
                    mfaQrImageAsBase64 = QrCodeHelper.CreateQRImageAsBase64(userName, mfaSecret, sessionHost);
                }

                // The same secret in a form meant for manual entry, or null when no secret was
                // returned.
                string mfaCode = mfaSecret != null ? QrCodeHelper.ToDisplayString(mfaSecret) : null;

                var response = new MfaTokenResult(sessionState, mfaRequired, mfaCode, mfaQrImageAsBase64);
                return request.CreateResponse(HttpStatusCode.OK, response);
            }
            catch (Exception ex)
            {
                this.logManager.ExceptionInContext(ControllerName, ex, funcName, nLine);
                return this.exceptionHandlingService.HandleException(request, ex);
            }
        }

        [HttpPost]
        [Route("authenticate/oidc")]
        public HttpResponseMessage Authenticate(HttpRequestMessage request, OpenIDCredentials credentials)
        {
            const int nLine = 175;
            const string funcName = nameof(Authenticate);

            try
            {
                if (!this.ModelState.IsValid)
                {
                    throw new ModelValidationException(SR.InvalidLoginCredentials, this.ModelState);
                }
                // Decoding happens inside the try, so a malformed state is logged and returned as
                // a handled error.
                var openIdState = OpenIdState.Decode(credentials.OpenIDState);

                this.claimsManager.AddCloudInstanceIdOrAlias(request);
                this.claimsManager.AddRemoteIpAddress(request);

                // The decoded state alone identifies the session; no password or MFA data is
                // involved.
                var sessionState = this.authenticationManager.RegisterClient(openIdState);
                // A session that comes from OpenID Connect never reports MFA as required here and
                // carries no code or image.
                var response = new MfaTokenResult(sessionState, false, null, null);
                return request.CreateResponse(HttpStatusCode.OK, response);
            }
            catch (Exception ex)
            {
                this.logManager.ExceptionInContext(ControllerName, ex, funcName, nLine);
                return this.exceptionHandlingService.HandleException(request, ex);
            }
        }

        [HttpPost]
        [Route("authenticate/polloidcstate")]
        public HttpResponseMessage PollState(HttpRequestMessage request, [FromBody]OpenIDStatePolling pollBody)
        {
            // The client sends back the encoded state it received from the main authenticate
            // route; only its SessionId is used below.
            var openIdState = OpenIdState.Decode(pollBody.OpenIDState);

            this.claimsManager.AddCloudInstanceIdOrAlias(request);
            this.claimsManager.AddRemoteIpAddress(request);

            try
            {
                AuthenticationSessionState3 authenticationSessionStateResponse = this.ralviRioServiceManager.ServiceClient.AuthenticationSessionState(
                    openIdState.SessionId, true);
                var state = new Models.AuthenticationSessionStateResponse
                {
                    OpenIDError = authenticationSessionStateResponse.OpenIDError,
                    State = Mapper.Map<AuthenticationSessionStateEnum>(authenticationSessionStateResponse.State),
                };
                return request.CreateResponse(HttpStatusCode.OK, state);
            }
            catch (Exception ex)
            {
                // Unlike the other actions, failures here are not logged or passed to the
                // exception handler; the client gets a 400 with the exception message.
                return request.CreateErrorResponse(HttpStatusCode.BadRequest, ex.Message);
            }
        }

        /// <summary>
        /// Both arguments are parsed as URIs, so a relative or empty URL throws, and the main
        /// route's catch handles it.
        /// </summary>
        private static bool CompareRedirectUrls(string credentialsWebAppRedirectUrl, string createResponseOpenIDRedirectUrl)
        {
            var redirectUri = new Uri(credentialsWebAppRedirectUrl);
            var openIdRedirectUri = new Uri(createResponseOpenIDRedirectUrl);

            // Only the host component is compared, ignoring case. Two URLs that differ in scheme,
            // port, path or query but name the same host count as matching.
            return Uri.Compare(redirectUri, openIdRedirectUri, UriComponents.Host, UriFormat.SafeUnescaped, StringComparison.InvariantCultureIgnoreCase) == 0;
        }
    }
}
