extern alias server;

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using RalviRio.Common.Communication;
using RalviRio.Core;
using Xunit;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

namespace RalviRio.Tests.ServerRest
{
	/// <summary>
	/// The REST API as RestApiHost starts it (WebApiConfigurator: controllers, dependency injection checked by
	/// container.Verify, AutoMapper profiles checked by AssertConfigurationIsValid) on localhost: the derefer redirect
	/// follows only a URL the server registered with its token, and a session controller refuses a request without
	/// token.
	/// </summary>
	public class RestApiTests
	{
		// The server is not asked by these requests (no login); only RestApiHost's argument checks need one.
		private sealed class NoServer : server::ServiceClient2
		{
			private static Exception NotAsked() => new NotSupportedException();
			public MSBinaryString? SessionLogin(server::RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret) => throw NotAsked();
			public void SessionInvoke(server::RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<server::SessionContext> action) => throw NotAsked();
			public MSMemoryStream SessionInvokeRaw(server::RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream) => throw NotAsked();
			public server::AuthenticationSession2 AuthenticationSessionCreate(server::RemoteClientInfo remoteInfo, server::AuthenticationSessionRequest request) => throw NotAsked();
			public server::OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string code) => throw NotAsked();
			public server::OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode) => throw NotAsked();
			public server::OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription) => throw NotAsked();
			public AuthenticationSessionState3 AuthenticationSessionState(MSBinaryString sessionId, bool keepSession) => throw NotAsked();
			public string AuthenticationSessionGetProviderRedirect(server::OpenIdState openIDState) => throw NotAsked();
			public AuthenticationType2 UserGetAuthenticationType(string username) => throw NotAsked();
			public bool UnlockSessionWithMfaCode(server::RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken) => throw NotAsked();
			public bool LicenseIsValid => false;
			public RalviRio.Common.Types.ProductType ProductType => RalviRio.Common.Types.ProductType.Server;
			public string WebVersion => string.Empty;
			public server::WebBranding2 WebBranding => null;
		}

		private static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private static HttpWebResponse Get(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.AllowAutoRedirect = false;
			request.Timeout = 20000;
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				return (HttpWebResponse)ex.Response;
			}
		}

		[Fact]
		public void DereferFollowsOnlyRegisteredUrlsAndArchivesNeedAToken()
		{
			string root = "http://localhost:" + FreePort() + "/" + server::JsonConfig.ApiRoutes.Endpoint + "/";
			var options = new Microsoft.Owin.Hosting.StartOptions();
			options.Urls.Add(root);
			using (Microsoft.Owin.Hosting.WebApp.Start(options, app => server::WebApiConfigurator.ConfigureWebApi(app, new NoServer())))
			{
				string target = "https://example.org/help";
				string query = server::UrlValidator.Instance.ProtectAndRegisterUrl(target);

				using (HttpWebResponse response = Get(root + "derefer" + query))
				{
					Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
					Assert.Equal(target, response.Headers["Location"]);
				}

				using (HttpWebResponse response = Get(root + "derefer?url=" + Uri.EscapeDataString("https://example.org/other") + "&token=x"))
				{
					Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				}

				using (HttpWebResponse response = Get(root + "archives"))
				{
					Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
				}
			}
		}
	}
}
