/*
 * Serves the login page and handles its form post. A GET pre-fills the user name from the query
 * string or from the last-user-name cookie, and offers Windows authentication unless the edition
 * is ServiceProviderEdition. A POST checks the fields and calls ServiceClient.SessionLogin. If
 * that succeeds, it sets the session cookie and a long-lived user-name cookie, then redirects to
 * VirtualRoot. Every other path logs out any session named by the incoming session cookie, blanks
 * that cookie, and renders Login.html with the message box chosen by sBoxState.
 */
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Web;
using System;
using System.Net;

/// <summary>
/// Handler for login requests (no suffix).
/// </summary>
sealed class LoginHandler : HandlerBase {

	/// <summary>
	/// Maximum user name length in characters. A posted name that is longer gets "#boxFailed"
	/// without any login attempt.
	/// </summary>
	const int maxLength = 255;

	public LoginHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{
	}

	protected override bool AuthenticationRequired { get { return false; } }

	public override void WrappedProcessRequest(RequestContext context)
	{
		// When IsUrlVersionCorrect returns false, the client is redirected to the login path under
		// VirtualRoot and nothing else in this method runs.
		if (!this.IsUrlVersionCorrect(context)) {
			context.WriteResponse302Redirect(this.VirtualRoot + "/login/");
			return;
		}

		// Read POST-data or cookies
		string sUserName;
		string sPassword;
		bool bPOST = context.RequestHttpMethod == "POST";
		bool bWindowsAuthenticationEnabled = false;
		if (bPOST) {

			var postData = context.GetRequestPostData(System.Text.Encoding.UTF8);

			sUserName = StringHelper.Normalize(postData["u"]);
			sPassword = postData["p"];
			// An empty password is treated as missing, so the POST branch below shows
			// "#boxIncomplete" rather than trying to log in.
			if (sPassword == string.Empty) {
				sPassword = null;
			}

		} else {

			sUserName = StringHelper.Normalize(context.RequestQueryString["u"]);

			sPassword = null;
			// Windows authentication is offered only on GET. A page rendered after a failed POST
			// always sends "false".
			bWindowsAuthenticationEnabled = ServiceClient.ProductType != ProductType.ServiceProviderEdition;

			if (sUserName == null) {
				try {
					sUserName = context.GetRequestCookieValue(HandlerBase.CookieLastUserName);
					// The cookie holds "base64-encoded:" followed by the Base64 of the UTF-8 name,
					// as the success branch writes it. Values without the prefix are used
					// unchanged. If decoding throws, the empty catch leaves sUserName holding the
					// raw cookie text.
					if (sUserName != null && sUserName.StartsWith("base64-encoded:", StringComparison.Ordinal)) {
						sUserName = StringHelper.Normalize(System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(sUserName.Substring("base64-encoded:".Length))));
					}
				} catch {
				}
			}
		}

		// An empty string shows no message box. Otherwise this is the element selector the
		// template reveals.
		string sBoxState = "";

		if (bPOST) {
			if (sUserName == null || sPassword == null) {
				// Required parameter missing
				sBoxState = "#boxIncomplete";
			} else if (sUserName.Length > maxLength) {
				// Limit the length of the username string
				sBoxState = "#boxFailed";
			} else if (sUserName.ToLowerInvariant() == "admin"
				&& sPassword.ToLowerInvariant() == "admin"
				&& !System.Net.IPAddress.IsLoopback(RequestContext.Current.RemoteEndPoint.Address)) {

				// Logging in as admin/admin (case-insensitive) from any non-loopback address is
				// refused before SessionLogin is called.
				sBoxState = "#boxFailedInitCred";
			} else {

				string sRealUserName = sUserName;
				// sRealUserName goes by ref so SessionLogin can replace it, but the cookie below
				// stores the name as typed. A null session ID means the login failed.
				MSBinaryString? sessionID = this.ServiceClient.SessionLogin(new ClientIdentity(context.RemoteEndPoint), ref sRealUserName, sPassword, null, null, context.RequestUserAgent, null, null, out _, out _);

				if (sessionID != null) {

					SetSessionCookie(context, sessionID.Value);

					// Remember the user name after a successful login
					var userNameCookie = new Cookie(CookieLastUserName, "base64-encoded:" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sUserName ?? string.Empty)), "/") {
						// The far-off expiry keeps the remembered user name across browser
						// restarts.
						Expires = DateTime.UtcNow.AddDays(5000),
					};
					context.ResponseCookies.Add(userNameCookie);

					context.WriteResponse302Redirect(VirtualRoot);
					return;
				}

				sBoxState = "#boxFailed";
			}
		}

		// Logout the current session.
		try {
			// Keep client cookie in sync with server
			string oldSID = context.GetRequestCookieValue(HandlerBase.CookieSessionID);
			// Any session the browser still names is logged out on the server. A
			// ServerLoginFailedException from that call is ignored, and the outer catch swallows
			// every other failure, including parsing the cookie value.
			if (oldSID != null) {
				MSBinaryString sessionID = new MSBinaryString(oldSID);
				try {
					this.ServiceClient.SessionInvoke(new ClientIdentity(context.RemoteEndPoint), sessionID, delegate(IServerProxy service) {
						service.SessionLogout();
					});
				} catch (ServerLoginFailedException) {
					// ignore
				}
			}
		} catch {
		}

		// Overwrites the session cookie with an empty value so the browser stops sending the old
		// ID.
		var c = new Cookie(HandlerBase.CookieSessionID, "", "/") {
			Expires = DateTime.UtcNow.AddDays(30),
		};
		context.ResponseCookies.Add(c);

		// Print out login page
		string sContent = GetTemplate("Login.html");
		SetTemplateValue(ref sContent, "u", HtmlEncoder.Encode(sUserName));
		// The ServiceProviderEdition passes -1 as the SSL port and uses the branding colour, or a
		// default when that is null. Other editions pass the configured HTTPS port and a fixed
		// colour.
		if (EditionInfo.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition) {
			SetTemplateValue(ref sContent, "sslPort", HtmlEncoder.Encode("-1"));
			SetTemplateValue(ref sContent, "highlightColor", this.ServiceClient.WebBranding.HighlightColor ?? "#6aabce");
		} else {
			SetTemplateValue(ref sContent, "sslPort", HtmlEncoder.Encode(ServerConfiguration.Instance.EndpointHttps.Port.ToString() ?? "8462"));
			SetTemplateValue(ref sContent, "highlightColor", "#E65F1E");
		}
		SetTemplateValue(ref sContent, "strWebClientHintHeader", HtmlEncoder.Encode(SR.WebClientHintHeader));
		SetTemplateValue(ref sContent, "strWebClientHintBtnModern", HtmlEncoder.Encode(SR.WebClientHintBtnModern));
		SetTemplateValue(ref sContent, "strWebClientHintBtnLegacy", HtmlEncoder.Encode(SR.WebClientHintBtnLegacy));
		SetTemplateValue(ref sContent, "strWebClientHintNote", HtmlEncoder.Encode(SR.WebClientHintNote));
		SetTemplateValue(ref sContent, "strUserName", HtmlEncoder.Encode(SR.LoginUserName));
		SetTemplateValue(ref sContent, "strPassword", HtmlEncoder.Encode(SR.LoginPassword));
		SetTemplateValue(ref sContent, "strLogin", HtmlEncoder.Encode(SR.LoginLogin));
		SetTemplateValue(ref sContent, "strAbout", HtmlEncoder.Encode(SR.LoginAbout));
		SetTemplateValue(ref sContent, "strWindowsAuth", HtmlEncoder.Encode(SR.LoginWindowsAuthentication));
		SetTemplateValue(ref sContent, "urlWindowsAuth", GetVirtualRoot(AuthenticationSchemes.Negotiate));
		SetTemplateValue(ref sContent, "strFailed", HtmlEncoder.Encode(SR.LoginFailed));
		SetTemplateValue(ref sContent, "strFailedInitCred", HtmlEncoder.Encode(SR.LoginFailedInitCred));
		SetTemplateValue(ref sContent, "strIncomplete", HtmlEncoder.Encode(SR.LoginIncomplete));
		// Fills in the sBoxState chosen above, either empty or one of "#boxIncomplete",
		// "#boxFailed" and "#boxFailedInitCred".
		SetTemplateValue(ref sContent, "boxToBeShown", sBoxState);
		SetTemplateValue(ref sContent, "windowsAuthenticationEnabled", bWindowsAuthenticationEnabled ? "true" : "false");
		context.WriteResponse(440, "text/html", sContent);
	}

}
