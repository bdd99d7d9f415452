extern alias server;

using System;
using System.Net;
using System.Net.Sockets;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

namespace RalviRio.Tests
{
	/// <summary>
	/// What the tests of the server's listeners share: a free port on localhost, and an answer to a request whether
	/// it succeeded or not.
	/// </summary>
	internal static class TestHttp
	{
		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>A GET that does not follow redirects.</summary>
		public static HttpWebResponse Get(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.AllowAutoRedirect = false;
			request.Timeout = 20000;
			return Response(request);
		}

		/// <summary>The request's answer; an error status comes back as its answer too.</summary>
		public static HttpWebResponse Response(HttpWebRequest request)
		{
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				return (HttpWebResponse)ex.Response;
			}
		}
	}

	/// <summary>
	/// The server's client side as the web and REST hosts get it, for a server whose licence is not valid (as the
	/// licence stand-in has it); nothing else is asked of it by the tests using it.
	/// </summary>
	internal sealed class UnlicensedServer : server::ServiceClient2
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
		public server::WebBranding2 WebBranding => new server::WebBranding2();
	}
}
