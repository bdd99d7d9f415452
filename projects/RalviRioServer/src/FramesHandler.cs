/// <summary>
/// Handler for main pages of web application.
/// </summary>
sealed class FramesHandler : HandlerBase {

	/// <summary>
	/// Needs a ServiceClient2 to pass to HandlerBase.
	/// </summary>
	public FramesHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{
	}

	public override void WrappedProcessRequest(RequestContext context)
	{
		// If the URL version check fails, the client is redirected to the main path under the
		// virtual root and does not get the frames page.
		if (!this.IsUrlVersionCorrect(context)) {
			context.WriteResponse302Redirect(VirtualRoot + "/main/");
			return;
		}

		string sContent = GetTemplate("Frames.html");
		context.WriteResponse(200, "text/html", sContent);
	}

}
