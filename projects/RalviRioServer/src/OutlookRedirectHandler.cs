/// <summary>
/// Outlook addin /relay-url/ API handler
/// </summary>
internal sealed class OutlookRedirectHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public OutlookRedirectHandler(ServiceClient2 serviceClient)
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
    /// Redirect request to a given address.
    /// </summary>
    public override void WrappedProcessRequest(HttpRequestContext context)
    {
        string url = StringNormalizer.Normalize(context.RequestQueryString["url"]);
        string token = StringNormalizer.Normalize(context.RequestQueryString["token"]);

        if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(token) || !UrlValidator.Instance.IsUrlValid(token, url))
        {
            context.WriteResponse403AccessDenied();
            return;
        }

        context.WriteResponse302Redirect(url);
    }

    #endregion
}
