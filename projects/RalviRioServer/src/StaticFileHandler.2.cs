/*
 * Serves embedded static resources without authentication. The resource path is built from every
 * request segment after the first, under "static". Segments starting with "version-" are dropped,
 * and "outlook/" is prefixed for Outlook clients. A "$gzip" variant is preferred when the client
 * accepts gzip. Non-HTML responses are marked cacheable only when the request URL contains the web
 * version.
 */
using System.Text;

using RalviRio.Common;

internal sealed class StaticFileHandler : HandlerBase
{
    public StaticFileHandler(ServiceClient2 serviceClient) : base(serviceClient)
    {
    }

    protected override bool AuthenticationRequired
    {
        get { return false; }
    }

    public override void WrappedProcessRequest(RequestContext context)
    {
        StringBuilder sb = new StringBuilder("static");
        // Segment 0 is skipped and version segments are dropped. For example, ["x", "version-3",
        // "js", "app.js"] gives "static/js/app.js", so versioned URLs map to one resource.
        for (int i = 1; i < context.RequestVPath.Length; i++)
        {
            string pathSegment = context.RequestVPath[i];
            if (!pathSegment.StartsWith("version-", System.StringComparison.Ordinal))
                sb.Append("/" + pathSegment);
        }
        string vPath = (IsOutlook ? "outlook/" : string.Empty) + sb.ToString();

        // Existence is checked on the plain path, so a "$gzip" resource without its plain twin is
        // never served.
        if (!EmbeddedResources.Exists(vPath))
        {
            context.WriteResponse404NotFound();
            return;
        }

        string responseVPath = vPath;
        bool responseIsGZip = false;
        if (context.RequestGZip && EmbeddedResources.Exists(responseVPath + "$gzip"))
        {
            responseVPath = responseVPath + "$gzip";
            responseIsGZip = true;
        }

        string responseContentType = null;
        // The type comes from the plain path's extension, not the "$gzip" name. Extensions not
        // listed leave the type null.
        switch (PathHelper.SafeGetExtension(vPath))
        {
            case ".html":
                responseContentType = "text/html"; break;
            case ".jpg":
                responseContentType = "image/jpeg"; break;
            case ".png":
                responseContentType = "image/png"; break;
            case ".gif":
                responseContentType = "image/gif"; break;
            case ".js":
                responseContentType = "text/javascript"; break;
            case ".css":
                responseContentType = "text/css"; break;
            case ".txt":
                responseContentType = "text/plain"; break;
            case ".ico":
                responseContentType = "image/x-icon"; break;
        }

        // Only requests whose URL contains the web version, and that are not HTML, are marked
        // cacheable.
        if (context.RequestPathAndQuery.Contains(ServiceClient.WebVersion) && responseContentType != "text/html")
            context.SetResponseCacheable();
        
        if (responseIsGZip)
            context.SetResponseGZip();

        context.WriteResponse(200, responseContentType, new System.IO.MemoryStream(EmbeddedResources.Get(responseVPath)));
    }
}
