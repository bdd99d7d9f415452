extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// Web access behind the licence check: while the licence is not valid (the licence stand-in always refuses),
	/// RestHandlerFactory answers every page with the licence-expired error instead of its handler.
	/// </summary>
	public class WebAccessLicenceTests
	{
		private sealed class UnlicensedServer : server::ServiceClient2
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

		[Fact]
		public void UnlicensedWebAccessAnswersLicenceExpired()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			string root = "http://localhost:" + port + "/";
			var listener = new server::HttpPrefixListener(new[] { root }, new server::RestHandlerFactory(new UnlicensedServer()));
			listener.Start();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(root + "a/1/search/");
			request.Accept = "application/json";
			request.Timeout = 10000;
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = (HttpWebResponse)ex.Response;
			}
			using (response)
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				Assert.Contains("2005", reader.ReadToEnd());
			}
		}
	}
}
