using System.Net;

/// <summary>
/// Outlook addin /go2/ API handler
/// </summary>
internal sealed class Go2PageHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public Go2PageHandler(ServiceClient2 serviceClient)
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
        string html = GetTemplate("OutlookGo2.html");

        context.WriteResponse((int)HttpStatusCode.OK, "text/html", html);
    }

    #endregion
}
