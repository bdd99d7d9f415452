/*
 * Shared base for the web access HTTP handlers: the request entry point resolves a session and
 * then hands off to the subclass's WrappedProcessRequest. Each request first sets the thread's UI
 * culture and culture from cookies or Accept-Language. When authentication is required, it then
 * takes the session ID from the cookie or the sid query parameter and checks it with a keep-alive
 * call, or else logs in by Basic or Negotiate according to the first path segment. Service and
 * SessionID are set only while WrappedProcessRequest runs inside the session callback. Path
 * helpers derive relative roots from the request path, and templates from embedded resources are
 * filled in using them.
 */
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Web;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// This is the base class for all HTTP handler classes.
/// </summary>
abstract class HandlerBase : IRequestHandler {

	/// <summary>
	/// Cookie names read by ProcessRequest, the culture setup and GetTimeZoneInfo. SetSessionCookie
	/// writes the session cookie with path / so it is sent with every request to the site.
	/// </summary>
	public const string CookieSessionID = "MWA_SID";
	public const string CookieCulture = "MWA_CUL";             // .NET_Culture_Identifier
	public const string CookieUICulture = "MWA_UIC";           // .NET_Language_Identifier
	public const string CookieLastUserName = "MWA_LUN";
	public const string CookieTimeZoneId = "MWA_TZI";          // Time_Zone_Identifier

	/// <summary>
	/// Maps a culture's ShortDatePattern to the date format string written to the page as
	/// msweb_dateFormat. The values use two-letter day and month tokens, with lower-case mm for the
	/// month. Patterns not listed fall back to yyyy-mm-dd in GetMSWebVars. Filled once by the
	/// static constructor.
	/// </summary>
	public static readonly Dictionary<string, string> WebDateFormats = new Dictionary<string, string>();

	/// <summary>
	/// Prefixes for matching Accept-Language entries. Order matters because the first matching
	/// prefix wins: zh-cn and zh-hk come before zh, so zh-HK picks zh-hk, while zh-TW falls to zh
	/// and is then turned into zh-cn.
	/// </summary>
	static readonly string[] ValidUICultures = { 
		"en", "de", "cs", "es", "fr", "it", "ja", "nl", "pt", "tr", "pl", "hu", "ru", "sl", "ko", "zh-cn", "zh-hk", "zh"
	};

	/// <summary>
	/// Required: the constructor throws ArgumentNullException on null.
	/// </summary>
	readonly ServiceClient2 serviceClient;
	/// <summary>
	/// Set only for the duration of the session callback in ProcessRequest and null otherwise, so
	/// code that runs outside WrappedProcessRequest sees no session.
	/// </summary>
	IServerProxy svc;
	MSBinaryString? sessionID;


	static HandlerBase()
	{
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

	public HandlerBase(ServiceClient2 serviceClient)
	{
		if (serviceClient == null) {
			throw new ArgumentNullException("serviceClient");
		}
		this.serviceClient = serviceClient;
	}

	protected ServiceClient2 ServiceClient { get { return this.serviceClient; } }
	protected IServerProxy Service { get { return svc; } private set { this.svc = value; } }
	protected MSBinaryString? SessionID { get { return sessionID; } private set { this.sessionID = value; } }

	/// <summary>
	/// Returns path to the application's root directory relative to the virtual
	/// directory the request was mapped onto.
	/// </summary>
	/// <remarks>
	/// If the webserver is configured correctly, it can always be assumed that
	/// the URL to access the RalviRio Web Access resource is /a/{VersionString}/{Subpath}.
	/// Only when <c>HandlerBase.IsOutlook</c> is true however, it can be assumed
	/// that the URL is /a/outlook-{VersionString}/{Subpath}.
	/// </remarks>
	public string GetAppRootDirectory(int additionalLevelsToGoUp = 0)
	{
		// Counts how many directory levels the request sits below the application root: one per
		// path segment, minus one when the path does not end with a slash, since the last segment
		// then names a file. Example: three segments without a trailing slash give two levels and
		// "../..". The same segments with a trailing slash give "../../..". Zero or fewer levels
		// give ".".
		int levelsToGoUp = RequestContext.Current.RequestFPath.Length + additionalLevelsToGoUp;

		if (!RequestContext.Current.RequestAbsolutePath.EndsWith("/", StringComparison.Ordinal)) {
			levelsToGoUp--;
		}

		if (levelsToGoUp <= 0) {
			return ".";
		}

		var sb = new StringBuilder();

		for (int i = 0; i < levelsToGoUp; i++) {
			if (i != 0) {
				sb.Append('/');
			}
			sb.Append("..");
		}

		return sb.ToString();
	}

	/// <summary>
	/// The root directory of the JavaScript application relative to the root page the user has requested,
	/// e.g. /a/10.0.3.1 or /a/outlook-10.0.3.1
	/// </summary>
	public string VirtualRoot {
		get {
			string baseVirtualRoot = GetAppRootDirectory(0);
			string[] path = RequestContext.Current.RequestFPath;
			string outlookPrefix = this.IsOutlook ? "outlook-" : string.Empty;

			if (path.Length > 0) {
				if (path[0] == "b") {
					return baseVirtualRoot + "/b/" + outlookPrefix + ServiceClient.WebVersion;
				} else if (path[0] == "n") {
					return baseVirtualRoot + "/n/" + outlookPrefix + ServiceClient.WebVersion;
				}
			}
			return baseVirtualRoot + "/a/" + outlookPrefix + this.ServiceClient.WebVersion;
		}
	}

	/// <summary>
	/// The root directory of the API.
	/// </summary>
	public string VirtualRestApiRoot {
		get {
			return VirtualRoot + "/rest";
		}
	}

	/// <summary>
	/// Gets the virtual root path for the prefered authentication scheme.
	/// </summary>
	public string GetVirtualRoot(AuthenticationSchemes auth)
	{
		// Same construction as VirtualRoot, but the prefix comes from the requested scheme rather
		// than the URL: Negotiate gives /n/, Basic gives /b/ and any other value /a/.
		// ProcessRequest passes Anonymous to build the login redirect.
		string baseVirtualRoot = GetAppRootDirectory(0);
		string outlookPrefix = this.IsOutlook ? "outlook-" : string.Empty;

		switch (auth) {
			case AuthenticationSchemes.Negotiate:
				return baseVirtualRoot + "/n/" + outlookPrefix + this.ServiceClient.WebVersion;
			case AuthenticationSchemes.Basic:
				return baseVirtualRoot + "/b/" + outlookPrefix + this.ServiceClient.WebVersion;
		}
		return baseVirtualRoot + "/a/" + outlookPrefix + this.ServiceClient.WebVersion;
	}

	protected string ApplicationName {
		get {
			if (IsOutlook) {
				// Branding names take priority, and the built-in names are used only when branding
				// leaves them null.
				return ServiceClient.WebBranding.OutlookAddinName ?? "RalviRio Outlook Add-in";
			}
			return ServiceClient.WebBranding.WebName ?? "RalviRio Web Access";
		}
	}

	protected bool IsUrlVersionCorrect(RequestContext context)
	{
		// A plain substring test over path and query, so the version counts as present wherever it
		// appears, including inside a query value.
		return context.RequestPathAndQuery.Contains(this.ServiceClient.WebVersion);
	}

	protected void SetSessionCookie(RequestContext context, MSBinaryString sessionID)
	{
		Cookie c = new Cookie(HandlerBase.CookieSessionID, sessionID.ToString(), "/");
		context.ResponseCookies.Add(c);
	}

	/// <summary>
	/// Set current thread's UI culture and culture, based on cookies.
	/// </summary>
	private void InternalSetThreadCultureAndUICulture(RequestContext context)
	{
		// Setup UI-culture
		string uiCulture = context.GetRequestCookieValue(HandlerBase.CookieUICulture);
		// A UI culture cookie wins. Without one, Accept-Language entries are tried in the order
		// sent, and the first that starts with a listed prefix (ignoring case) decides, e.g.
		// "de-CH, en" gives de. Entries shorter than two characters are skipped.
		if (uiCulture == null) {
			string[] langs = context.RequestUserLanguages;
			if (langs != null) {
				foreach (string lang in langs) {
					if (lang != null && lang.Length >= 2) {
						for (int i = 0; i < ValidUICultures.Length; i++) {
							if (lang.StartsWith(ValidUICultures[i], StringComparison.OrdinalIgnoreCase)) {
								uiCulture = ValidUICultures[i];
								break;
							}
						}
						if (uiCulture != null) {
							break;
						}
					}
				}
			}
			// Plain zh is mapped to zh-cn, and no match at all falls back to en.
			if (uiCulture == "zh") {
				uiCulture = "zh-cn";
			}
			if (uiCulture == null) {
				uiCulture = "en";
			}
		}

		if (uiCulture == null) {
			uiCulture = "en";
		}
		// A cookie value that is not a valid culture name makes CultureInfo throw, and en is used
		// instead.
		try {
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
		} catch {
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
		}

		// Setup culture
		CultureInfo procCulture = MSEnv.ProcessCulture;
		// A German UI with a German process culture uses de-DE for formatting, e.g. process
		// culture de-AT and UI de give de-DE. In other cases the process culture is kept.
		if (uiCulture != null && uiCulture.StartsWith("de", StringComparison.Ordinal) && procCulture.Name.StartsWith("de-", StringComparison.Ordinal)) {
			procCulture = new CultureInfo("de-DE");
		}

		// A culture cookie overrides this, and an invalid one falls back to the process-derived
		// culture.
		string culture = context.GetRequestCookieValue(HandlerBase.CookieCulture);
		if (culture == null) {
			System.Threading.Thread.CurrentThread.CurrentCulture = procCulture;
		} else {
			try {
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			} catch {
				System.Threading.Thread.CurrentThread.CurrentCulture = procCulture;
			}
		}
	}

	private MSBinaryString? InternalAuthenticate(RequestContext context, AuthenticationSchemes auth)
	{
		try {
			// The client's own agent header, normalized, is preferred over the standard
			// User-Agent. It is passed to the login together with the machine name header.
			string appVersion = StringHelper.Normalize(context.RequestHeaders["X-RalviRio-User-Agent"]) ?? context.RequestUserAgent;
			string machineName = StringHelper.Normalize(context.RequestHeaders["X-RalviRio-Machine-Name"]);

			switch (auth) {
				case AuthenticationSchemes.Basic: {
						string userName = context.RequestBasicUserName;
						string password = context.RequestBasicPassword;
						ClientIdentity ai = new ClientIdentity(context.RemoteEndPoint);
						// Basic login is tried only when both user name and password are present.
						// Otherwise the method returns null, and ProcessRequest answers 401.
						if (userName != null && password != null) {
							return serviceClient.SessionLogin(ai, ref userName, password, null, null, appVersion, machineName);
						}
						break;
					}
				case AuthenticationSchemes.Negotiate: {
						// Windows-Authentication
						if (context.RemoteIdentitySid != null) {
							string userName = null;
							ClientIdentity ai = new ClientIdentity(context.RemoteEndPoint);
							ai.IdentitySid = context.RemoteIdentitySid;
							return serviceClient.SessionLogin(ai, ref userName, null, null, null, appVersion, machineName);
						}
						break;
					}
			}
		} catch (LoginDisabledBySafeModeException) {
			// These two login exceptions pass through so HandleException can answer 503 or 401.
			// Every other failure is logged and turns into a null session, which means a 401.
			throw;
		} catch (LoginDelayedException) {
			throw;
		} catch (Exception ex) {
			Logger.Exception("HandlerBase.InternalAuthenticate", ex);
		}
		return null;
	}

	protected string GetTemplate(string name)
	{
		return GetTemplate(name, null);
	}

	protected string GetTemplate(string name, string region)
	{
		// Outlook requests read templates from the outlook/ subfolder of the embedded resources.
		MemoryStream ms = new MemoryStream(EmbeddedResources.Get((IsOutlook ? "outlook/" : string.Empty) + "templates/" + name));

		// With a region, output starts off, and only lines between the begin and end markers are
		// kept, compared after trailing whitespace is trimmed and with the markers themselves left
		// out. Without a region, the markers stay null, never equal a read line, and every line is
		// kept.
		string sRegionBegin = null, sRegionEnd = null;
		bool writing = true;
		if (region != null) {
			sRegionBegin = string.Format("<!-- begin {0} -->", region);
			sRegionEnd = string.Format("<!-- end {0} -->", region);
			writing = false;
		}

		StringBuilder sb = new StringBuilder();
		using (StreamReader sr = new StreamReader(ms, System.Text.Encoding.UTF8)) {
			string line;
			while ((line = sr.ReadLine()) != null) {
				line = line.TrimEnd();
				if (line == sRegionBegin) {
					writing = true;
				} else if (line == sRegionEnd) {
					writing = false;
				} else {
					if (writing) {
						// An include line is replaced by the whole named template, read
						// recursively without a region. The name ends at the first space, e.g.
						// "<!-- include Footer.html -->" includes Footer.html.
						if (line.StartsWith("<!-- include ", StringComparison.Ordinal)) {
							string includeName = line.Substring("<!-- include ".Length);
							int sep = includeName.IndexOf(' ');
							if (sep != -1) {
								includeName = includeName.Substring(0, sep);
							}
							sb.Append(GetTemplate(includeName));
						} else {
							// Placeholders are replaced line by line, so a placeholder split
							// across lines stays unchanged. The application name is HTML-encoded,
							// and the script block from GetMSWebVars is inserted unchanged.
							line = line.Replace("{vroot}", VirtualRoot);
							line = line.Replace("{apivroot}", VirtualRestApiRoot);
							if (line.Contains("{mswebvars}")) {
								line = line.Replace("{mswebvars}", GetMSWebVars().ToHtmlString());
							}
							if (line.Contains("{applicationname}")) {
								line = line.Replace("{applicationname}", HtmlEncoder.Encode(ApplicationName));
							}
							sb.AppendLine(line);
						}
					}
				}
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Emits JavaScript assignments for the page. These cover the thread's culture and UI culture
	/// names in lower case, the virtual roots, and the day, abbreviated day and month names. They
	/// also cover the first day of the week as a number (Sunday is 0), the web date format, and the
	/// session's anti-XSRF token when a session is attached. Names are JSON-encoded inside double
	/// quotes so that quotes in them cannot end the string.
	/// </summary>
	public IHtmlString GetMSWebVars()
	{
		CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		CultureInfo uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

		StringBuilder sb = new StringBuilder();

		string sCulture = culture.Name.ToLowerInvariant();
		string sUICulture = uiCulture.Name.ToLowerInvariant();
		sb.AppendLine("msweb_culture = \"" + JsonHelper.JsonEncode(sCulture) + "\";");
		sb.AppendLine("msweb_uiculture = \"" + JsonHelper.JsonEncode(sUICulture) + "\";");

		sb.AppendLine("msweb_vroot = \"" + VirtualRoot + "\";");
		sb.AppendLine("msweb_vapiroot = \"" + VirtualRestApiRoot + "\";");

		var dayNames = culture.DateTimeFormat.DayNames;
		sb.Append("msweb_dayNames = [");
		for (int i = 0; i < dayNames.Length; i++) {
			if (i != 0) {
				sb.Append(", ");
			}
			sb.Append("\"" + JsonHelper.JsonEncode(dayNames[i]) + "\"");
		}
		sb.AppendLine("];");

		var abbrDayNames = culture.DateTimeFormat.AbbreviatedDayNames;
		sb.Append("msweb_abbrDayNames = [");
		for (int i = 0; i < abbrDayNames.Length; i++) {
			if (i != 0) {
				sb.Append(", ");
			}
			sb.Append("\"" + JsonHelper.JsonEncode(abbrDayNames[i]) + "\"");
		}
		sb.AppendLine("];");

		// MonthNames has thirteen entries, the last one empty for twelve-month calendars, and all
		// of them are written.
		var monthNames = culture.DateTimeFormat.MonthNames;
		sb.Append("msweb_monthNames = [");
		for (int i = 0; i < monthNames.Length; i++) {
			if (i != 0) {
				sb.Append(", ");
			}
			sb.Append("\"" + JsonHelper.JsonEncode(monthNames[i]) + "\"");
		}
		sb.AppendLine("];");

		sb.AppendLine("msweb_firstDayOfWeek = " + ((int)culture.DateTimeFormat.FirstDayOfWeek).ToString() + ";");

		string webFormat;
		if (!WebDateFormats.TryGetValue(culture.DateTimeFormat.ShortDatePattern, out webFormat)) {
			webFormat = "yyyy-mm-dd";
		}
		sb.AppendLine("msweb_dateFormat = \"" + webFormat + "\";");

		// Outside the session callback Service is null, and no token is written.
		if (Service != null) {
			string sAntiXsrfToken = Service.SessionGetAntiXsrfToken();
			if (sAntiXsrfToken != null) {
				sb.AppendLine("msweb_antiXsrfToken = \"" + JsonHelper.JsonEncode(sAntiXsrfToken) + "\";");
			}
		}

		return new HtmlString(sb.ToString());
	}

	/// <summary>
	/// Subclasses return false to run WrappedProcessRequest with no session at all.
	/// </summary>
	protected virtual bool AuthenticationRequired { get { return true; } }

	void IRequestHandler.ProcessRequest(RequestContext context)
	{
		// Everything, culture setup included, runs inside one try, so any exception ends up in
		// HandleException.
		try {
			InternalSetThreadCultureAndUICulture(context);

			if (this.AuthenticationRequired) {
				MSBinaryString? mySessionID = null;
				bool bNewSessionID = false;
				bool sessionJustCreated = false;
				// A client can ask, by query parameter or header, that a session created just for
				// this request is not kept. In that case no cookie is set, and the session is
				// logged out afterwards.
				bool dontKeepSession = context.RequestQueryString["g-dontkeepsession"] == "1"
					|| context.RequestHeaders["X-MS-DontKeepSession"] == "1";

				// Authenticate
				string sCookieSessionID = context.GetRequestCookieValue(HandlerBase.CookieSessionID);
				// The session cookie is tried first. A value that MSBinaryString cannot parse is
				// ignored.
				if (sCookieSessionID != null) {
					try {
						mySessionID = new MSBinaryString(sCookieSessionID);
					} catch {
					}
				}
				// The sid query parameter is the fallback. A session taken from it counts as new,
				// so it is turned into a cookie below.
				if (mySessionID == null) {
					string sSessionIDFromQuery = context.RequestQueryString["sid"];
					if (sSessionIDFromQuery != null) {
						try {
							mySessionID = new MSBinaryString(sSessionIDFromQuery);
							bNewSessionID = true;
						} catch {
						}
					}
				}
				// A known ID is checked with a keep-alive call. A login failure discards the ID,
				// so the request falls through to fresh authentication.
				if (mySessionID != null) {
					try {
						// KeepAlive can only succeed, if the session belongs to a non-anonymous connect
						this.ServiceClient.SessionInvoke(new ClientIdentity(context.RemoteEndPoint), mySessionID.Value, delegate(IServerProxy service) {
							service.SessionKeepAlive();
						});
					} catch (ServerLoginFailedException) {
						mySessionID = null;
					}
				}
				if (mySessionID == null) {
					// The first character of the first path segment picks the login scheme: b for
					// Basic, n for Negotiate. Any other start leaves the request anonymous, and
					// without a session it is redirected to login.
					if (context.RequestFPath.Length > 0) {
						AuthenticationSchemes auth;
						switch (context.RequestFPath[0][0]) {
							case 'b':
								auth = AuthenticationSchemes.Basic;
								break;
							case 'n':
								auth = AuthenticationSchemes.Negotiate;
								break;
							default:
								auth = AuthenticationSchemes.Anonymous;
								break;
						}
						if (auth == AuthenticationSchemes.Basic || auth == AuthenticationSchemes.Negotiate) {
							mySessionID = InternalAuthenticate(context, auth);
							if (mySessionID == null) {
								context.WriteResponse401NotAuthorized();
								return;
							} else {
								bNewSessionID = true;
								sessionJustCreated = true;
							}
						}
					}
				}

				// No session and no login scheme: redirect to the login page under the /a/ prefix.
				if (mySessionID == null) {
					context.WriteResponse302Redirect(GetVirtualRoot(AuthenticationSchemes.Anonymous) + "/login/");
				} else {
					// Only newly obtained IDs become a cookie. An ID that already came from the
					// cookie is not written again.
					if (bNewSessionID && !dontKeepSession) {
						SetSessionCookie(context, mySessionID.Value);
					}

					this.ServiceClient.SessionInvoke(new ClientIdentity(context.RemoteEndPoint), mySessionID.Value, delegate(IServerProxy service) {
						// Service and SessionID are cleared in the finally block, so they do not
						// outlive this callback even when the handler throws.
						this.SessionID = mySessionID;
						this.Service = service;
						try {
							WrappedProcessRequest(context);
						} finally {
							this.SessionID = null;
							this.Service = null;

							// If the session was only attached in this request and .Invoke() called
							// this inner function directly, we have to close the session on our own.
							if (sessionJustCreated && dontKeepSession) {
								service.SessionLogout();
							}
						}
					});
				}

			} else {
				// Handlers that need no authentication run with both values cleared.
				this.SessionID = null;
				this.Service = null;
				WrappedProcessRequest(context);
			}

		} catch (Exception ex) {
			HandleException(ex, context);
		}
	}

	/// <summary>
	/// Implemented by each handler. When authentication is required, it is called with Service and
	/// SessionID set.
	/// </summary>
	public abstract void WrappedProcessRequest(RequestContext context);

	protected bool ValidateAntiXsrfToken(string antiXsrfToken)
	{
		// Expects an attached session, since it compares against the current session's token. A
		// null token is rejected.
		if (antiXsrfToken == null) {
			return false;
		}
		return antiXsrfToken == this.Service.SessionGetAntiXsrfToken();
	}

	protected void ValidateAntiXsrfToken(System.Collections.Specialized.NameValueCollection postData)
	{
		// Throws unless a session is attached and the posted _antiXsrfToken, after normalization,
		// equals the session's token.
		bool allowPost = false;
		if (this.Service != null) {
			string antiXsrfToken = StringHelper.Normalize(postData["_antiXsrfToken"]);
			if (antiXsrfToken != null) {
				allowPost = antiXsrfToken == this.Service.SessionGetAntiXsrfToken();
			}
		}
		if (!allowPost) {
			throw new Exception("Invalid Anti-XSRF token value.");
		}
	}

	protected virtual void HandleException(Exception ex, RequestContext context)
	{
		HttpListenerException httpListenerExcepion = ex as HttpListenerException;
		if (httpListenerExcepion != null && httpListenerExcepion.ErrorCode == NetworkErrorCodes.ErrorConnectionNoLongerValid) {
			// This is not really an error. The client connection has been closed
			// and all output will be discarded; there must be a HttpListenerException
			// which was thrown into our handler.
			Logger.Warn("Request is gone (HandlerBase::HandleException)");
			return;
		}

		int statusCode;
		// LoginDisabledBySafeModeException maps to 503, LoginDelayedException to 401, and every
		// other exception to 500.
		if (ex is LoginDisabledBySafeModeException) {
			statusCode = 503;
		} else if (ex is LoginDelayedException) {
			statusCode = 401;
		} else {
			statusCode = 500;
		}

		string sMessage;
		ExceptionFormatter.Analyze(ex, out sMessage, out _);

		// Clients that send the X-RalviRio-User-Agent header get plain text with a leading dash.
		// For a delayed login, they get a JSON body instead when their feature switch header
		// includes LoginDelay. Browsers get the MessageBox.html template, with the message
		// converted to HTML.
		if (context.RequestHeaders["X-RalviRio-User-Agent"] != null) {
			if (ex is LoginDelayedException && FeatureSwitches.ContainsFeature(context.RequestHeaders, FeatureSwitches.ld.LoginDelay)) {
				context.WriteResponse(statusCode, "application/json", AddinJsonErrorResponse.GetSerializedResponseFromException(ex));
			} else {
				context.WriteResponse(statusCode, "text/plain", "-" + sMessage);
			}
		} else {
			string sContent = GetTemplate("MessageBox.html");
			sContent = sContent.Replace("{type}", "error");
			sContent = sContent.Replace("{message}", JsonHelper.ConvertPlainTextToHtml(sMessage));
			context.WriteResponse(statusCode, "text/html", sContent);
		}
	}

	protected static void SetTemplateValue(ref string str, string placeholder, string value)
	{
		// Every occurrence of the placeholder is replaced, and a null value clears it.
		str = str.Replace("{" + placeholder + "}", value ?? string.Empty);
	}

	public DisplayedMessage OpenMessageForDisplay(int gid, long mid)
	{
		// Goes through the current session's Service, so it needs a session attached.
		return MessageService.OpenMessageForDisplay(Service, gid, mid);
	}

	/// <summary>
	/// Returns time zone information from cookies.
	/// </summary>
	public static TimeZoneInfo GetTimeZoneInfo(RequestContext context)
	{
		// $Local and $UTC are special values, and any other value is looked up as a system time
		// zone ID. An unknown ID is logged and Local is returned, as when the cookie is missing.
		string value = context.GetRequestCookieValue(HandlerBase.CookieTimeZoneId);
		if (value != null) {
			try {
				switch (value) {
					case "$Local":
						return TimeZoneInfo.Local;
					case "$UTC":
						return TimeZoneInfo.Utc;
					default:
						return TimeZoneInfo.FindSystemTimeZoneById(value);
				}
			} catch (Exception ex) {
				Logger.Exception("HandlerBase.GetTimeZoneInfo", ex);
			}
		}
		return TimeZoneInfo.Local;
	}

	public bool IsOutlook {
		get {
			string[] p = RequestContext.Current.RequestFPath;
			if (p != null) {
				if (p.Length >= 2 && p[1].StartsWith("outlook-", StringComparison.Ordinal)) {
					return true;
				}
				if (p.Length >= 3 && p[2].StartsWith("outlook", StringComparison.Ordinal)) {
					return true;
				}
			}
			return false;
		}
	}

	protected void WriteJsonResponse<T>(RequestContext context, HttpStatusCode statusCode, T response)
		where T : class
	{
		// The body is serialized to memory first, so it is complete before the status and content
		// type are written.
		using (MemoryStream stream = new MemoryStream()) {
			JsonSerializer2.WriteToStream(stream, response);
			context.WriteResponse((int)statusCode, "application/json", stream);
		}
	}

}
