/*
 * Turns exceptions raised while handling a REST API request into HTTP error responses.
 * HandleException checks the exception type in a fixed order and hands it to one handler. Each
 * handler builds an HttpError with CreateHttpError, which carries the message and a numeric API
 * error code. It then picks a status code, either directly or through MapApiErrorCode.
 * Access-denied cases for saved searches and server resources are reported as 404
 * ResourceNotFound. A failed server login also revokes the client registration held by this
 * handler.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using RalviRio.Common.Interfaces;
using RalviRio.RestApi.Services;

internal sealed class ApiExceptionHandler2 : IExceptionHandler
{
    /// <summary>
    /// Only HandleServerExceptions uses this, to revoke the registration when the server reports a
    /// failed login.
    /// </summary>
    private readonly IClientRegistration authenticationManager;

    public ApiExceptionHandler2(IClientRegistration authenticationManager)
    {
        this.authenticationManager = authenticationManager;
    }

    /// <summary>
    /// The first matching type check wins, so an exception that derives from more than one of the
    /// checked types goes to the earliest branch.
    /// </summary>
    public HttpResponseMessage HandleException(HttpRequestMessage request, System.Exception ex)
    {
        if (ex is ModelValidationException)
        {
            return HandleModelValidationFailedException(request, (ModelValidationException)ex);
        }

        if (ex is ApiException)
        {
            return HandleApiException(request, (ApiException)ex);
        }

        if (ex is UserErrorException)
        {
            return HandleUserErrorExceptions(request, (UserErrorException)ex);
        }

        if (ex is ServerException)
        {
            return this.HandleServerExceptions(request, (ServerException)ex);
        }

        // Any other exception, for example an ArgumentException, becomes a 500 whose body carries
        // GenericInternalError and the exception's own message.
        var httpError = CreateHttpError(ex, (int)ApiErrorCode.GenericInternalError);
        return RequestExtensions.CreateRestApiErrorResponse(request, HttpStatusCode.InternalServerError, httpError);
    }

    private static HttpResponseMessage HandleModelValidationFailedException(HttpRequestMessage request, ModelValidationException ex)
    {
        // The body is built from the ModelState dictionary rather than from the exception, so
        // every field error reaches the client.
        var httpError = new HttpError(ex.ModelState, true);

        // We use the same error code for all Model State Errors, as the ModelState dictionary
        // contains all of them. Clients are asked to use the dictionary.
        httpError.Add(JsonConfig.ApiErrorKeys.ApiErrorCodeKey, (int)ApiErrorCode.ModelValidationFailed);

        return RequestExtensions.CreateRestApiErrorResponse(request, HttpStatusCode.BadRequest, httpError);
    }

    /// <summary>
    /// Groups error codes by status: for example LoginDelayed gives 401 and PasswordTooShort gives
    /// 400. A code with no case here throws ArgumentOutOfRangeException from inside the handler, so
    /// each new ApiErrorCode that can reach this method needs a case.
    /// </summary>
    private static HttpStatusCode MapApiErrorCode(ApiErrorCode apiErrorCode)
    {
        switch (apiErrorCode)
        {
            // Authentication / Authorization errors
            case ApiErrorCode.AuthenticationFailed:
            case ApiErrorCode.AuthorizationFailed:
            case ApiErrorCode.AccessDenied:
            case ApiErrorCode.SessionExpired:
            case ApiErrorCode.OpenIdRedirectUrlMismatch:
            case ApiErrorCode.OpenIdDiscoveryFailed:
            case ApiErrorCode.UnlockSessionWithMfaFailed:
            case ApiErrorCode.LoginDelayed:
                return HttpStatusCode.Unauthorized;

            // Internal API Errors
            case ApiErrorCode.GenericInternalError:
            case ApiErrorCode.ArchivingNotPossible:
            case ApiErrorCode.TimeoutExpired:
            case ApiErrorCode.UnknownInstance:
            case ApiErrorCode.RequestAborted:
            case ApiErrorCode.Disconnected:
            case ApiErrorCode.Unavailable:
            case ApiErrorCode.SmtpConfigurationInvalid:
            case ApiErrorCode.InvalidArchiveStateForProcessingRetentionPolicies:
            case ApiErrorCode.SearchIndexNotFound:
            case ApiErrorCode.SearchViaIndexNeedsUpgrade:
            case ApiErrorCode.HtmlBodySanitizationFailed:
                return HttpStatusCode.InternalServerError;

            // User Errors
            case ApiErrorCode.NoPrivilegeToChangePassword:
            case ApiErrorCode.LicenseError:
            case ApiErrorCode.LicenseExpired:
            case ApiErrorCode.MessageArchivedOutsideTrial:
            case ApiErrorCode.LicenseUserLimitReached:
                return HttpStatusCode.Forbidden;

            case ApiErrorCode.GenericUserError:
            case ApiErrorCode.ModelValidationFailed:
            case ApiErrorCode.BadRequest:
            case ApiErrorCode.PasswordTooShort:
            case ApiErrorCode.PasswordTooSimple:
            case ApiErrorCode.SearchTooComplex:
            case ApiErrorCode.AdminsMustNotRevokeOwnAdminPrivilege:
            case ApiErrorCode.FolderMoveAcrossArchivesNotAllowed:
            case ApiErrorCode.AdminsMustNotDeleteThemselves:
                return HttpStatusCode.BadRequest;

            case ApiErrorCode.Conflict:
                return HttpStatusCode.Conflict;

            case ApiErrorCode.RequestCancelled:
                return HttpStatusCode.MultipleChoices;

            case ApiErrorCode.ResourceNotFound:
                return HttpStatusCode.NotFound;

            // Gives the same status as ResourceNotFound, which matches the masking done in
            // HandleApiException.
            case ApiErrorCode.SavedSearchAccessDenied:
                return HttpStatusCode.NotFound;

            case ApiErrorCode.LoginDisabledBySafeMode:
                return HttpStatusCode.ServiceUnavailable;

            default:
                throw new System.ArgumentOutOfRangeException("apiErrorCode");
        }
    }

    /// <summary>
    /// Detail output is switched off, so Message is copied from the exception explicitly. When
    /// errorCode is null, no code key is added to the body.
    /// </summary>
    private static HttpError CreateHttpError(System.Exception ex, int? errorCode = null)
    {
        bool includeErrorDetail = false;
        HttpError httpError = new HttpError(ex, includeErrorDetail);
        httpError.Message = ex.Message;

        if (errorCode.HasValue)
        {
            httpError.Add(JsonConfig.ApiErrorKeys.ApiErrorCodeKey, errorCode.Value);
        }

        if (ex is ServerException && includeErrorDetail)
        {
            httpError.Add(JsonConfig.ApiErrorKeys.ServerStackTraceKey, ((ServerException)ex).StackTrace);
        }

        // Adds the delay so a client told to wait can see how many seconds remain before it may
        // retry.
        if (ex is LoginDelayedException)
        {
            httpError.Add(JsonConfig.ApiErrorKeys.DelayedBySeconds, ((LoginDelayedException)ex).DelayedBySeconds);
        }

        return httpError;
    }

    /// <summary>
    /// A SavedSearchAccessDenied error is caught here before MapApiErrorCode is called. Every other
    /// code takes its status from the map.
    /// </summary>
    private static HttpResponseMessage HandleApiException(
        HttpRequestMessage request, ApiException ex)
    {
        var httpError = CreateHttpError(ex, (int)ex.ErrorCode);

        if (ex.ErrorCode == ApiErrorCode.SavedSearchAccessDenied)
        {
            // For security reasons we disguise this kind of error.
            httpError[JsonConfig.ApiErrorKeys.ApiErrorCodeKey] = (int)ApiErrorCode.ResourceNotFound;
            // Both the code and the message are overwritten, so the body reads exactly like a
            // ResourceNotFound error.
            httpError[JsonConfig.ApiErrorKeys.ApiErrorMessageKey] = SR.ResourceNotFound;

            return RequestExtensions.CreateRestApiErrorResponse(request, HttpStatusCode.NotFound, httpError);
        }

        return RequestExtensions.CreateRestApiErrorResponse(
            request,
            MapApiErrorCode(ex.ErrorCode),
            httpError);
    }

    /// <summary>
    /// A ServerLicenseException always gives 403, whatever its code. The three license codes go
    /// through MapApiErrorCode, which also gives 403. Every other code gives 400 without using the
    /// map, so even Conflict raised as a UserErrorException returns 400.
    /// </summary>
    private static HttpResponseMessage HandleUserErrorExceptions(
        HttpRequestMessage request, UserErrorException ex)
    {
        var httpError = CreateHttpError(ex, (int)ex.ErrorCode);

        if (ex is ServerLicenseException)
        {
            return RequestExtensions.CreateRestApiErrorResponse(
                request,
                HttpStatusCode.Forbidden,
                httpError);
        }

        switch (ex.ErrorCode)
        {
            case ApiErrorCode.LicenseError:
            case ApiErrorCode.MessageArchivedOutsideTrial:
            case ApiErrorCode.LicenseExpired:
                return RequestExtensions.CreateRestApiErrorResponse(
                    request,
                    MapApiErrorCode(ex.ErrorCode),
                    httpError);

            default:
                return RequestExtensions.CreateRestApiErrorResponse(
                    request,
                    HttpStatusCode.BadRequest,
                    httpError);
        }
    }

    /// <summary>
    /// Server exception subtypes are tested in order, and the first match decides the status.
    /// Anything unmatched is mapped by code, so an unlisted code throws from MapApiErrorCode.
    /// </summary>
    private HttpResponseMessage HandleServerExceptions(
        HttpRequestMessage request, ServerException ex)
    {
        var httpError = CreateHttpError(ex, (int)ex.ErrorCode);

        if (ex is ServerLoginFailedException)
        {
            // The registration is revoked before the 401 is built, so a failed server login also
            // drops the current client registration.
            this.authenticationManager.Revoke();
            return RequestExtensions.CreateRestApiErrorResponse(
                request,
                HttpStatusCode.Unauthorized,
                httpError);
        }

        if (ex is ServerUnavailableException)
        {
            return RequestExtensions.CreateRestApiErrorResponse(
                request,
                HttpStatusCode.ServiceUnavailable,
                httpError);
        }

        if (ex is ServerAccessDeniedException)
        {
            // For security reasons we cannot provide too much information in error cases related to access denial.
            // We will therefor mask displaying ServerAccessDeniedException as ResourceNotFound.
            // The client will check the status code.
            httpError[JsonConfig.ApiErrorKeys.ApiErrorCodeKey] = (int)ApiErrorCode.ResourceNotFound;
            // Unlike the saved-search case, only the code is replaced here and the original
            // message stays in the body.
            return RequestExtensions.CreateRestApiErrorResponse(
                request,
                HttpStatusCode.NotFound,
                httpError);
        }

        if (ex is ServerUnknownInstanceException)
        {
            // If the server does not know the instance id it was configured with there is no sense in retrying
            // the request. It will always fail. It is safe to forward this error to the client.
            return RequestExtensions.CreateRestApiErrorResponse(
                request,
                HttpStatusCode.NotFound,
                httpError);
        }

        return RequestExtensions.CreateRestApiErrorResponse(
            request,
            MapApiErrorCode((ApiErrorCode)ex.ErrorCode),
            httpError);
    }
}
