/*
 * The archive service as the web, management API, REST and IMAP listeners use it: log-in, session
 * invocation (typed or as a raw RPC request), OpenID authentication sessions, the licence state and
 * the web branding. ServiceAdapter implements it over a ServiceHost.
 */
using System;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal interface ServiceClient2
{
	MSBinaryString? SessionLogin(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);

	void SessionInvoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<SessionContext> action);

	MSMemoryStream SessionInvokeRaw(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream);

	AuthenticationSession2 AuthenticationSessionCreate(RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);

	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string code);

	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode);

	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription);

	AuthenticationSessionState3 AuthenticationSessionState(MSBinaryString sessionId, bool keepSession);

	string AuthenticationSessionGetProviderRedirect(OpenIdState openIDState);

	AuthenticationType2 UserGetAuthenticationType(string username);

	bool UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);

	bool LicenseIsValid { get; }

	RalviRio.Common.Types.ProductType ProductType { get; }

	string WebVersion { get; }

	WebBranding2 WebBranding { get; }
}
