/// <summary>
/// Handles requests to the root page.
/// </summary>
sealed class RootRedirectHandler : HandlerBase {

	public RootRedirectHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{
	}

	protected override bool AuthenticationRequired { get { return false; } }

	public override void WrappedProcessRequest(RequestContext context)
	{
		string[] fpath = RequestContext.Current.RequestFPath;

		// There are security scanners out there which *always* look for how the server
		// reacts to a standard file like robots.txt.
		// So we process this file here instead of throwing a 404 error

		if (fpath.Length == 1 && fpath[0] == "robots.txt") {
			context.WriteResponse(200, "text/plain", "\r\nUser-agent: *\r\nDisallow: /\r\n");
			return;
		}

		context.WriteResponse302Redirect(GetRedirectUrl(context, fpath));
	}

	private string GetRedirectUrl(RequestContext context, string[] fpath) {
		if (context.RequestIsSecureConnection && fpath.Length == 0) {
			// If this is a request for the server root originating over HTTPS, forward
			// to the WebClient via a virtual directory format URI.
			int levelsToGoUp = EditionInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition ? 1 : 0;
			return GetAppRootDirectory(levelsToGoUp) + "/app/";
		} else {
			return VirtualRoot + "/main/";
		}
	}
}
