using RalviRio.Core;
using System.Net;

/// <summary>
/// Outlook addin version check handler
/// </summary>
internal sealed class AddinVersionCheckHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public AddinVersionCheckHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    { }

    #endregion

    #region IHttpHandler members

    /// <summary>
    /// This handler does not require authentication.
    /// </summary>
    protected override bool AuthenticationRequired
    {
        get { return false; }
    }

    /// <summary>
    /// Actual implementation of the handler. Usually called by the non-virtual ProcessRequest method.
    /// </summary>
    public override void WrappedProcessRequest(HttpRequestContext context)
    {
        string interfaceVersion = StringNormalizer.Normalize(context.RequestQueryString["intver"]);
        string uiCulture = StringNormalizer.Normalize(context.RequestQueryString["uic"]);
        string response;

        if (uiCulture != null)
        {
            var cookie = new Cookie(CookieUICulture, uiCulture, "/");
            context.ResponseCookies.Add(cookie);
        }

        if (interfaceVersion == "2" || interfaceVersion == "3")
        {
            response = "+" + MSEnv.AppVersion;
        }
        else
        {
            response = "-The version of your Outlook Add-in is not supported by this version of RalviRio Server.";
        }

        context.WriteResponse((int)HttpStatusCode.OK, "text/plain", response);
    }

    #endregion
}
