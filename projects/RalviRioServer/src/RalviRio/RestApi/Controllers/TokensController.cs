/*
 * Handles the caller's own session token and account under the tokens prefix. It revokes the
 * token, keeps the session alive, issues a transient token, returns user information, changes the
 * password and unlocks the session with an MFA code. Token work goes to the base class's
 * ClaimsManager and AuthenticationManager, and account work goes to the injected user profile
 * service. Revoke and KeepAlive build their 204 reply directly, while the other actions go through
 * CreateHttpResponse.
 */
using System.Web.Http;
using System.Net.Http;
using System.Net;

using RalviRio.RestApi.Models;
using RalviRio.Common.Interfaces;

namespace RalviRio.RestApi.Controllers
{
    [RoutePrefix("tokens")]
    internal sealed class TokensController : BaseApiController
    {
        private readonly IUserProfileService userInformationManager;

        protected override string ControllerName => "TokensController";

        public TokensController(
            IUserProfileService userInformationManager,
            ILogWriter logManager,
            IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager,
            IClientRegistration authenticationManager)
            : base(logManager, exceptionHandlingService, claimsManager, authenticationManager)
        {
            this.userInformationManager = userInformationManager;
        }

        [HttpPost]
        [Route("revoke")]
        [FullTokenRequired]
        public HttpResponseMessage Revoke(HttpRequestMessage request)
        {
            // The token is read from ClaimsManager, not from the request body or query, and is
            // passed straight to Revoke. The reply is then a bare 204.
            var token = ClaimsManager.GetToken();
            AuthenticationManager.Revoke(token);

            return request.CreateResponse(HttpStatusCode.NoContent);
        }

        [HttpPost]
        [Route("keepalive")]
        public HttpResponseMessage KeepAlive(HttpRequestMessage request)
        {
            // Does no work and calls no service. It only replies 204 with no body.
            return request.CreateResponse(HttpStatusCode.NoContent);
        }

        [HttpGet]
        [Route("transient")]
        public HttpResponseMessage GetTransientToken(HttpRequestMessage request, [FromUri] int tokenLifetime)
        {
            // The caller's current token is read before the delegate runs and is the basis for the
            // new transient token. The token's lifetime comes from the query.
            var token = ClaimsManager.GetToken();

            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            AuthenticationManager.CreateTransientToken(token, tokenLifetime));
        }

        [HttpGet]
        [Route("user")]
        public HttpResponseMessage GetUserInformation(HttpRequestMessage request)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            userInformationManager.GetUserInformation());
        }

        [HttpPost]
        [Route("changepassword")]
        public HttpResponseMessage ChangePassword(HttpRequestMessage request, [FromBody] ChangePassword model)
        {
            // The model goes unchanged to ChangeOwnPassword, and success is 204 with no body.
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () =>
            {
                userInformationManager.ChangeOwnPassword(model);
            });
        }

        [HttpPost]
        [Route("mfaunlock")]
        public HttpResponseMessage UnlockSessionWithMFACode(HttpRequestMessage request, MFACodeRequest mfaCodeRequest)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            {
                // The trusted-device token from the out parameter is returned only when the code
                // is accepted. A rejected code throws an ApiException with the
                // UnlockSessionWithMfaFailed error code instead of answering 200.
                if (AuthenticationManager.UnlockSessionWithMFACode(mfaCodeRequest.Code, mfaCodeRequest.RequestTrustedDeviceToken, out string trustedDeviceToken))
                {
                    return new MFACodeResponse() { TrustedDeviceToken = trustedDeviceToken };
                }
                throw new ApiException(SR.MfaCodeInvalid, ApiErrorCode.UnlockSessionWithMfaFailed);
            });
        }
    }
}
