/*
 * Runs the shared request pipeline for web page handlers and offers helpers to the subclasses that
 * implement ProcessRequest. For each request it first sets the thread UI and formatting cultures
 * from cookies or Accept-Language. If the handler requires authentication, it then finds a session
 * ID in a cookie, the "arg" query value, or Basic/Negotiate credentials chosen by the first path
 * segment. The session is checked with a ping and bound to Service and SessionID only while
 * ProcessRequest runs. The helpers build relative URLs, load HTML templates with language sections
 * and placeholders, emit a JavaScript localization block, check the SafeRandomValue and render
 * error responses. The URL helpers and IsOutlook read RequestContext.Current, so they need an
 * active request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Utility;
using RalviRio.Core;
using System.Threading;
using RalviRio.Common.Runtime;

namespace RalviRio.Web.Handlers
{
    /// <summary>
    /// Base class for RalviRioWeb request handler classes.
    /// </summary>
    public abstract class HandlerBase : IRequestHandler
    {
        /// <summary>
        /// Maps a culture's ShortDatePattern to the format string handed to the client date picker
        /// by GetWebConfiguration. For example, "MM/dd/yyyy" becomes "mm-dd-yy". Patterns missing
        /// from the table fall back to "dd.mm.yy".
        /// </summary>
        public static readonly Dictionary<string, string> DateFormatConversions = new Dictionary<string, string>();

        private readonly ServerServiceClient serviceClient;
        /// <summary>
        /// Set only inside the UseSessionID callback in ServiceRequest and cleared in that
        /// callback's finally block. It is non-null only while an authenticated ProcessRequest call
        /// is running.
        /// </summary>
        private IRalviRioService service;
        private MSBinaryString? sessionid;

        /// <summary>
        /// SetThreadCulture tests these entries in this order as prefixes of each Accept-Language
        /// entry. Because "en-US" comes before "en", "en-US" maps to itself while "en-GB" falls
        /// through to "en". A bare "zh" matches nothing here.
        /// </summary>
        static readonly string[] SupportedLanguages = new string[] {
            "en-US", "en", "de", "fr", "es", "it", "nl", "pt", "ru", "pl", "cs", "ja", "tr", "hu", "da", "zh-CN", "zh-HK", "zh-TW" };

        /// <summary>
        /// Processes the request after authentication has been handled.
        /// </summary>
        public abstract void ProcessRequest(RequestContext context);

        /// <summary>
        /// Runs once, before the first use of the type, so the table is filled before any
        /// GetWebConfiguration call reads it.
        /// </summary>
        static HandlerBase()
        {
            DateFormatConversions["d.M.yyyy"] = "d.m.yy";
            DateFormatConversions["dd/MM/yyyy"] = "dd-mm-yy";
            DateFormatConversions["d/M/yyyy"] = "d-m-yy";
            DateFormatConversions["MM/dd/yyyy"] = "mm-dd-yy";
            DateFormatConversions["dd-MM-yyyy"] = "dd-mm-yy";
            DateFormatConversions["M/d/yyyy"] = "m-d-yy";
            DateFormatConversions["yy/M/d"] = "dd-mm-yy";
            DateFormatConversions["d-M-yyyy"] = "d-m-yy";
            DateFormatConversions["yyyy-MM-dd"] = "yy-mm-dd";
            DateFormatConversions["yyyy/M/d"] = "yy-m-d";
            DateFormatConversions["MM-dd-yyyy"] = "mm-dd-yy";
            DateFormatConversions["dd.MM.yyyy"] = "dd.mm.yy";
            DateFormatConversions["M-d-yyyy"] = "m-d-yy";
            DateFormatConversions["yyyy.MM.dd"] = "yy.mm.dd";
            DateFormatConversions["yy/MM/dd"] = "dd-mm-yy";
            DateFormatConversions["yyyy.M.d"] = "yy.m.d";
            DateFormatConversions["yyyy. MM. dd."] = "yy. mm. dd.";
            DateFormatConversions["d. M. yyyy"] = "d. m. yy";
            DateFormatConversions["dd. MM. yyyy"] = "dd. mm. yy";
            DateFormatConversions["dd MMM yyyy"] = "dd M yy";
            DateFormatConversions["d MMM yyyy"] = "d M yy";
            DateFormatConversions["MMM d, yyyy"] = "M d, yy";
            DateFormatConversions["d/M/yy"] = "d-m-yy";
            DateFormatConversions["yyyy/MM/dd"] = "yy-mm-dd";
            DateFormatConversions["dd-MMM-yyyy"] = "dd-M-yy";
            DateFormatConversions["dd.MM.yy"] = "dd.mm.yy";
        }

        /// <summary>
        /// Instantiates a <see cref="HandlerBase"/> object with given network client.
        /// </summary>
        /// <param name="serviceClient">
        /// The network client to make service requests with.
        /// </param>
        public HandlerBase(ServerServiceClient serviceClient)
        {
            // Fails at construction, because every URL helper and login path dereferences the
            // client later.
            if (serviceClient == null)
                throw new ArgumentNullException("serviceClient");
            this.serviceClient = serviceClient;
        }

        /// <summary>
        /// Gets the <see cref="ServerServiceClient"/> instance to be used to make service requests.
        /// </summary>
        protected ServerServiceClient ServiceClient
        {
            get { return this.serviceClient; }
        }

        /// <summary>
        /// Gets the active <see cref="IRalviRioService"/> object (or <c>null</c> if the request is processed unauthenticated).
        /// </summary>
        protected IRalviRioService Service
        {
            get { return this.service; }
            private set { this.service = value; }
        }

        /// <summary>
        /// Gets the ID of the current session (or <c>null</c> if the request is processed unauthenticated).
        /// </summary>
        /// <value>The ID of the current session (or <c>null</c> if the request is processed unauthenticated).</value>
        protected MSBinaryString? SessionID
        {
            get { return this.sessionid; }
            private set { this.sessionid = value; }
        }

        /// <summary>
        /// Gets the relative path from the current request path up to the root.
        /// </summary>
        public string GetRelativeRoot(int additionalLevels = 0)
        {
            // Adds one ".." per path segment plus additionalLevels. It subtracts one when the
            // absolute path does not end in "/", because the last segment is then a file rather
            // than a directory. Example: 3 segments, no trailing slash, additionalLevels 0 gives 2
            // levels, so "../..". A count of zero or less yields ".".
            int levels = RequestContext.Current.RequestFPath.Length + additionalLevels;
            if (!RequestContext.Current.RequestAbsolutePath.EndsWith("/", StringComparison.Ordinal))
                levels--;
            if (levels <= 0)
                return ".";
            StringBuilder path = new StringBuilder();
            for (int i = 0; i < levels; ++i)
            {
                if (i != 0)
                    path.Append('/');
                path.Append("..");
            }
            return path.ToString();
        }

        public string VirtualRoot
        {
            get
            {
                // Produces relative root, area prefix, optional "outlook/", then WebVersion. A
                // first segment of "_bear" selects "bear/", "_ews" selects "eas/jmap/jmap/", and
                // anything else selects "web/". Example: root "..", not Outlook, "_bear" gives
                // "../bear/" + WebVersion.
                string root = GetRelativeRoot();
                string[] RequestFPath = RequestContext.Current.RequestFPath;
                string outlook = IsOutlook ? "outlook/" : string.Empty;
                if (RequestFPath.Length >= 1)
                {
                    if (RequestFPath[0] == "_bear")
                        return root + "bear/" + outlook + ServiceClient.WebVersion;
                    if (RequestFPath[0] == "_ews")
                        return root + "eas/jmap/jmap/" + outlook + ServiceClient.WebVersion;
                }
                return root + "web/" + outlook + ServiceClient.WebVersion;
            }
        }

        public string VirtualRestApiRoot
        {
            get
            {
                // Used for the *SERVICE_ROOT* template placeholder and as the service endpoint in
                // GetWebConfiguration.
                return VirtualRoot + "jmap/";
            }
        }

        /// <summary>
        /// Uses the same layout as VirtualRoot, but picks the area from the scheme instead of the
        /// path. ServiceRequest passes Anonymous here to reach the logged-out page under "web/".
        /// </summary>
        public string GetRoot(AuthenticationSchemes authenticationSchemes)
        {
            string root = GetRelativeRoot();
            string outlook = IsOutlook ? "outlook/" : string.Empty;
            switch (authenticationSchemes)
            {
                case AuthenticationSchemes.Negotiate:
                    return root + "eas/jmap/jmap/" + outlook + ServiceClient.WebVersion;

                case AuthenticationSchemes.Basic:
                    return root + "bear/" + outlook + ServiceClient.WebVersion;

                default:
                    return root + "web/" + outlook + ServiceClient.WebVersion;
            }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        protected string ApplicationName
        {
            get
            {
                // A null branding name falls back to a fixed default name.
                if (IsOutlook)
                    return ServiceClient.WebBranding.OutlookAddinName ?? "RalviRio Outlook Add-in";
                return ServiceClient.WebBranding.WebName ?? "RalviRio Web";
            }
        }

        protected bool CookiesSupported(RequestContext context)
        {
            // True when WebVersion appears anywhere in the path and query, e.g. a request made
            // under a versioned root built by VirtualRoot.
            return context.RequestPathAndQuery.Contains(this.ServiceClient.WebVersion);
        }

        protected void SaveSessionIDToCookie(RequestContext context, MSBinaryString sessionid)
        {
            // The cookie path "/" sends the cookie with every path on the host, so ServiceRequest
            // finds it whichever handler serves the next request.
            Cookie cookie = new Cookie("SessionID", sessionid.ToString(), "/");
            context.ResponseCookies.Add(cookie);
        }

        private void SetThreadCulture(RequestContext context)
        {
            // Determine the user interface language
            string language = context.GetCookie("Language");
            // A "Language" cookie takes precedence and is used as given. Only without one are the
            // Accept-Language entries searched.
            if (language == null)
            {
                string[] userLanguages = context.RequestUserLanguages;
                if (userLanguages != null)
                {
                    for (int i = 0; i < userLanguages.Length; ++i)
                    {
                        string item = userLanguages[i];
                        // Entries shorter than two characters are skipped. Each remaining entry is
                        // tested against SupportedLanguages, and the first entry that matches ends
                        // the search.
                        if (item != null && item.Length >= 2)
                        {
                            for (int j = 0; j < SupportedLanguages.Length; ++j)
                            {
                                if (item.StartsWith(SupportedLanguages[j], StringComparison.OrdinalIgnoreCase))
                                {
                                    language = SupportedLanguages[j];
                                    break;
                                }
                            }
                            if (language != null)
                                break;
                        }
                    }
                }
                // This mapping applies only to a language found in the header. A "Language" cookie
                // of "zh-TW" is kept unchanged.
                if (language == "zh-TW")
                    language = "zh-CN";
                if (language == null)
                    language = "en-US";
            }
            if (language == null)
                language = "en-US";
            // CultureInfo throws for an unknown name, so a bad cookie value still yields an en-US
            // UI rather than failing the request.
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            }
            catch
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }

            // determine tthe culture
            CultureInfo culture = MSEnv.ProcessCulture;
            if (language != null)
            {
                // For an English UI, a process culture starting with "en-US" is replaced by en-GB
                // for date and number formatting.
                if (language.StartsWith("en", StringComparison.Ordinal))
                {
                    // special handling of English: display in either ISO or US date format (currently hard-coded).
                    if (culture.Name.StartsWith("en-US", StringComparison.Ordinal))
                        culture = new CultureInfo("en-GB");
                }
            }
            // A "Culture" cookie overrides the formatting culture chosen above. A name CultureInfo
            // rejects falls back to that chosen culture.
            string culturename = context.GetCookie("Culture");
            if (culturename == null)
            {
                Thread.CurrentThread.CurrentCulture = culture;
                return;
            }
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culturename);
            }
            catch
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Returns the new session ID from Login. It returns null when the needed credentials are
        /// absent, the scheme is neither Basic nor Negotiate, or Login throws.
        /// LoginDisabledBySafeModeException is the exception not caught here: it reaches
        /// HandleException, which answers 503.
        /// </summary>
        private MSBinaryString? GetSessionIDFromUserCredentials(RequestContext context, AuthenticationSchemes schema)
        {
            try
            {
                // Uses the cleaned client header as the client name, falling back to the
                // User-Agent when the cleaned value is null.
                string remoteclient = CleanInput.Clean(context.RequestHeaders["X-RalviRio-Client"]) ?? context.RequestUserAgent;
                string device = CleanInput.Clean(context.RequestHeaders["X-RalviRio-Device"]);

                switch (schema)
                {
                    case AuthenticationSchemes.Basic:
                        {
                            string username = context.RequestBasicUserName;
                            string password = context.RequestBasicPassword;
                            ClientEndPoint endpoint = new ClientEndPoint(context.RemoteEndPoint);
                            if ((username != null) && (password != null))
                            {
                                // Login takes the username by reference, but the value it leaves
                                // there is not used afterwards.
                                return ServiceClient.Login(endpoint, ref username, password, null, null, remoteclient, device);
                            }
                        }
                        break;

                    case AuthenticationSchemes.Negotiate:
                        {
                            // Logs in only when the listener supplied a Windows identity SID. It
                            // passes the SID on the endpoint with a null username and password.
                            if (context.RemoteIdentitySid != null)
                            {
                                string username = null;
                                ClientEndPoint endpoint = new ClientEndPoint(context.RemoteEndPoint);
                                endpoint.IdentitySid = context.RemoteIdentitySid;
                                return ServiceClient.Login(endpoint, ref username, null, null, null, remoteclient, device);
                            }
                        }
                        break;
                }
            }
            catch (LoginDisabledBySafeModeException)
            {
                throw;
            }
            catch (Exception x)
            {
                DebugLog.Warning("GetSessionIDFromUserCredentials failed.", x);
            }
            return null;
        }

        protected string ReadResource(string resourcePath)
        {
            // Without a language every line of the template is included.
            return ReadResource(resourcePath, null);
        }

        protected string ReadResource(string resourcePath, string language)
        {
            // Reads the template from WebFileSystem under "/html/", adding an "/outlook" prefix
            // for Outlook requests, and processes it line by line.
            MemoryStream resource = new MemoryStream(WebFileSystem.Get((IsOutlook ? "/outlook" : string.Empty) + "/html/" + resourcePath));
            string langselectstart = null;
            string langselectend = null;
            // With a language given, output starts excluded. Only lines between "<!-- Template
            // Language: X -->" and "<!-- End Template Language: X -->" for that language are kept,
            // and the marker lines themselves are dropped.
            bool langinclude = true;
            if (language != null)
            {
                langselectstart = String.Format("<!-- Template Language: {0} -->", language);
                langselectend = String.Format("<!-- End Template Language: {0} -->", language);
                langinclude = false;
            }
            StringBuilder content = new StringBuilder();
            using (StreamReader reader = new StreamReader(resource, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Trimming lets the marker comparisons match exactly despite trailing spaces.
                    // It also strips trailing whitespace from every emitted line.
                    line = line.TrimEnd();

                    if (line == langselectstart)
                    {
                        langinclude = true;
                        continue;
                    }
                    else if (line == langselectend)
                    {
                        langinclude = false;
                        continue;
                    }
                    if (!langinclude)
                        continue;

                    // For "<!-- InsertHTML header.htm -->", f becomes "header.htm", cut at the
                    // first space. The file is loaded through the one-argument overload, so its
                    // language sections are not filtered and its own InsertHTML lines expand
                    // recursively.
                    if (line.StartsWith("<!-- InsertHTML ", StringComparison.Ordinal))
                    {
                        string f = line.Substring("<!-- InsertHTML ".Length);
                        int e = f.IndexOf(' ');
                        if (e != -1)
                            f = f.Substring(0, e);
                        content.Append(ReadResource(f));
                        continue;
                    }
                    line = line.Replace("*VIRTUAL_ROOT*", this.VirtualRoot);
                    line = line.Replace("*SERVICE_ROOT*", this.VirtualRestApiRoot);
                    // Checking first avoids building the configuration script for lines that do
                    // not use it.
                    if (line.Contains("*WEB_CONFIGURATION*"))
                    {
                        line = line.Replace("*WEB_CONFIGURATION*", GetWebConfiguration().ToHtmlString());
                    }
                    if (line.Contains("*APPLICATION_NAME*"))
                    {
                        // The application name is HTML-encoded because branding text is inserted
                        // into markup.
                        line = line.Replace("*APPLICATION_NAME*", HtmlText.Encode(ApplicationName));
                    }
                    content.AppendLine(line);
                }
            }
            return content.ToString();
        }

        public IHtmlString GetWebConfiguration()
        {
            // Reads the thread cultures set by SetThreadCulture, so the output reflects the
            // request's cookies and headers only after ServiceRequest has run that step.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo cultureui = Thread.CurrentThread.CurrentUICulture;
            StringBuilder configuration = new StringBuilder();
            string meatbag_uiculture = cultureui.Name.ToLowerInvariant();
            string jmap_uiculture = cultureui.Name.ToLowerInvariant();
            // Language tags are lowercased culture names, e.g. "en-us", and are
            // JavaScript-string-encoded inside the quoted argument.
            configuration.AppendLine("ralvirioWeb.localization.setLanguage('" + HtmlUtility.JavaScriptStringEncode(meatbag_uiculture) + "');");
            configuration.AppendLine("jmap.localization.setLanguage('" + HtmlUtility.JavaScriptStringEncode(jmap_uiculture) + "');");
            configuration.AppendLine("jmap.client.setDefaultEndpoint('" + VirtualRoot + "');");
            configuration.AppendLine("ralvirioWeb.service.setDefaultEndpoint('" + VirtualRestApiRoot + "');");

            // adapt date formatting and pickers
            string[] daynames = culture.DateTimeFormat.DayNames;
            // Each array element is emitted as an encoded, single-quoted JavaScript string
            // separated by ", ". The .NET DayNames array starts with Sunday.
            configuration.Append("jmap.localization.setDayNames([");
            for (int z = 0; z < daynames.Length; ++z)
            {
                if (z != 0)
                    configuration.Append(", ");
                configuration.Append("'" + HtmlUtility.JavaScriptStringEncode(daynames[z]) + "'");
            }
            configuration.AppendLine("]);");
            string[] abbreviateddaynames = culture.DateTimeFormat.AbbreviatedDayNames;
            configuration.Append("jmap.localization.setDayNamesShort([");
            for (int z = 0; z < abbreviateddaynames.Length; ++z)
            {
                if (z != 0)
                    configuration.Append(", ");
                configuration.Append("'" + HtmlUtility.JavaScriptStringEncode(abbreviateddaynames[z]) + "'");
            }
            configuration.AppendLine("]);");
            // The .NET MonthNames array has 13 entries, the last one empty for 12-month calendars,
            // so the emitted array does too.
            string[] monthnames = culture.DateTimeFormat.MonthNames;
            configuration.Append("jmap.localization.setMonthNames([");
            for (int z = 0; z < monthnames.Length; ++z)
            {
                if (z != 0)
                    configuration.Append(", ");
                configuration.Append("'" + HtmlUtility.JavaScriptStringEncode(monthnames[z]) + "'");
            }
            configuration.AppendLine("]);");
            // DayOfWeek is cast to its numeric value, so Sunday is 0 and Monday is 1.
            configuration.AppendLine("jmap.localization.setFirstDayOfWeek(" + ((int)culture.DateTimeFormat.FirstDayOfWeek) + ");");
            string df;
            if (!DateFormatConversions.TryGetValue(culture.DateTimeFormat.ShortDatePattern, out df))
                df = "dd.mm.yy";
            configuration.AppendLine("jmap.localization.setDateFormatPicker('" + df + "');");

            // This line is added only during an authenticated request, and only when the service
            // returns a non-null value.
            if (Service != null)
            {
                string domain = Service.GenerateSafeRandomValue();
                if (domain != null)
                {
                    configuration.AppendLine("ralvirioWeb.integratedWindowsAuthentication.setDefaultDomain('" + HtmlUtility.JavaScriptStringEncode(domain) + "');");
                }
            }

            return new HtmlString(configuration.ToString());
        }

        /// <summary>
        /// Gets whether the client needs to be authenticated to access this page.
        /// </summary>
        protected virtual bool AuthenticationRequired
        {
            get { return true; }
        }

        void IRequestHandler.ServiceRequest(RequestContext Context)
        {
            try
            {
                // Culture is set before authentication, so login failures and error templates
                // already use the request's language.
                SetThreadCulture(Context);

                if (this.AuthenticationRequired)
                {
                    MSBinaryString? sessionid = null;
                    // Try to authenticate
                    bool immediatelogin = false;
                    bool credentialLogin = false;
                    // A logout request, from the query string or the header, suppresses saving the
                    // session cookie. For credential logins it also ends the session after the
                    // request.
                    bool logout = (Context.RequestQueryString["IMMEDIATELOGOUT"] == "1") || (Context.RequestHeaders["X-RalviRio-ImmediateLogout"] == "1");

                    string sessionIDStr = Context.GetCookie("SessionID");
                    if (sessionIDStr != null)
                    {
                        // Try authentication using session ID cookie
                        try
                        {
                            // A malformed cookie value throws while parsing. The exception is
                            // swallowed so that the URL and credential paths are still tried.
                            sessionid = new MSBinaryString(sessionIDStr);
                        }
                        catch { }
                    }

                    if (sessionid == null)
                    {
                        string sessionIDStr2 = Context.RequestQueryString["arg"];
                        if (sessionIDStr2 != null)
                        {
                            // Try authentication using session ID in URL
                            try
                            {
                                sessionid = new MSBinaryString(sessionIDStr2);
                                // Marks the session for SaveSessionIDToCookie, so later requests
                                // succeed without "arg".
                                immediatelogin = true; // Send cookie so the user can come back at any time
                            }
                            catch { }
                        }
                    }

                    if (sessionid != null)
                    {
                        try
                        {
                            // Validates the session with a Ping. A ServerLoginFailedException
                            // clears it so credential login can run; any other exception reaches
                            // HandleException.
                            this.ServiceClient.UseSessionID(new ClientEndPoint(Context.RemoteEndPoint), sessionid.Value,
                                (checkService) => { checkService.Ping(); });
                        }
                        catch (ServerLoginFailedException) { sessionid = null; }
                    }

                    AuthenticationSchemes authenticationSchemes;
                    string[] requestFPath = Context.RequestFPath;
                    // The scheme comes from the first character of the first path segment: 'b'
                    // selects Basic, 'n' selects Negotiate, and anything else leaves the request
                    // without credential login.
                    if (sessionid == null && requestFPath.Length > 0)
                    {
                        switch (requestFPath[0][0])
                        {
                            case 'b':
                                authenticationSchemes = AuthenticationSchemes.Basic;
                                break;
                            case 'n':
                                authenticationSchemes = AuthenticationSchemes.Negotiate;
                                break;
                            default:
                                authenticationSchemes = AuthenticationSchemes.Anonymous;
                                break;
                        }

                        if (authenticationSchemes == AuthenticationSchemes.Basic || authenticationSchemes == AuthenticationSchemes.Negotiate)
                        {
                            // If no session ID has been found in URL or cookie, log in using user credentials (Basic or Windows Authentication)
                            sessionid = GetSessionIDFromUserCredentials(Context, authenticationSchemes);
                            if (sessionid == null)
                            {
                                // A failed credential login aborts the connection instead of
                                // serving the logged-out page.
                                Context.AbortConnectionAndNotify();
                                return;
                            }

                            immediatelogin = true;
                            credentialLogin = true;
                        }
                    }

                    if (sessionid == null)
                    {
                        // Without any valid session the request is handed to the logged-out page
                        // under the "web/" root.
                        Context.CallHandler(GetRoot(AuthenticationSchemes.Anonymous) + "/loggedout.htm");
                        return;
                    }

                    if (immediatelogin && !logout)
                    {
                        SaveSessionIDToCookie(Context, sessionid.Value);
                    }

                    // The second UseSessionID binds the service for ProcessRequest. The finally
                    // block clears Service and SessionID even when ProcessRequest throws. A
                    // session that credentials opened for a logout request is logged out before
                    // UseSessionID returns.
                    this.ServiceClient.UseSessionID(new ClientEndPoint(Context.RemoteEndPoint), sessionid.Value, (service) =>
                    {
                        this.SessionID = sessionid;
                        this.Service = service;
                        try
                        {
                            ProcessRequest(Context);
                        }
                        finally
                        {
                            this.SessionID = null;
                            this.Service = null;
                            if (credentialLogin && logout)
                                service.Logout();
                        }
                    });
                }
                else
                {
                    // Unauthenticated handlers run with both properties null.
                    this.SessionID = null;
                    this.Service = null;
                    ProcessRequest(Context);
                }
            }
            catch (Exception x)
            {
                // Exceptions from culture setup, authentication and ProcessRequest all end here
                // and become an error response.
                HandleException(x, Context);
            }
        }

        protected bool IsValidSafeRandomValue(string value)
        {
            if (value == null)
                return false;
            // A null value is rejected before comparison. Otherwise the value must equal the one
            // the current service generates.
            return value == this.Service.GenerateSafeRandomValue();
        }

        protected void CheckValidSafeRandomValue(NameValueCollection nameValueCollection)
        {
            bool flag = false;
            if (this.Service != null)
            {
                // Reads "SafeRandomValue" from the given collection, e.g. form fields or the query
                // string. A missing value, a mismatch, or no active service all throw.
                string safeRandomValue = CleanInput.Clean(nameValueCollection["SafeRandomValue"]);
                if (safeRandomValue != null)
                {
                    flag = safeRandomValue == this.Service.GenerateSafeRandomValue();
                }
            }
            if (!flag)
            {
                // Unlike measures against CSFR attacks in e.g. ASP.NET, we treat a safe random value mismatch as an error.
                throw new Exception("Safe random value check failed");
            }
        }

        protected virtual void HandleException(Exception x, RequestContext context)
        {
            HttpListenerException hlException = x as HttpListenerException;
            // A listener error with NativeErrorCodes.AlreadyExists is only logged, and no response
            // is written.
            if (hlException != null && hlException.ErrorCode == NativeErrorCodes.AlreadyExists)
            {
                DebugLog.Info("File already exists.");
                return;
            }

            int statusCode = (int)HttpStatusCode.InternalServerError;
            // Safe-mode login refusal maps to 503. Every other exception maps to 500.
            if (x is LoginDisabledBySafeModeException)
                statusCode = 503; // Service unavailable

            string message;
            ExceptionHelper.GetExceptionInformation(x, out message, out bool byreflection);

            // For requests from client applications, just send an error message. For everything else, find and display the template.
            if (context.RequestHeaders["X-RalviRio-Client"] != null)
            {
                // Client applications identify themselves with the X-RalviRio-Client header. They
                // receive the message as plain text with the chosen status.
                context.Abort(statusCode, "text/plain", "An error occurred: " + message);
            }
            else
            {
                // The error page goes through ReadResource, so its other placeholders are filled
                // as for any template. The message is HTML-encoded before insertion.
                string template = ReadResource("servererror.htm");
                template = template.Replace("*TARGETURL*", string.Empty);
                template = template.Replace("*STACKTRACE*", HtmlUtility.HtmlEncode(message));
                context.Abort(statusCode, "text/html", template);
            }
        }

        protected static void ReplacePlaceholder(ref string content, string tag, string value)
        {
            // Tag "Title" replaces the literal "<!-- Placeholder Title//-->". A null value removes
            // the placeholder.
            content = content.Replace("<!-- Placeholder " + tag + "//-->", value ?? string.Empty);
        }

        public MeatbagDateTime ConvertDateTime(int timezoneOffset, long unixtime_s)
        {
            // Passes the current Service, which is null outside an authenticated ProcessRequest
            // call.
            return DateTimeHelper.ConvertDateTime(this.Service, timezoneOffset, unixtime_s);
        }

        public static TimeZoneInfo GetRequestTimeZone(RequestContext context)
        {
            // The "TimeZone" cookie may be "local", "utc" or a system time zone ID. A missing
            // cookie, or an ID that FindSystemTimeZoneById rejects, yields the server's local
            // zone.
            string timezone = context.GetCookie("TimeZone");
            if (timezone != null)
            {
                try
                {
                    switch (timezone)
                    {
                        case "local":
                            return TimeZoneInfo.Local;
                        case "utc":
                            return TimeZoneInfo.Utc;
                        default:
                            return TimeZoneInfo.FindSystemTimeZoneById(timezone);
                    }
                }
                catch (Exception x)
                {
                    DebugLog.Warning("Could not determine request time zone.", x);
                }
            }
            return TimeZoneInfo.Local;
        }

        /// <summary>
        /// Gets a value indicating whether the request is targeted at the Outlook version of
        /// RalviRio Web (add-in or preview).
        /// </summary>
        public bool IsOutlook
        {
            get
            {
                // True when the second segment starts with "outlook/" or the third starts with
                // "resources-outlook-preview". A null path yields false.
                string[] path = RequestContext.Current.RequestFPath;
                if (path != null)
                {
                    if (path.Length >= 2 && path[1].StartsWith("outlook/", StringComparison.Ordinal))
                        return true;
                    if (path.Length >= 3 && path[2].StartsWith("resources-outlook-preview", StringComparison.Ordinal))
                        return true;
                }
                return false;
            }
        }

        protected void SendSerialized<T>(RequestContext context, HttpStatusCode status, T value) where T : class
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Serializes into memory first and then sends the whole buffer as the response
                // with the given status and a JSON content type.
                MSJsonSerializer.Serialize(ms, value);
                context.Abort((int)status, "application/json", ms);
            }
        }
    }
}
