/*
 * Serves the Outlook add-in's /ui/ requests: WrappedProcessRequest picks an action from the second
 * path segment and hands it to one private method, and any other path gets 404. Most actions fill
 * an HTML template from GetTemplate through ReplacePlaceholder; the rest return plain text
 * (session ID, help URL) or the stored message as an .eml download. InternalAuthenticate logs the
 * add-in in by Basic credentials or by the Windows identity of a Negotiate request, and both
 * schemes first require an Outlook add-in user agent.
 */
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using RalviRio.Web;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

/// <summary>
/// Outlook addin /ui/ API handler
/// </summary>
internal sealed class OutlookAddinHandler : HandlerBase
{
    #region Public interface

    /// <summary>
    /// Constructor
    /// </summary>
    public OutlookAddinHandler(ServiceClient2 serviceClient)
        : base(serviceClient)
    { }

    #endregion

    #region IHttpHandler members

    /// <summary>
    /// Actual implementation of the handler. Usually called by the non-virtual ProcessRequest method.
    /// </summary>
    public override void WrappedProcessRequest(HttpRequestContext context)
    {
        // A path with fewer than two segments, or an action not listed below, falls through to the
        // 404 at the end.
        if (context.RequestVPath.Length >= 2)
        {
            switch (context.RequestVPath[1])
            {
                case "get-session-id":
                    ProcessGetSessionIDRequest(context);
                    return;

                case "display-folder":
                    ProcessDisplayFolderRequest(context);
                    return;

                case "search":
                    ProcessSearchRequest(context);
                    return;

                case "quick-search":
                    ProcessQuickSearchRequest(context);
                    return;

                case "browse":
                    ProcessBrowseRequest(context);
                    return;

                case "footer":
                    ProcessFooterRequest(context);
                    return;

                case "download-message":
                    ProcessDownloadMessageRequest(context);
                    return;

                case "get-help-url":
                    ProcessGetHelpUrlRequest(context);
                    return;
            }
        }

        context.WriteResponse404NotFound();
    }

    /// <summary>
    /// Helper method that supports application authentication.
    /// </summary>
    protected override MSBinaryString? InternalAuthenticate(HttpRequestContext context, AuthenticationSchemes auth)
    {
        try
        {
            string userAgent = StringNormalizer.Normalize(context.RequestHeaders["X-RalviRio-User-Agent"]);
            string machineName = StringNormalizer.Normalize(context.RequestHeaders["X-RalviRio-Machine-Name"]);

            // The user agent is checked before any credentials, so a request with a wrong agent
            // fails even with valid credentials; the exception is rethrown below, not logged.
            if (!ClientType.IsValidOutlookAddInUserAgent(userAgent))
            {
                throw new InvalidUserAgentException(SR.InvalidUserAgent);
            }

            if (auth == AuthenticationSchemes.Basic)
            {
                string username = context.RequestBasicUserName;
                string password = context.RequestBasicPassword;

                var endpoint = new RemoteClientInfo(context.RemoteEndPoint);
                // Basic authentication without both a name and a password skips the login and ends
                // in the null result below.
                if (username != null && password != null)
                {
                    var session = ServiceClient.SessionLogin(endpoint, ref username, password, null, null, userAgent, machineName, null,
                        out bool mfaCodeRequired, out string mfaSecret);

                    // A login that still needs an MFA code can't finish through this API, so the
                    // session is dropped and the caller gets an exception asking for an add-in
                    // upgrade.
                    if (mfaCodeRequired)
                    {
                        throw new OutlookAddinUpgradeRequiredMfaException(RalviRio.Common.SR.OutlookAddinUpgradeRequiredMfa);
                    }

                    return session;
                }
            }
            else if (auth == AuthenticationSchemes.Negotiate)
            {
                // Here the user is known by the remote Windows SID alone: the user name starts
                // null and no password is passed, and the MFA outputs are ignored.
                if (context.RemoteIdentitySid != null)
                {
                    string username = null;

                    var endpoint = new RemoteClientInfo(context.RemoteEndPoint);
                    endpoint.IdentitySid = context.RemoteIdentitySid;

                    return ServiceClient.SessionLogin(endpoint, ref username, null, null, null, userAgent, machineName, null,
                        out bool mfaCodeRequired, out string mfaSecret);
                }
            }
        }
        catch (LoginDisabledBySafeModeException)
        {
            // These four exception types go on to the caller so it can report them; every other
            // exception is logged and ends as a failed login.
            throw;
        }
        catch (LoginDelayedException)
        {
            throw;
        }
        catch(InvalidUserAgentException)
        {
            throw;
        }
        catch(OutlookAddinUpgradeRequiredMfaException)
        {
            throw;
        }
        catch (Exception e)
        {
            Logger.Exception("HandlerBase.InternalAuthenticate", e);
        }

        // Null means not authenticated; this is also the result for any scheme other than Basic or
        // Negotiate, and for missing credentials or SID.
        return null;
    }

    #endregion

    #region Private methods

    private void ProcessGetSessionIDRequest(HttpRequestContext context)
    {
        context.WriteResponse(200, "text/plain", this.SessionID.ToString());
    }

    private void ProcessDisplayFolderRequest(HttpRequestContext context)
    {
        // The folder ID is the third path segment: "/ui/display-folder/42" gives 42, and a missing
        // or non-numeric segment gives 0.
        long folderId = StringNormalizer.ToInt64(context.RequestVPath.Length > 2 ? context.RequestVPath[2] : null).GetValueOrDefault();
        string html = GetTemplate("OutlookFolder.html");
        ReplacePlaceholder(ref html, "folderid", folderId.ToString());
        context.WriteResponse(200, "text/html", html);
    }

    private void ProcessSearchRequest(HttpRequestContext context)
    {
        string html = GetTemplate("OutlookSearch.html");
        context.WriteResponse(200, "text/html", html);
    }

    private void ProcessQuickSearchRequest(HttpRequestContext context)
    {
        string searchText = context.RequestQueryString["q"];
        // Only an admin gets their own user name as the quick-search folder; for other users the
        // placeholder gets null.
        string quickSearchUserFolder = this.Service.SessionGetUserIsAdmin() ? this.Service.SessionGetUserName() : null;

        string html = GetTemplate("OutlookQuickSearch.html");
        // Both values are URL-encoded in UTF-8 before they go into the page.
        ReplacePlaceholder(ref html, "quickSearch", HttpUtility.UrlEncode(searchText, Encoding.UTF8));
        ReplacePlaceholder(ref html, "quickSearchUserFolder", HttpUtility.UrlEncode(quickSearchUserFolder, Encoding.UTF8));

        context.WriteResponse(200, "text/html", html);
    }

    private void ProcessBrowseRequest(HttpRequestContext context)
    {
        string html = GetTemplate("OutlookBrowse.html");
        context.WriteResponse(200, "text/html", html);
    }

    private void ProcessFooterRequest(HttpRequestContext context)
    {
        string html = GetTemplate("OutlookFooter.html");

        // The localized text is HTML-encoded because it is placed into HTML markup.
        ReplacePlaceholder(ref html, "ConnectedToZaldeLio", HtmlEncoder.Encode(SR.OlkAddinConnectedToZaldeLio));
        
        context.WriteResponse(200, "text/html", html);
    }

    private void ProcessDownloadMessageRequest(HttpRequestContext context)
    {
        // A missing or non-numeric gid or mid becomes 0.
        int gid = StringNormalizer.ToInt32(context.RequestQueryString["gid"]).GetValueOrDefault();
        long mid = StringNormalizer.ToInt64(context.RequestQueryString["mid"]).GetValueOrDefault();

        string filename = string.Format("message-{0}-{1}.eml", gid, mid);

        using (MSMemoryStream stream = this.Service.MessageRetrieveMimeStream(gid, mid, false))
        {
            stream.Seek(0, SeekOrigin.Begin);
            // The flags are computed by reading the stream, so it is rewound before and after;
            // without the second seek the download would start where that read stopped.
            var mapiFlags = EmailValidator.CalculateMimeToMapiConversionFlags(stream);
            stream.Seek(0, SeekOrigin.Begin);

            // The conversion flags are sent as their integer value in a header, beside the .eml
            // body.
            context.ResponseAddHeader("X-RalviRio-MAPI-Conv-Flags", ((int)mapiFlags).ToString());

            context.WriteResponseFileDownload((int)HttpStatusCode.OK, filename, stream);
        }
    }

    private void ProcessGetHelpUrlRequest(HttpRequestContext context)
    {
        // A help URL set in web branding takes precedence; only without it is a help page URL
        // built.
        string helpUrl = this.ServiceClient.WebBranding.OutlookAddinHelpUrl;
        
        if (helpUrl == null)
        {
            helpUrl = HelpUrlBuilder.CreateHomePageGo("help", "accs_outlook").Product("RalviRio Outlook Add-in").ToUrlString();
        }

        context.WriteResponse(200, "text/plain", helpUrl);
    }

    #endregion
}
