/*
 * Serves the license-expired notice without requiring authentication, returning either a 403 JSON
 * error or a 200 HTML page depending on the Accept header.
 */
using RalviRio.Common.Types;
using System.Net;

/// <summary>
/// Handler for the license expired error page.
/// </summary>
sealed class LicenseExpiredHandler : HandlerBase {

	public LicenseExpiredHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{
	}

	protected override bool AuthenticationRequired { get { return false; } }

	public override void WrappedProcessRequest(RequestContext context)
	{
		string acceptHeader = context.RequestHeaders["Accept"]?.ToLowerInvariant();
		// Matching is exact after lowercasing, so a missing header or a list like
		// "application/json, text/html" gets the HTML page.
		if (acceptHeader == "application/json" || acceptHeader == "text/json") {
			LegacyWebAccessErrorResponse response = new LegacyWebAccessErrorResponse {
				ErrorCode = 2005,
				ErrorMessage = "Your RalviRio Server license has expired. RalviRio Web Access has been deactivated.",
			};
			this.WriteJsonResponse(context, HttpStatusCode.Forbidden, response);
		} else {
			string html = GetTemplate("LicenseExpired.html");
			context.WriteResponse(200, "text/html", html);
		}
	}

}
