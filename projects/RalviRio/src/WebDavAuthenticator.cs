/*
 * Signs a client in to an Exchange WebDAV URL and then applies that sign-in to later
 * HttpWebRequests. Initialize first sends an unauthenticated PROPFIND and maps its status to basic
 * or form-based sign-in. For basic it confirms a NetworkCredential with a second PROPFIND. For
 * form-based it posts the login form, rebuilds a cookie header from the reply and confirms it with
 * a PROPFIND. The result is kept as either credentials or fbacookies, and SetWebRequestParams,
 * which needs Initialize to have succeeded, copies whichever is set onto a request. Every request
 * disables redirects and registers the certificate callback, unregistering it in finally.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;

/// <summary>
/// Simplifies WebDAV (Exchange) authentication.
/// </summary>
/// <remarks>
/// <para>
/// This class simplifies authentication when using <see cref="System.Net.HttpWebRequest"/>
/// class to access a WebDAV (Exchange) server.
/// </para>
/// </remarks>
internal sealed class WebDavAuthenticator
{
	#region Public members

	/// <summary>
	/// Creates a new instance of the <see cref="WebDavAuthenticator"/> class.
	/// </summary>
	/// <param name="url">
	/// WebDAV URL, e.g. "https://mail.example.com/exchange/mailbox".
	/// </param>
	/// <exception cref="ArgumentNullException"><paramref name="url"/> is <b>null</b>.</exception>
	/// <param name="connectionGroupName">name of connection group</param>
	public WebDavAuthenticator(string url, string connectionGroupName, RemoteCertificateValidationCallback serverCertificateValidationCallback)
	{
		if (url == null)
			throw new ArgumentNullException("url");

		this.url = url;
		_connectionGroupName = connectionGroupName;
		_serverCertificateValidationCallback = serverCertificateValidationCallback;
	}

	/// <summary>
	/// Detects the WebDAV authentication type and authenticates.
	/// </summary>
	/// <param name="userName">
	/// User name.
	/// </param>
	/// <param name="password">
	/// Password.
	/// </param>
	public void Initialize(string userName, string password)
	{
		// detect authentication type
		authType = DetectAuthType();

		// initialize authentication
		switch (authType) {
			// Null here means the server refused the credentials with 401 or 500; the exception
			// then carries no form-based text.
			case AuthType.Basic:
				credentials = PerformBasicAuth(userName, password);
				if (credentials == null)
					throw new UnauthorizedException(false);
				break;
			case AuthType.FormBased:
				// Null means no login path produced cookies or the cookie check failed; the
				// exception adds the form-based explanation.
				fbacookies = PerformFormBasedAuth(userName, password);
				if (fbacookies == null)
					throw new UnauthorizedException(true);
				break;
			// Any other value leaves both credentials and fbacookies null, so SetWebRequestParams
			// then throws.
			default:
				break;
		}
	}

	/// <summary>
	/// Sets request parameters.
	/// </summary>
	/// <remarks>
	/// This method must be called before the actual request is performed.
	/// </remarks>
	public void SetWebRequestParams(HttpWebRequest request)
	{
		// Cookies take precedence, though Initialize only ever fills one of the two; they go in as
		// a raw Cookie header, not through a CookieContainer.
		if (fbacookies != null) {
			request.Headers["Cookie"] = fbacookies;
		} else if (credentials != null) {
			request.Credentials = credentials;
			// After one request to a URI authenticates, PreAuthenticate sends the Authorization
			// header with later requests to it, saving a 401 round trip; connection sharing lets
			// those requests reuse the authenticated connection.
			request.PreAuthenticate = true;
			request.UnsafeAuthenticatedConnectionSharing = true;
		} else {
			throw new InvalidOperationException("WebDavAuth is not initialized.");
		}
	}

	#endregion

	#region Private members

	/// <summary>
	/// Every outcome other than 440, 401 or 207 ends in an exception, so this only ever returns
	/// Basic or FormBased.
	/// </summary>
	private AuthType DetectAuthType()
	{
		Logger.Info("Detecting WebDAV authentication type for $", url);

		// build request
		byte[] requestData = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><propfind xmlns=\"DAV:\"><prop><id /></prop></propfind>");
		HttpWebRequest request = HttpRequestFactory.CreateHttpWebRequest(url, _connectionGroupName, 0);
		CertificateCallbacks.RegisterServerCertificateValidationCallback(request, _serverCertificateValidationCallback);
		try {
			request.Method = "PROPFIND";
			// Redirects are not followed, so a 302 to https can be recognised below instead of
			// being chased.
			request.AllowAutoRedirect = false;
			// The length is fixed before writing and chunking is off, so exactly this many bytes
			// must be written to the stream.
			request.ContentLength = requestData.Length;
			request.ContentType = "text/xml";
			request.SendChunked = false;
			// Depth 0 limits the query to the resource itself, and Brief asks Exchange for a
			// reduced response.
			request.Headers["Depth"] = "0";
			request.Headers["Brief"] = "t";
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
			request.KeepAlive = false;

			// send data
			using (Stream s = request.GetRequestStream()) {
				s.Write(requestData, 0, requestData.Length);
			}

			// analyze response
			using (HttpWebResponse response = InternalGetResponse(request)) {

				// Forms-based Authentication
				if (response.StatusCode == (HttpStatusCode)440) {
					Logger.Info("PROPFIND request returned 440. Assuming that form-based auth is enabled.");
					return AuthType.FormBased;
				}

				// Basic Authentication
				if (response.StatusCode == HttpStatusCode.Unauthorized) {
					Logger.Info("PROPFIND request returned 401. Assuming that basic auth is enabled.");
					return AuthType.Basic;
				}

				// HTTPS Required
				if (response.StatusCode == HttpStatusCode.Forbidden) {
					// A 403 counts as an https requirement only for an http URL; for an https URL
					// it falls through to the unexpected-status exception.
					if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) {
						// user must have entered http URL instead of https
						Logger.Info("PROPFIND request returned 403. Assuming that HTTPS is required.");
						throw new HttpsRequiredException();
					}
				}
				else if (response.StatusCode == HttpStatusCode.Found) {
					// some computers are configured to redirect all http requests to https
					string location = response.Headers["Location"];
					// A 302 means https only when an http URL is sent to an https Location; any
					// other redirect falls through as unexpected.
					if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && location != null && location.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
						Logger.Info("PROPFIND request redirected us to $. Assuming that HTTPS is required.", location);
						throw new HttpsRequiredException();
					}
				}
				else if (response.StatusCode == HttpStatusCode.NotFound) {
					Logger.Info("PROPFIND request returned 404. The data entered is not correct.");
					throw new IncorrectServerDataException((int)response.StatusCode);
				}
				else if ((int)response.StatusCode == 207) {
					// Fallback
					Logger.Info("PROPFIND request returned 207. Assuming that basic auth is enabled.");
					return AuthType.Basic;
				}

				// Reached by 403 on https, other 302 redirects and every status not handled above.
				Logger.Info("PROPFIND request returned unexpected $.", (int)response.StatusCode);
				throw new UnexpectedStatusException((int)response.StatusCode);
			}
		}
		finally {
			CertificateCallbacks.UnregisterServerCertificateValidationCallback(request);
		}
	}

	/// <summary>
	/// Repeats the probe with credentials attached; a 207 proves them, and the same credential
	/// object is then kept for later requests.
	/// </summary>
	private ICredentials PerformBasicAuth(string userName, string password)
	{
		NetworkCredential credential = new NetworkCredential(userName, password);

		// build request
		byte[] requestData = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><propfind xmlns=\"DAV:\"><prop><id /></prop></propfind>");
		HttpWebRequest request = HttpRequestFactory.CreateHttpWebRequest(url, _connectionGroupName, 0);
		CertificateCallbacks.RegisterServerCertificateValidationCallback(request, _serverCertificateValidationCallback);
		try {
			request.Method = "PROPFIND";
			request.AllowAutoRedirect = false;
			request.ContentLength = requestData.Length;
			request.ContentType = "text/xml";
			request.SendChunked = false;
			request.Headers["Depth"] = "0";
			request.Headers["Brief"] = "t";
			request.Credentials = credential;
			request.PreAuthenticate = true;
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
			request.KeepAlive = false;

			// send data
			using (Stream s = request.GetRequestStream()) {
				s.Write(requestData, 0, requestData.Length);
			}

			// analyze response
			using (HttpWebResponse response = InternalGetResponse(request)) {

				if ((int)response.StatusCode == 207) {
					// OK
					Logger.Info("PROPFIND request with credentials returned 207. Authentication successful.");
					return credential;
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized) {
					// unauthorized
					Logger.Info("PROPFIND request with credentials returned 401. Access denied.");
					// Both 401 and 500 return null, which Initialize turns into
					// UnauthorizedException; only 404 and unknown statuses throw from here.
					return null;
				}
				else if (response.StatusCode == HttpStatusCode.NotFound) {
					// wrong URL
					Logger.Info("PROPFIND request with credentials returned 404. Mailbox not found.");
					throw new MailboxNotFoundException();
				}
				else if (response.StatusCode == HttpStatusCode.InternalServerError) {
					// we should expect Unauthorized, but Exchanges sometimes return InternalServerError instead
					Logger.Info("PROPFIND request with credentials returned 500. Assuming that access has been denied.");
					return null;
				}

				Logger.Info("PROPFIND request with credentials returned unexpected $.", (int)response.StatusCode);
				throw new UnexpectedStatusException((int)response.StatusCode);
			}
		}
		finally {
			CertificateCallbacks.UnregisterServerCertificateValidationCallback(request);
		}
	}

	/// <summary>
	/// Tries each known login path on the URL's server in turn and stops at the first 302 that
	/// yields a cookie header. It then reduces the cookies to sessionid and cadata and confirms
	/// them with a PROPFIND. Returns null when no attempt yields cookies or the check fails.
	/// </summary>
	private string PerformFormBasedAuth(string userName, string password)
	{
		if (url == null)
			throw new ArgumentNullException("url");

		if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			throw new ArgumentException("url");

		int rootEnd = url.IndexOf('/', 8);
		string root = rootEnd < 0 ? url : url.Substring(0, rootEnd);
		string cookies = null;
		string sessionId, cAData;
		foreach (string relurl in authRelUrls) {

			string authUrl = root + relurl;
			Logger.Info("Performing form-based auth. URL: $", authUrl);

			// build request 
			StringBuilder requestDataSb = new StringBuilder();
			// destination is the full WebDAV URL, URL-encoded. The user name and password are
			// escaped as ISO-8859-1 bytes, so non-ASCII characters become %XX sequences and the
			// ASCII conversion below loses nothing.
			requestDataSb.AppendFormat("destination=" + HttpUtility.UrlEncode(url));
			requestDataSb.AppendFormat("&flags=4");
			requestDataSb.AppendFormat("&username=" + HttpUtility.UrlEncode(userName, Encoding.GetEncoding("iso-8859-1")));
			requestDataSb.AppendFormat("&password=" + HttpUtility.UrlEncode(password, Encoding.GetEncoding("iso-8859-1")));
			requestDataSb.AppendFormat("&SubmitCreds=Log+On");
			requestDataSb.AppendFormat("&trusted=0");
			byte[] requestData = Encoding.ASCII.GetBytes(requestDataSb.ToString());
			HttpWebRequest request = HttpRequestFactory.CreateHttpWebRequest(authUrl, _connectionGroupName, 0);
			CertificateCallbacks.RegisterServerCertificateValidationCallback(request, _serverCertificateValidationCallback);
			try {
				request.Method = "POST";
				request.AllowAutoRedirect = false;
				// A fresh container per attempt keeps cookies from a failed path out of the next
				// one and collects the cookies this response sets.
				request.CookieContainer = new CookieContainer();
				request.ContentLength = requestData.Length;
				request.ContentType = "application/x-www-form-urlencoded";
				request.SendChunked = false;
				request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
				request.KeepAlive = false;

				// send data
				using (Stream s = request.GetRequestStream()) {
					s.Write(requestData, 0, requestData.Length);
				}

				// analyze response
				using (HttpWebResponse response = InternalGetResponse(request)) {

					// Any reply other than 302 moves on to the next path; the finally still
					// unregisters the callback.
					if (response.StatusCode != HttpStatusCode.Found) {
						Logger.Info("Server returned $. Expected 302.", (int)response.StatusCode);
						continue;
					}

					// Reads the cookies the 302 response stored for the login URL; a non-empty
					// header ends the loop, otherwise the next path is tried.
					cookies = request.CookieContainer.GetCookieHeader(new Uri(authUrl));
					if (!string.IsNullOrEmpty(cookies))
						break;
					cookies = null;
				}
			}
			finally {
				CertificateCallbacks.UnregisterServerCertificateValidationCallback(request);
			}
		}

		if (cookies == null) {
			Logger.Info("We haven't reveived any useful cookies. Assuming that the authentication failed.");
			return null;
		}

		Logger.Info("Server returned cookies.");

		// Sometimes server is returning multiple cookies like "sessionid=first; cadata=second, sessionid=first; cadata=second"
		// So process accordingly
		cAData = Regex.Replace(cookies, @"(.*)cadata=(.*)(.*)", "$2");
		// The greedy groups pick the last "sessionid=" and stop before the last ',' or ';' after
		// it, so the same input yields "A" and the rebuilt header is "sessionid=A; cadata=B".
		sessionId = Regex.Replace(cookies, @"(.*)sessionid=(.*)(,|;)(.*)", "$2");
		cookies = "sessionid=" + sessionId + "; " + "cadata=" + cAData;

		if (ValidateFBACookies(url, cookies))
			return cookies;

		return null;
	}

	/// <summary>
	/// Sends the rebuilt cookie header with a PROPFIND to the WebDAV URL. A 440 means the session
	/// was not accepted and returns false, and a 207 means signed in. A 404 means the mailbox path
	/// is wrong, and any other status throws.
	/// </summary>
	private bool ValidateFBACookies(string url, string cookies)
	{
		if (url == null)
			throw new ArgumentNullException("url");

		if (cookies == null)
			throw new ArgumentNullException("cookies");

		Logger.Info("Validating cookies.");

		// build request
		byte[] requestData = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><propfind xmlns=\"DAV:\"><prop><id /></prop></propfind>");
		HttpWebRequest request = HttpRequestFactory.CreateHttpWebRequest(url, _connectionGroupName, 0);
		CertificateCallbacks.RegisterServerCertificateValidationCallback(request, _serverCertificateValidationCallback);
		try {
			request.Method = "PROPFIND";
			request.AllowAutoRedirect = false;
			request.ContentLength = requestData.Length;
			request.ContentType = "text/xml";
			request.SendChunked = false;
			request.Headers["Depth"] = "0";
			request.Headers["Brief"] = "t";
			request.Headers["Cookie"] = cookies;
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
			request.KeepAlive = false;

			// send data
			using (Stream s = request.GetRequestStream()) {
				s.Write(requestData, 0, requestData.Length);
			}

			// analyze response
			using (HttpWebResponse response = InternalGetResponse(request)) {

				if ((int)response.StatusCode == 440) {
					Logger.Info("PROPFIND request with cookies returned 440. Access denied.");
					return false;
				}
				else if ((int)response.StatusCode == 207) {
					Logger.Info("PROPFIND request with cookies returned 207. Authentication successful.");
					return true;
				}
				else if (response.StatusCode == HttpStatusCode.NotFound) {
					Logger.Info("PROPFIND request with cookies returned 404. Mailbox not found.");
					throw new MailboxNotFoundException();
				}

				Logger.Info("PROPFIND request with cookies returned unexpected $.", (int)response.StatusCode);
				throw new UnexpectedStatusException((int)response.StatusCode);
			}
		}
		finally {
			CertificateCallbacks.UnregisterServerCertificateValidationCallback(request);
		}
	}

	/// <summary>
	/// HttpWebRequest throws WebException for 4xx and 5xx replies. Returning the attached response
	/// lets callers branch on 401, 404, 440 and so on. Only failures with no response, such as
	/// connection errors, propagate, and each caller's using disposes the response.
	/// </summary>
	private static HttpWebResponse InternalGetResponse(HttpWebRequest request)
	{
		try {
			return (HttpWebResponse)request.GetResponse();
		}
		catch (WebException ex) {
			if (ex.Response != null)
				return (HttpWebResponse)ex.Response;
			throw;
		}
	}

	private AuthType authType;
	/// <summary>
	/// Cookie header from form-based sign-in; set only after it passed ValidateFBACookies.
	/// </summary>
	private string fbacookies;
	/// <summary>
	/// Credentials confirmed by a 207; set only by basic sign-in.
	/// </summary>
	private ICredentials credentials;
	private string url;
	/// <summary>
	/// Login paths appended to the server root, tried in this order.
	/// </summary>
	private static string[] authRelUrls = new string[] {
		"/exchweb/bin/auth/owaauth.dll",
		"/owa/auth/owaauth.dll"
	};
	/// <summary>
	/// Given to the request factory for every request, so all of them use the same named connection
	/// group.
	/// </summary>
	private string _connectionGroupName;
	#endregion

	#region property _serverCertificateValidationCallback
	private RemoteCertificateValidationCallback _serverCertificateValidationCallback;
	#endregion
}
