internal abstract partial class HandlerBase : IHttpRequestProcessor {
    public const string CookieSessionID = "MWA_SID";
    public const string CookieCulture = "MWA_CUL";
    public const string CookieUICulture = "MWA_UIC";
    public const string CookieTimeZoneId = "MWA_TZI";
    /// <summary>
    /// Maps a culture's .NET short date pattern (DateTimeFormat.ShortDatePattern) to the format
    /// GetMSWebVars writes into msweb_dateFormat; a pattern missing here falls back to
    /// "yyyy-mm-dd".
    /// </summary>
    public static readonly System.Collections.Generic.Dictionary<string, string> WebDateFormats;
    private readonly ServiceClient2 _serviceClient;
    /// <summary>
    /// Set only while RunWithService runs for an authenticated request and null otherwise, so
    /// GetMSWebVars, the anti-XSRF checks and OpenMessageForDisplay see the session of the request
    /// being handled.
    /// </summary>
    private SessionContext _service;
    private System.Nullable<RalviRio.Core.MSBinaryString> _sessionID;
    /// <summary>
    /// UI culture names accepted from the browser's language list, matched by prefix in this order.
    /// </summary>
    private static readonly string[] ValidUICultures;
    /// <summary>
    /// The subclass's request work. ProcessRequest calls it after the cultures are set; when
    /// AuthenticationRequired is true it runs inside ServiceClient.SessionInvoke with Service and
    /// SessionID set, otherwise with both null.
    /// </summary>
    public abstract void WrappedProcessRequest(HttpRequestContext context);
    static HandlerBase() {
        WebDateFormats = new System.Collections.Generic.Dictionary<string, string>();
        // Order matters for the prefix match: "zh-cn" and "zh-hk" come before "zh", so "zh-HK"
        // picks "zh-hk" while "zh-TW" only matches "zh", which is later turned into "zh-cn". A
        // language such as "en-US" matches "en".
        ValidUICultures = new string[]{"en", "de", "cs", "es", "fr", "it", "ja", "nl", "pt", "tr", "pl", "hu", "ru", "sl", "ko", "zh-cn", "zh-hk", "zh"};
        // Keys are .NET short date patterns; values write the month with lowercase m, and single d
        // or M become dd and mm, e.g. "d.M.yyyy" and "dd.MM.yyyy" both give "dd.mm.yyyy".
        WebDateFormats["dd/MM/yy"] = "dd/mm/yy";
        WebDateFormats["dd.M.yyyy 'г.'"] = "dd.mm.yyyy";
        WebDateFormats["dd/MM/yyyy"] = "dd/mm/yyyy";
        WebDateFormats["yyyy/M/d"] = "yyyy/mm/dd";
        WebDateFormats["d.M.yyyy"] = "dd.mm.yyyy";
        WebDateFormats["dd-MM-yyyy"] = "dd-mm-yyyy";
        WebDateFormats["dd.MM.yyyy"] = "dd.mm.yyyy";
        WebDateFormats["d/M/yyyy"] = "dd/mm/yyyy";
        WebDateFormats["M/d/yyyy"] = "mm/dd/yyyy";
        WebDateFormats["yyyy. MM. dd."] = "yyyy. mm. dd.";
        WebDateFormats["yyyy/MM/dd"] = "yyyy/mm/dd";
        WebDateFormats["yyyy-MM-dd"] = "yyyy-mm-dd";
        WebDateFormats["d-M-yyyy"] = "dd-mm-yyyy";
        WebDateFormats["d. M. yyyy"] = "dd. mm. yyyy";
        WebDateFormats["d.MM.yyyy"] = "dd.mm.yyyy";
        WebDateFormats["yyyy.MM.dd."] = "yyyy.mm.dd.";
        WebDateFormats["yyyy.MM.dd"] = "yyyy.mm.dd";
        WebDateFormats["MM/dd/yyyy"] = "mm/dd/yyyy";
        WebDateFormats["dd.MM.yy"] = "dd.mm.yy";
        WebDateFormats["dd/MM yyyy"] = "dd/mm yyyy";
        WebDateFormats["dd-MM-yy"] = "dd-mm-yy";
        WebDateFormats["yy.MM.dd"] = "yy-mm-dd";
        WebDateFormats["d/MM/yyyy"] = "dd/mm/yyyy";
        WebDateFormats["MM.dd.yyyy"] = "mm.dd.yyyy";
        WebDateFormats["d.M.yyyy."] = "dd.mm.yyyy.";
        WebDateFormats["yyyy-M-d"] = "yyyy-mm-dd";
    }
    /// <summary>
    /// The service client is required: it supplies the web version used in URLs, the branding names
    /// and the session calls.
    /// </summary>
    public HandlerBase(ServiceClient2 serviceClient) {
        if (serviceClient == null) {
            throw new System.ArgumentNullException("serviceClient");
        }
        _serviceClient = serviceClient;
    }
    protected ServiceClient2 ServiceClient {
        get {
            return _serviceClient;
        }
    }
    protected SessionContext Service {
        get {
            return _service;
        }
        private set {
            _service = value;
        }
    }
    protected System.Nullable<RalviRio.Core.MSBinaryString> SessionID {
        get {
            return _sessionID;
        }
        private set {
            _sessionID = value;
        }
    }
    /// <summary>
    /// Builds a relative path from the current request URL back to the application root, one ".."
    /// per level. For "/a/v1/page" there are 3 segments and no trailing slash, so levels is 2 and
    /// the result is "../.."; additionalLevelsToGoUp adds more. Zero or fewer levels give ".".
    /// </summary>
    public string GetAppRootDirectory(int additionalLevelsToGoUp = 0) {
        int levels = HttpRequestContext.Current.RequestFPath.Length + additionalLevelsToGoUp;
        // Without a trailing slash the last segment names a document rather than a directory, so
        // it doesn't count as a level.
        if (!HttpRequestContext.Current.RequestAbsolutePath.EndsWith("/", System.StringComparison.Ordinal)) {
            levels--;
        }
        if (levels <= 0) {
            return ".";
        }
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        for (int i = 0; i < levels; i++) {
            if (i != 0) {
                builder.Append('/');
            }
            builder.Append("..");
        }
        return builder.ToString();
    }
    /// <summary>
    /// Relative URL of the versioned root: a first path segment "b" or "n" is kept, any other
    /// becomes "a", and Outlook requests get the "outlook-" prefix before ServiceClient.WebVersion.
    /// </summary>
    public string VirtualRoot {
        get {
            string root = GetAppRootDirectory(0);
            string[] path = HttpRequestContext.Current.RequestFPath;
            string prefix = IsOutlook ? "outlook-" : string.Empty;
            if (path.Length != 0) {
                if (path[0] == "b") {
                    return root + "/b/" + prefix + ServiceClient.WebVersion;
                }
                if (path[0] == "n") {
                    return root + "/n/" + prefix + ServiceClient.WebVersion;
                }
            }
            return root + "/a/" + prefix + ServiceClient.WebVersion;
        }
    }
    public string VirtualRestApiRoot {
        get {
            return VirtualRoot + "/rest";
        }
    }
    /// <summary>
    /// Like VirtualRoot, but the segment follows the given scheme: Negotiate gives "n", Basic gives
    /// "b", any other scheme "a".
    /// </summary>
    public string GetVirtualRoot(System.Net.AuthenticationSchemes auth) {
        string root = GetAppRootDirectory(0);
        string prefix = IsOutlook ? "outlook-" : string.Empty;
        if (auth != System.Net.AuthenticationSchemes.Negotiate) {
            if (auth == System.Net.AuthenticationSchemes.Basic) {
                return root + "/b/" + prefix + ServiceClient.WebVersion;
            }
        } else {
            return root + "/n/" + prefix + ServiceClient.WebVersion;
        }
        return root + "/a/" + prefix + ServiceClient.WebVersion;
    }
    /// <summary>
    /// Branding names win; the built-in names are used only when branding leaves them null.
    /// </summary>
    protected string ApplicationName {
        get {
            if (IsOutlook) {
                return ServiceClient.WebBranding.OutlookAddinName ?? "RalviRio Outlook Add-in";
            }
            return ServiceClient.WebBranding.WebName ?? "RalviRio Web Access";
        }
    }
    /// <summary>
    /// A substring test: true if the web version appears anywhere in the path or query.
    /// </summary>
    protected bool IsUrlVersionCorrect(HttpRequestContext context) {
        return context.RequestPathAndQuery.Contains(ServiceClient.WebVersion);
    }
    /// <summary>
    /// The cookie path "/" makes the browser send the session ID with every request to this host.
    /// </summary>
    protected void SetSessionCookie(HttpRequestContext context, RalviRio.Core.MSBinaryString sessionID) {
        System.Net.Cookie cookie = new System.Net.Cookie(CookieSessionID, sessionID.ToString(), "/");
        context.ResponseCookies.Add(cookie);
    }
    /// <summary>
    /// Sets the thread's UI culture and formatting culture for this request from cookies, the
    /// request's language list and the process culture; it runs before templates or GetMSWebVars,
    /// which read the thread cultures.
    /// </summary>
    private void InternalSetThreadCultureAndUICulture(HttpRequestContext context) {
        string uiCultureName = context.GetRequestCookieValue(CookieUICulture);
        System.Globalization.CultureInfo processCulture;
        string cultureName;
        // A UI culture cookie wins outright, even when it isn't in ValidUICultures; a name the
        // CultureInfo constructor rejects falls back to "en".
        if (uiCultureName == null) {
            string[] languages = context.RequestUserLanguages;
            if (languages != null) {
                // Languages are tried in the order the request lists them; the first with a
                // matching ValidUICultures prefix wins.
                foreach (string language in languages) {
                    if (language != null && language.Length >= 2) {
                        for (int i = 0; i < ValidUICultures.Length; i++) {
                            if (language.StartsWith(ValidUICultures[i], System.StringComparison.OrdinalIgnoreCase)) {
                                uiCultureName = ValidUICultures[i];
                                break;
                            }
                        }
                        if (uiCultureName != null) {
                            break;
                        }
                    }
                }
            }
            // A bare "zh" match, as from "zh" or "zh-TW", becomes "zh-cn"; this mapping doesn't
            // apply to a cookie value.
            if (uiCultureName == "zh") {
                uiCultureName = "zh-cn";
            }
            if (uiCultureName == null) {
                uiCultureName = "en";
            }
        }
        if (uiCultureName == null) {
            uiCultureName = "en";
        }
        try {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(uiCultureName);
        } catch {
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
        }
        processCulture = RalviRio.Core.MSEnv.ProcessCulture;
        // With a German UI and a process culture of a German region, such as "de-AT", formatting
        // uses "de-DE" instead.
        if (uiCultureName != null && uiCultureName.StartsWith("de", System.StringComparison.Ordinal) && processCulture.Name.StartsWith("de-", System.StringComparison.Ordinal)) {
            processCulture = new System.Globalization.CultureInfo("de-DE");
        }
        // The formatting culture cookie is independent of the UI culture; when it is absent or
        // invalid, the possibly adjusted process culture is used.
        cultureName = context.GetRequestCookieValue(CookieCulture);
        if (cultureName == null) {
            System.Threading.Thread.CurrentThread.CurrentCulture = processCulture;
            return;
        }
        try {
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cultureName);
        } catch {
            System.Threading.Thread.CurrentThread.CurrentCulture = processCulture;
        }
    }
    /// <summary>
    /// Login hook for Basic and Negotiate URLs: returns the new session ID, or null to refuse. The
    /// base returns null, so a handler that doesn't override it answers 401 to such requests
    /// without a valid session.
    /// </summary>
    protected virtual System.Nullable<RalviRio.Core.MSBinaryString> InternalAuthenticate(HttpRequestContext context, System.Net.AuthenticationSchemes auth) {
        return default(System.Nullable<RalviRio.Core.MSBinaryString>);
    }
    protected string GetTemplate(string name) {
        return GetTemplate(name, null);
    }
    /// <summary>
    /// Loads an embedded template, from "outlook/templates/" for Outlook requests, keeps only the
    /// lines between "&lt;!-- begin region --&gt;" and "&lt;!-- end region --&gt;" when a region is
    /// given, expands includes and fills placeholders. Only trailing whitespace is trimmed, so a
    /// marker must start at the beginning of its line. Each kept line ends with a newline.
    /// </summary>
    protected string GetTemplate(string name, string region) {
        System.IO.MemoryStream stream = new System.IO.MemoryStream(WebResources.Get((IsOutlook ? "outlook/" : string.Empty) + "templates/" + name));
        string beginMarker = null;
        string endMarker = null;
        bool inRegion = true;
        // With no region both markers stay null, which no line read can equal, so the whole file
        // is kept.
        if (region != null) {
            beginMarker = string.Format("<!-- begin {0} -->", region);
            endMarker = string.Format("<!-- end {0} -->", region);
            inRegion = false;
        }
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8)) {
            string line;
            while ((line = reader.ReadLine()) != null) {
                line = line.TrimEnd();
                if (line == beginMarker) {
                    inRegion = true;
                } else if (line == endMarker) {
                    inRegion = false;
                } else if (inRegion) {
                    // "<!-- include footer.html -->" yields "footer.html": the name ends at the
                    // first space. The included file is read whole, without a region, and its own
                    // includes are expanded as well.
                    if (line.StartsWith("<!-- include ", System.StringComparison.Ordinal)) {
                        string includeName = line.Substring("<!-- include ".Length);
                        int spaceIndex = includeName.IndexOf(' ');
                        if (spaceIndex != -1) {
                            includeName = includeName.Substring(0, spaceIndex);
                        }
                        builder.Append(GetTemplate(includeName, null));
                    } else {
                        // vroot and apivroot go in unencoded; the application name is HTML-encoded
                        // because it comes from branding.
                        line = line.Replace("{vroot}", VirtualRoot);
                        line = line.Replace("{apivroot}", VirtualRestApiRoot);
                        // The script block is only built when the line needs it.
                        if (line.Contains("{mswebvars}")) {
                            line = line.Replace("{mswebvars}", GetMSWebVars().ToHtmlString());
                        }
                        if (line.Contains("{applicationname}")) {
                            line = line.Replace("{applicationname}", HtmlEncoder.Encode(ApplicationName));
                        }
                        builder.AppendLine(line);
                    }
                }
            }
        }
        return builder.ToString();
    }
    /// <summary>
    /// Script text of global assignments describing this request to page scripts: culture names,
    /// virtual roots, localized day and month names, first day of week, date format and, with an
    /// active session, the anti-XSRF token. Strings are JSON-encoded inside double quotes; the
    /// virtual roots are not encoded.
    /// </summary>
    public System.Web.IHtmlString GetMSWebVars() {
        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Globalization.CultureInfo uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        string cultureName = culture.Name.ToLowerInvariant();
        string uiCultureName = uiCulture.Name.ToLowerInvariant();
        builder.AppendLine("msweb_culture = \"" + JsonHelper.JsonEncode(cultureName) + "\";");
        builder.AppendLine("msweb_uiculture = \"" + JsonHelper.JsonEncode(uiCultureName) + "\";");
        builder.AppendLine("msweb_vroot = \"" + VirtualRoot + "\";");
        builder.AppendLine("msweb_vapiroot = \"" + VirtualRestApiRoot + "\";");
        string[] dayNames = culture.DateTimeFormat.DayNames;
        builder.Append("msweb_dayNames = [");
        string[] abbrDayNames, monthNames;
        string dateFormat;
        for (int i = 0; i < dayNames.Length; i++) {
            if (i != 0) {
                builder.Append(", ");
            }
            builder.Append("\"" + JsonHelper.JsonEncode(dayNames[i]) + "\"");
        }
        builder.AppendLine("];");
        abbrDayNames = culture.DateTimeFormat.AbbreviatedDayNames;
        builder.Append("msweb_abbrDayNames = [");
        for (int j = 0; j < abbrDayNames.Length; j++) {
            if (j != 0) {
                builder.Append(", ");
            }
            builder.Append("\"" + JsonHelper.JsonEncode(abbrDayNames[j]) + "\"");
        }
        builder.AppendLine("];");
        monthNames = culture.DateTimeFormat.MonthNames;
        builder.Append("msweb_monthNames = [");
        for (int k = 0; k < monthNames.Length; k++) {
            if (k != 0) {
                builder.Append(", ");
            }
            builder.Append("\"" + JsonHelper.JsonEncode(monthNames[k]) + "\"");
        }
        builder.AppendLine("];");
        // DayOfWeek as a number with Sunday as 0, e.g. 1 for a culture whose week starts on
        // Monday.
        builder.AppendLine("msweb_firstDayOfWeek = " + ((int)culture.DateTimeFormat.FirstDayOfWeek).ToString() + ";");
        // For example "M/d/yyyy" gives "mm/dd/yyyy"; a pattern without an entry gives
        // "yyyy-mm-dd".
        if (!WebDateFormats.TryGetValue(culture.DateTimeFormat.ShortDatePattern, out dateFormat)) {
            dateFormat = "yyyy-mm-dd";
        }
        builder.AppendLine("msweb_dateFormat = \"" + dateFormat + "\";");
        // Service is only set inside RunWithService, so pages served without a session get no
        // token line.
        if (Service != null) {
            string antiXsrfToken = Service.SessionGetAntiXsrfToken();
            if (antiXsrfToken != null) {
                builder.AppendLine("msweb_antiXsrfToken = \"" + JsonHelper.JsonEncode(antiXsrfToken) + "\";");
            }
        }
        return new System.Web.HtmlString(builder.ToString());
    }
    /// <summary>
    /// Handlers for pages that need no session override this with false; ProcessRequest then skips
    /// all session handling.
    /// </summary>
    protected virtual bool AuthenticationRequired {
        get {
            return true;
        }
    }
    /// <summary>
    /// Entry point for each request: sets the cultures, then either finds or creates a session and
    /// runs WrappedProcessRequest inside it, or runs it directly without one. Any exception,
    /// including one from the subclass, goes to HandleException.
    /// </summary>
    void IHttpRequestProcessor.ProcessRequest(HttpRequestContext context) {
        HandlerBase.SessionRequestState state = new HandlerBase.SessionRequestState();
        state.handler = this;
        state.context = context;
        try {
            InternalSetThreadCultureAndUICulture(state.context);
            if (AuthenticationRequired) {
                state.sessionID = default(System.Nullable<RalviRio.Core.MSBinaryString>);
                bool setCookie = false;
                // A cookie value that MSBinaryString can't parse is ignored and treated as no
                // session.
                string cookieValue = state.context.GetRequestCookieValue(CookieSessionID);
                if (cookieValue != null) {
                    try {
                        state.sessionID = new System.Nullable<RalviRio.Core.MSBinaryString>(new RalviRio.Core.MSBinaryString(cookieValue));
                    } catch {
                    }
                }
                if (state.sessionID.HasValue) {
                    try {
                        // The keep-alive call checks the cookie's session;
                        // ServerLoginFailedException means it can't be used, so the request goes
                        // on as if it had no cookie.
                        ServiceClient.SessionInvoke(new RemoteClientInfo(state.context.RemoteEndPoint), state.sessionID.Value, new System.Action<SessionContext>(service => service.SessionKeepAlive()));
                    } catch (RalviRio.Common.Interfaces.ServerLoginFailedException) {
                        state.sessionID = default(System.Nullable<RalviRio.Core.MSBinaryString>);
                    }
                }
                // Without a valid session, the first character of the first path segment picks the
                // login scheme: "b" Basic, "n" Negotiate; any other URL can't log in here and ends
                // with 401.
                if (!state.sessionID.HasValue && state.context.RequestFPath.Length != 0) {
                    System.Net.AuthenticationSchemes scheme;
                    switch (state.context.RequestFPath[0][0]) {
                    case 'b':
                        scheme = System.Net.AuthenticationSchemes.Basic;
                        break;
                    case 'n':
                        scheme = System.Net.AuthenticationSchemes.Negotiate;
                        break;
                    default:
                        scheme = System.Net.AuthenticationSchemes.Anonymous;
                        break;
                    }
                    if (scheme == System.Net.AuthenticationSchemes.Basic || scheme == System.Net.AuthenticationSchemes.Negotiate) {
                        state.sessionID = InternalAuthenticate(state.context, scheme);
                        if (!state.sessionID.HasValue) {
                            state.context.WriteResponse401NotAuthorized(default(System.Nullable<int>));
                            return;
                        }
                        // Only a freshly created session is written back as a cookie; a session
                        // from a valid cookie isn't set again.
                        setCookie = true;
                    }
                }
                if (!state.sessionID.HasValue) {
                    // Outlook add-in requests get an HTML message saying the session expired,
                    // still with status 401, instead of a bare 401.
                    if (IsOutlook) {
                        string html = GetTemplate("MessageBox.html");
                        html = html.Replace("{type}", "error");
                        html = html.Replace("{message}", JsonHelper.ConvertPlainTextToHtml(RalviRio.Web.SR.OutlookAddinSessionExpired));
                        state.context.WriteResponse(401, "text/html", html);
                    } else {
                        state.context.WriteResponse401NotAuthorized(default(System.Nullable<int>));
                    }
                    return;
                }
                if (setCookie) {
                    SetSessionCookie(state.context, state.sessionID.Value);
                }
                // SessionInvoke hands the session's SessionContext to RunWithService, which
                // exposes it as Service only while WrappedProcessRequest runs.
                ServiceClient.SessionInvoke(new RemoteClientInfo(state.context.RemoteEndPoint), state.sessionID.Value, new System.Action<SessionContext>(state.RunWithService));
            } else {
                // Without a session, WrappedProcessRequest sees Service and SessionID as null.
                SessionID = default(System.Nullable<RalviRio.Core.MSBinaryString>);
                Service = null;
                WrappedProcessRequest(state.context);
            }
        } catch (System.Exception ex) {
            HandleException(ex, state.context);
        }
    }
    /// <summary>
    /// Compares a submitted token with the session's; null never matches. Service is dereferenced,
    /// so this only works while a session is active.
    /// </summary>
    protected bool ValidateAntiXsrfToken(string antiXsrfToken) {
        if (antiXsrfToken == null) {
            return false;
        }
        return antiXsrfToken == Service.SessionGetAntiXsrfToken();
    }
    /// <summary>
    /// Throwing variant for form posts: reads and normalizes the "_antiXsrfToken" field, and throws
    /// when there is no session, no token or a mismatch.
    /// </summary>
    protected void ValidateAntiXsrfToken(System.Collections.Specialized.NameValueCollection postData) {
        bool valid = false;
        if (Service != null) {
            string token = StringNormalizer.Normalize(postData["_antiXsrfToken"]);
            if (token != null) {
                valid = token == Service.SessionGetAntiXsrfToken();
            }
        }
        if (!valid) {
            throw new System.Exception("Invalid Anti-XSRF token value.");
        }
    }
    /// <summary>
    /// Turns an exception into a response with a matching status; a connection that is gone is only
    /// logged, since nothing can be sent to it.
    /// </summary>
    protected virtual void HandleException(System.Exception ex, HttpRequestContext context) {
        System.Net.HttpListenerException listenerException = ex as System.Net.HttpListenerException;
        if (listenerException != null && listenerException.ErrorCode == Encodings.ErrorConnectionNoLongerValid) {
            Logger.Warn("Request is gone (HandlerBase::HandleException)");
            return;
        }
        int statusCode;
        // Login blocked by safe mode gives 503, delayed login 401, invalid user agent 400,
        // anything else 500.
        if (ex is RalviRio.Common.Interfaces.LoginDisabledBySafeModeException) {
            statusCode = 503;
        } else if (ex is RalviRio.Common.Interfaces.LoginDelayedException) {
            statusCode = 401;
        } else if (ex is RalviRio.Common.Interfaces.InvalidUserAgentException) {
            statusCode = 400;
        } else {
            statusCode = 500;
        }
        string message;
        string html;
        bool isExpected;
        ExceptionFormatter.Analyze(ex, out message, out isExpected);
        // Clients sending X-RalviRio-User-Agent get a machine-readable reply: JSON for a delayed
        // login when they announce the LoginDelay feature, otherwise plain text with the message
        // after a "-". Browsers get the MessageBox page.
        if (context.RequestHeaders["X-RalviRio-User-Agent"] != null) {
            if (ex is RalviRio.Common.Interfaces.LoginDelayedException && FeatureFlags.ContainsFeature(context.RequestHeaders, FeatureFlags.FeatureKind.LoginDelay)) {
                context.WriteResponse(statusCode, "application/json", RalviRio.Common.Web.AddinJsonErrorResponse.GetSerializedResponseFromException(ex));
                return;
            }
            context.WriteResponse(statusCode, "text/plain", "-" + message);
            return;
        }
        html = GetTemplate("MessageBox.html");
        html = html.Replace("{type}", "error");
        html = html.Replace("{message}", JsonHelper.ConvertPlainTextToHtml(message));
        context.WriteResponse(statusCode, "text/html", html);
    }
    /// <summary>
    /// A null value removes the placeholder: for placeholder "name", "{name}" becomes "".
    /// </summary>
    protected static void ReplacePlaceholder(ref string str, string placeholder, string value) {
        str = str.Replace("{" + placeholder + "}", value ?? string.Empty);
    }
    /// <summary>
    /// Uses the current session, so it only works while WrappedProcessRequest runs with a session.
    /// </summary>
    public ArchivedMessage OpenMessageForDisplay(int gid, long mid) {
        return MessageOpener.OpenMessageForDisplay(Service, gid, mid);
    }
    /// <summary>
    /// The time-zone cookie holds a system time-zone id or "$Local" or "$UTC". An id that can't be
    /// resolved is logged; it and a missing cookie both give the server's local zone.
    /// </summary>
    public static System.TimeZoneInfo GetTimeZoneInfo(HttpRequestContext context) {
        string timeZoneId = context.GetRequestCookieValue(CookieTimeZoneId);
        if (timeZoneId != null) {
            try {
                switch (timeZoneId) {
                case "$Local":
                    return System.TimeZoneInfo.Local;
                case "$UTC":
                    return System.TimeZoneInfo.Utc;
                default:
                    return System.TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                }
            } catch (System.Exception ex) {
                Logger.Exception("HandlerBase.GetTimeZoneInfo", ex);
            }
        }
        return System.TimeZoneInfo.Local;
    }
    /// <summary>
    /// True when the second path segment starts with "outlook-" or the third starts with "outlook";
    /// VirtualRoot, GetVirtualRoot, GetTemplate and ApplicationName all switch on it.
    /// </summary>
    public bool IsOutlook {
        get {
            string[] path = HttpRequestContext.Current.RequestFPath;
            if (path != null) {
                if (path.Length >= 2 && path[1].StartsWith("outlook-", System.StringComparison.Ordinal)) {
                    return true;
                }
                if (path.Length >= 3 && path[2].StartsWith("outlook", System.StringComparison.Ordinal)) {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Serializes into memory first, so a serialization failure throws before anything is written
    /// to the response.
    /// </summary>
    protected void WriteJsonResponse<T>(HttpRequestContext context, System.Net.HttpStatusCode statusCode, T response) where T : class {
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
            JsonHelper.WriteToStream<T>(stream, response);
            context.WriteResponse((int)statusCode, "application/json", stream);
        }
    }
    /// <summary>
    /// Per-request holder passed to SessionInvoke: it carries the handler, context and session ID
    /// to RunWithService, which copies the session onto the handler.
    /// </summary>
    private sealed class SessionRequestState {
        public HandlerBase handler;
        public HttpRequestContext context;
        public System.Nullable<RalviRio.Core.MSBinaryString> sessionID;
        internal void RunWithService(SessionContext service) {
            handler.SessionID = sessionID;
            handler.Service = service;
            try {
                handler.WrappedProcessRequest(context);
            } finally {
                // Cleared in finally so Service and SessionID don't outlive the session call, even
                // when the handler throws.
                handler.SessionID = default(System.Nullable<RalviRio.Core.MSBinaryString>);
                handler.Service = null;
            }
        }
    }
}
