/*
 * Answers requests without authentication: a lone robots.txt path gets a plain-text file that
 * disallows every crawler, and any other path is redirected with 302 to the application root plus
 * "/app/".
 */
using RalviRio.Common;
using RalviRio.Common.Types;

internal sealed class RootRedirectHandler: HandlerBase
{
	public RootRedirectHandler( ServiceClient2 serviceClient)
		: base( serviceClient) {}

	protected override bool AuthenticationRequired
	{
		get
		{
			return false;
		}
	}

	public override void WrappedProcessRequest( HttpRequestContext context)
	{
		string[] fpath=HttpRequestContext.Current.RequestFPath;

		// http://www.robotstxt.org/norobots-rfc.txt
		if( (fpath.Length==1) && (fpath[0]=="robots.txt"))
		{
			context.WriteResponse( 200, "text/plain", "\r\nUser-agent: *\r\nDisallow: /\r\n");
			return;
		}

		// The edition check is passed on as 1 or 0 to choose the root directory.
		int isSPE=(ProductInfo.ProductType==ProductType.ServiceProviderEdition)?(1):(0);
		string redirectTarget=GetAppRootDirectory( isSPE)+"/app/";
		context.WriteResponse302Redirect( redirectTarget);
	}
}
