/*
 * The archive service (a ServiceHost) as the web, management API, REST and IMAP listeners reach it
 * (ServiceClient2): each call goes to the host; a raw RPC request runs through ApiDispatcher in the
 * caller's session, as the TCP listener's requests do.
 */
using System;
using System.IO;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal sealed class ServiceAdapter : ServiceClient2
{
	private readonly ServiceHost _host;
	private readonly WebBranding2 _webBranding = new WebBranding2();

	public ServiceAdapter(ServiceHost host)
	{
		_host = host ?? throw new ArgumentNullException(nameof(host));
	}

	public MSBinaryString? SessionLogin(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret)
	{
		return _host.SessionLogin(remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, LoginFlags.None, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
	}

	public void SessionInvoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<SessionContext> action)
	{
		_host.SessionInvoke(remoteInfo, sessionID, action);
	}

	public MSMemoryStream SessionInvokeRaw(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream)
	{
		ProcessStatistics2.IncrementRemoteProcedureCalls(1);

		MSMemoryStream responseStream = null;
		_host.SessionInvoke(remoteInfo, sessionID, session =>
		{
			responseStream = new MSMemoryStream();
			try
			{
				requestStream.Seek(0, SeekOrigin.Begin);
				ApiDispatcher.Invoke(session, method, new BinaryReader(requestStream), new BinaryWriter(responseStream));
			}
			catch
			{
				DisposeHelper.DisposeAndNull(ref responseStream);
				throw;
			}
		});
		return responseStream;
	}

	public AuthenticationSession2 AuthenticationSessionCreate(RemoteClientInfo remoteInfo, AuthenticationSessionRequest request)
	{
		return _host.AuthenticationSessionCreate(remoteInfo, request);
	}

	public OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string code)
	{
		return _host.AuthenticationSessionAuthenticateOpenID(sessionId, code);
	}

	public OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode)
	{
		return _host.AuthenticationSessionAuthenticateOpenID(sessionId, idToken, authorizationCode);
	}

	public OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription)
	{
		return _host.AuthenticationSessionOpenIDFailed(sessionId, error, errorDescription);
	}

	public AuthenticationSessionState3 AuthenticationSessionState(MSBinaryString sessionId, bool keepSession)
	{
		return _host.AuthenticationSessionState(sessionId, keepSession);
	}

	public string AuthenticationSessionGetProviderRedirect(OpenIdState openIDState)
	{
		return _host.AuthenticationSessionGetProviderRedirect(openIDState);
	}

	public AuthenticationType2 UserGetAuthenticationType(string username)
	{
		return _host.UserGetAuthenticationType(username);
	}

	public bool UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
	{
		return _host.UnlockSessionWithMfaCode(remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
	}

	public bool LicenseIsValid => _host.LicenseIsValid;

	public RalviRio.Common.Types.ProductType ProductType => _host.ProductType;

	public string WebVersion => MSEnv.AppVersion;

	public WebBranding2 WebBranding => _webBranding;
}
