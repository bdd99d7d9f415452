/*
 * Shows the sign-in page and checks submitted credentials. A request that needs no sign-in is sent
 * to the client page. A GET pre-fills the user name from the query or from the remembered-name
 * cookie. A POST validates the input, and on success starts the web session, stores the name in a
 * long-lived cookie and redirects to the root. Every path that renders the page first ends any
 * session named by the "RalviRioGMT" cookie and blanks that cookie, then fills the template's
 * localized tokens and a failure script.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Web.Core;

namespace RalviRio.Web.Handlers
{
	public sealed class LoginHandler : HandlerBase
	{
		public LoginHandler( IRalviRioService serviceClient )
			: base( serviceClient )
		{

		}


		/// <summary>
		/// Returns false so that users who are not signed in can reach this page.
		/// </summary>
		protected override bool AuthenticationRequired
		{
			get { return false; }
		}


		public override void ProcessRequest( WebRequestContext context )
		{
			if ( !this.IsLoginPageRequired( context ) )
			{
				context.Redirect( this.VirtualRoot + "client/" );
				return;
			}

			bool isPostRequest = ( context.RequestHttpMethod == "POST" );

			bool noMoreRetries = false;
			string login;
			string password;

			if ( isPostRequest )
			{
				NameValueCollection postParams = context.GetPostParams( Encoding.UTF8 );

				login = UrlText.Decode( postParams[ "username" ] );
				password = postParams[ "password" ];

				// An empty password field counts as missing, so the submission leads to
				// loginIncomplete() rather than an authentication call.
				if ( password == String.Empty )
					password = null;
			}
			else
			{
				login = UrlText.Decode( context.RequestQueryString[ "username" ] );
				password = null;

				// Only GET requests set this flag; it renders as #RUNTIME# "1" for editions other
				// than ServiceProviderEdition.
				noMoreRetries = ( this.ServiceClient.ProductType != ProductType.ServiceProviderEdition );

				if ( login == null )
				{
					try
					{
						login = context.GetCookie( "RalviRioLogin" );

						// Remembered names written by this handler start with "!!!" followed by
						// Base64 of the UTF-8 name, which is URL-decoded after decoding. A value
						// without the prefix is used as it stands.
						if ( login != null && login.StartsWith( "!!!", StringComparison.Ordinal ) )
						{
							login = UrlText.Decode( Encoding.UTF8.GetString( Convert.FromBase64String( login.Substring( "!!!".Length ) ) ) );
						}
					}
					catch
					{
					}
				}
			}

			string loginFailedScript = "";

			if ( isPostRequest )
			{
				if ( login == null || password == null )
				{
					loginFailedScript = "loginIncomplete();";
				}
				else if ( login.Length > 255 )
				{
					loginFailedScript = "loginFailed();";
				}
				else if ( login.ToLowerInvariant() == "anonymous" &&
						  password.ToLowerInvariant() == "anonymous" &&
						  !IPAddress.IsLoopback( WebRequestContext.Current.RemoteEndPoint.Address ) )
				{
					// Do not allow anonymous login from outside the loopback interface.

					loginFailedScript = "loginDenied();";
				}
				else
				{
					string finalLogin = login;

					// finalLogin is passed by ref, so the service may change it, but the cookie
					// below stores the name exactly as typed.
					MSBinaryString? token = this.ServiceClient.AuthenticateUserForWebAccess( new ClientAddress( context.RemoteEndPoint ), ref finalLogin, password, null, null, context.RequestUserAgent, null );

					if ( token.HasValue )
					{
						this.SignedInWebSessionHook( context, token.Value );

						// Example: the name "alice" is stored as "!!!YWxpY2U=", which the GET
						// branch above decodes back to "alice". The cookie expires 5000 days from
						// now.
						var cookie = new Cookie( "RalviRioLogin",
												 "!!!" + Convert.ToBase64String( Encoding.UTF8.GetBytes( login ?? String.Empty ) ),
												 "/"
												 );
						cookie.Expires = DateTime.UtcNow.AddDays( 5000.0 );
						context.ResponseCookies.Add( cookie );

						context.Redirect( this.VirtualRoot );
						return;
					}
					else
					{
						loginFailedScript = "loginFailed();";
					}
				}
			}


			string gmtSession = "";
			try
			{
				// Rendering the sign-in page ends any earlier session named in this cookie. A
				// rejected login is ignored, and any other failure is swallowed, so the page still
				// renders.
				gmtSession = context.GetCookie( "RalviRioGMT" );
				if ( gmtSession != null )
				{
					MSBinaryString sessionID = new MSBinaryString( gmtSession );

					try
					{
						this.ServiceClient.AccessSessionAs( new ClientAddress( context.RemoteEndPoint ), sessionID, s => s.KillSession() );
					}
					catch ( ServerLoginFailedException )
					{
					}
				}
			}
			catch
			{
			}

			// The cookie is overwritten with an empty value, so a later request cannot present the
			// killed session ID again.
			Cookie sessionKillCookie = new Cookie( "RalviRioGMT", "", "/" );
			sessionKillCookie.Expires = DateTime.UtcNow.AddDays( 30.0 );
			context.ResponseCookies.Add( sessionKillCookie );


			string htmlFile = this.LoadTemplate( "Login.html" );

			HandlerBase.ReplaceToken( ref htmlFile, "username", HtmlText.Encode( login ) );

			if ( LicenseProtection.EditionInUse == ProductType.ServiceProviderEdition )
			{
				HandlerBase.ReplaceToken( ref htmlFile, "$siteText", HtmlText.Encode( "Archive Web Access" ) );
				HandlerBase.ReplaceToken( ref htmlFile, "$siteHighlightColor", this.ServiceClient.WebBranding.HighlightColor ?? "#333333" );
			}
			else
			{
				HandlerBase.ReplaceToken( ref htmlFile, "$siteText", HtmlText.Encode( "Archive Web Access" ) );
				HandlerBase.ReplaceToken( ref htmlFile, "$siteHighlightColor", "#096CB6" );
			}

			HandlerBase.ReplaceToken( ref htmlFile, "$clientHintHeader", HtmlText.Encode( ServiceStrings.WebClientHintHeader ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$clientHintBtnModern", HtmlText.Encode( ServiceStrings.WebClientHintBtnModern ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$clientHintBtnLegacy", HtmlText.Encode( ServiceStrings.WebClientHintBtnLegacy ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$clientHintNote", HtmlText.Encode( ServiceStrings.WebClientHintNote ) );

			HandlerBase.ReplaceToken( ref htmlFile, "$username", HtmlText.Encode( ServiceStrings.LoginUserName ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$password", HtmlText.Encode( ServiceStrings.LoginPassword ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$login", HtmlText.Encode( ServiceStrings.LoginLogin ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$about", HtmlText.Encode( ServiceStrings.LoginAbout ) );

			HandlerBase.ReplaceToken( ref htmlFile, "$windowsAuthentication", HtmlText.Encode( ServiceStrings.LoginWindowsAuthentication ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$showWindowsAuthentication", this.MakeAuthenticationSchemeFlag( AuthenticationSchemes.Negotiate ) );

			HandlerBase.ReplaceToken( ref htmlFile, "$loginFailed", HtmlText.Encode( ServiceStrings.LoginFailed ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$loginFailedInitCred", HtmlText.Encode( ServiceStrings.LoginFailedInitCred ) );
			HandlerBase.ReplaceToken( ref htmlFile, "$loginIncomplete", HtmlText.Encode( ServiceStrings.LoginIncomplete ) );

			// Injected unencoded; it is one of the fixed calls loginIncomplete(), loginFailed() or
			// loginDenied(), or empty.
			HandlerBase.ReplaceToken( ref htmlFile, "$loginScript", loginFailedScript );
			HandlerBase.ReplaceToken( ref htmlFile, "#RUNTIME#", noMoreRetries ? "1" : "0" );

			context.Send( 440, "text/html", htmlFile );
		}
	}
}
