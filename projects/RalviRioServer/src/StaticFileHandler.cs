/*
 * Serves embedded web resources without authentication. The path after the first VPath segment,
 * minus any segment that starts with "version-", is looked up under "static", with an "outlook/"
 * prefix for Outlook clients, and a missing resource gives 404. When the client accepts gzip and a
 * "$gzip" variant exists, that variant is sent with the gzip flag set.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

internal sealed class StaticFileHandler: HandlerBase
{
	public StaticFileHandler( ServiceClient2 serviceClient)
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
		var relativeResourcePath=new StringBuilder( "static");
		// For example a VPath of [x, "version-7", "css", "main.css"] becomes
		// "static/css/main.css".
		for( int i=1; i<context.RequestVPath.Length; i++)
		{
			var vPath = context.RequestVPath[i];
			if( !vPath.StartsWith("version-", StringComparison.Ordinal))
				relativeResourcePath.Append( "/"+vPath);
		}
		string fullResourcePath=((IsOutlook)?("outlook/"):(string.Empty))+relativeResourcePath;
		if( !WebResources.Exists( fullResourcePath))
		{
			context.WriteResponse404NotFound();
			return;
		}

		string finalResourcePath=fullResourcePath;
		bool isCompressed=false;
		if( context.RequestGZip && WebResources.Exists( finalResourcePath+"$gzip"))
		{
			finalResourcePath+="$gzip";
			isCompressed=true;
		}
		string contentType=null;
		// The content type comes from the uncompressed path, so the "$gzip" suffix never affects
		// it; an unlisted extension leaves it null.
		switch( FileNameHelper.SafeGetExtension( fullResourcePath))
		{
			case ".html":
				contentType="text/html";
				break;
			case ".jpg":
				contentType="image/jpeg";
				break;
			case ".png":
				contentType="image/png";
				break;
			case ".gif":
				contentType="image/gif";
				break;
			case ".js":
				contentType="text/javascript";
				break;
			case ".css":
				contentType="text/css";
				break;
			case ".txt":
				contentType="text/plain";
				break;
			case ".ico":
				contentType="image/x-icon";
				break;
		}
		// Only requests whose path carries the web version, and only for non-HTML resources, are
		// marked cacheable.
		if (context.RequestPathAndQuery.Contains(ServiceClient.WebVersion) && contentType != "text/html")
		{
			context.SetResponseCacheable();
		}
		if ( isCompressed)
		{
			context.SetResponseGZip();
		}
		context.WriteResponse
		(
			200, contentType, new MemoryStream( WebResources.Get( finalResourcePath))
		);
	}
}
