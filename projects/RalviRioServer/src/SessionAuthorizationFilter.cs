/*
 * Checks the caller's session before an action runs. The controller's claims manager reads a token
 * from the request, either the full or the reference token depending on
 * FullTokenRequiredAttribute, and also records the instance id or alias and the remote IP. The
 * authentication manager must then recognise the token. A failure sets a 401 response, which stops
 * the action, instead of throwing. Actions marked AllowAnonymous skip these checks.
 */
using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using RalviRio.Common.Interfaces;

/// <summary>
/// Web API filter attribute.
/// This action filter validates the request authorization state.
/// </summary>
internal sealed class SessionAuthorizationFilter : AuthorizationFilterAttribute
{
    public override void OnAuthorization(HttpActionContext actionContext)
    {
        // This runs before the AllowAnonymous test, so even anonymous actions must belong to a
        // BaseApiController.
        var controller = actionContext?.ControllerContext?.Controller as BaseApiController;

        if (controller == null)
        {
            throw new InvalidOperationException("Attribute may only be used with BaseController classes.");
        }

        if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>(true).Count > 0)
        {
            // Action is meant to be accessible regardless of the client's authentication state.
            return;
        }

        var token = actionContext.ActionDescriptor.GetCustomAttributes<FullTokenRequiredAttribute>(true).Count > 0 ?
            controller.ClaimsManager.AddToken(actionContext.Request) :
            controller.ClaimsManager.AddReferenceToken(actionContext.Request);
        // These calls come before the null-token check, so the instance and the address are
        // recorded even for requests that are then rejected.
        controller.ClaimsManager.AddCloudInstanceIdOrAlias(actionContext.Request);
        controller.ClaimsManager.AddRemoteIpAddress(actionContext.Request);

        if (token == null)
        {
            // A missing token maps to ApiErrorCode.AuthenticationFailed, while an unregistered
            // token below maps to SessionExpired. Both return 401 with the same message text; only
            // the error code differs.
            actionContext.Response = CreateAuthenticationFailedResponse(actionContext);
            return;
        }

        if (!controller.AuthenticationManager.IsRegistered(token))
        {
            actionContext.Response = CreateSessionExpiredResponse(actionContext);
        }
    }

    private static System.Net.Http.HttpResponseMessage CreateAuthenticationFailedResponse(HttpActionContext actionContext)
    {
        var error = new HttpError(RalviRio.RestApi.SR.AuthenticationFailed);
        error.Add(JsonConfig.ApiErrorKeys.ApiErrorCodeKey, ApiErrorCode.AuthenticationFailed);
        return RequestExtensions.CreateRestApiErrorResponse(actionContext.Request, System.Net.HttpStatusCode.Unauthorized, error);
    }

    private static System.Net.Http.HttpResponseMessage CreateSessionExpiredResponse(HttpActionContext actionContext)
    {
        var error = new HttpError(RalviRio.RestApi.SR.AuthenticationFailed);
        error.Add(JsonConfig.ApiErrorKeys.ApiErrorCodeKey, ApiErrorCode.SessionExpired);
        return RequestExtensions.CreateRestApiErrorResponse(actionContext.Request, System.Net.HttpStatusCode.Unauthorized, error);
    }
}
