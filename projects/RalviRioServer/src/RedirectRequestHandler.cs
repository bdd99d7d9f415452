/*
 * Redirects a caller who need not be signed in to the url query parameter, but only when the
 * accompanying token validates for that exact url.
 */
using System;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Web;
using Newtonsoft.Json;

sealed class RedirectRequestHandler:RequestHandlerBase
{
	public RedirectRequestHandler(ServiceClient2 serviceClient, SessionContext service)
		: base(serviceClient, service)
	{}

	public override bool AuthorizationRequired
	{
		get { return false; }
	}

	protected override ApiResponse ProcessGetRequest(HttpRequestInfo request)
	{
		var url = StringNormalizer.Normalize(request.QueryParameters["url"]);
		var token = StringNormalizer.Normalize(request.QueryParameters["token"]);
		// Both parameters are required. Failures come back as JSON bodies with status 400 or 403
		// instead of being thrown.
		if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(token))
		{
			return ApiResponse.JsonResponse<ErrorResponse2>(400, new ErrorResponse2(SR.InvalidRequest));
		}
		if (!UrlValidator.Instance.IsUrlValid(token, url))
		{
			return ApiResponse.JsonResponse<ErrorResponse2>(403, new ErrorResponse2(SR.AccessDenied));
		}
		return new ApiResponse { HttpReturnCode = 302, RedirectTo = url };
	}
}
