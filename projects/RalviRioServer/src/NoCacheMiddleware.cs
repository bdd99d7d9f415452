/*
 * Adds no-cache response headers to requests that look like pages rather than static assets, then
 * always passes the request on.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;

internal sealed class NoCacheMiddleware : OwinMiddleware
{
    public NoCacheMiddleware(OwinMiddleware next) : base(next)
    {
    }

    public override Task Invoke(IOwinContext context)
    {
        // The headers go in before Next runs, while the response has not started yet.
        if (context.Request.Path.HasValue && ShouldDisableCache(context.Request))
        {
            // https://www.w3.org/Protocols/rfc2616/rfc2616-sec14.html
            context.Response.Headers.SetCommaSeparatedValues("cache-control", new string[] { "no-cache", "no-store", "must-revalidate", "post-check=0", "pre-check=0", "max-age=0" });
            context.Response.Headers.SetCommaSeparatedValues("Pragma", new string[] { "no-cache" });
            context.Response.Headers.SetCommaSeparatedValues("Expires", new string[] { "0" });
        }

        if (Next != null)
        {
            return Next.Invoke(context);
        }

        return Task.Delay(0);
    }

    /// <summary>
    /// Treats .html paths and extensionless routes as pages, and anything whose last URI segment
    /// has a dot as a cacheable file.
    /// </summary>
    private static bool ShouldDisableCache(IOwinRequest request)
    {
        if (request == null || !request.Path.HasValue)
        {
            return false;
        }

        if (request.Path.Value.ToLower().EndsWith(".html"))
        {
            return true;
        }

        // No extension -> disable cache
        var lastSegment = request.Uri?.Segments?.LastOrDefault();
        if (string.IsNullOrEmpty(lastSegment))
        {
            return true;
        }

        // A request for "/app/" ends in segment "/", which is served as the folder's index page.
        if (lastSegment.EndsWith("/"))
        {
            //index.html -> disable cache
            return true;
        }

        //Is there any filename extension -> file -> cached
        return lastSegment.Contains(".") == false;
    }
}
