/*
 * Adds a Content-Security-Policy header to every response before passing the request on, so pages
 * may be framed only by their own origin and the listed Outlook hosts.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;

internal sealed class FrameAncestorsMiddleware : OwinMiddleware
{
    private static readonly string[] AllowedFrameAncestors = new string[]
    {
        "outlook.live.com",
        "outlook.office.com",
        "outlook.office365.com",
        "outlook-sdf.office.com",
        "outlook-sdf.office365.com",
        "outlook.cloud.microsoft",
    };

    public FrameAncestorsMiddleware(OwinMiddleware next) : base(next)
    {
    }

    public override Task Invoke(IOwinContext context)
    {
        // Gives "frame-ancestors 'self' outlook.live.com outlook.office.com …", with the hosts
        // separated by single spaces.
        var frameAncestors = "frame-ancestors 'self' " + string.Join(" ", AllowedFrameAncestors);

        context.Response.Headers.Add("Content-Security-Policy", new[] { frameAncestors });
        return Next.Invoke(context);
    }
}
