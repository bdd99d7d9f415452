/// <summary>
/// Shows the license-expired notice without requiring authentication. An Accept header that equals
/// "application/json" or "text/json" as a whole, ignoring case, gets a 403 JSON error with code
/// 2005. Any other header, including a list such as "application/json, text/plain", gets the
/// LicenseExpired.html template with status 200.
/// </summary>
internal sealed class LicenseExpiredHandler : HandlerBase {
    public LicenseExpiredHandler(ServiceClient2 serviceClient) : base(serviceClient) {
    }
    protected override bool AuthenticationRequired {
        get {
            return false;
        }
    }
    public override void WrappedProcessRequest(HttpRequestContext context) {
        string accept = context.RequestHeaders["Accept"]?.ToLowerInvariant();
        RalviRio.Common.Types.LegacyWebAccessErrorResponse response;
        if (accept == "application/json" || accept == "text/json") {
            response = new RalviRio.Common.Types.LegacyWebAccessErrorResponse(){ErrorCode = 2005, ErrorMessage = "Your RalviRio Server license has expired. RalviRio Web Access has been deactivated."};
            this.WriteJsonResponse<RalviRio.Common.Types.LegacyWebAccessErrorResponse>(context, System.Net.HttpStatusCode.Forbidden, response);
            return;
        }
        string html = GetTemplate("LicenseExpired.html");
        context.WriteResponse(200, "text/html", html);
    }
}
