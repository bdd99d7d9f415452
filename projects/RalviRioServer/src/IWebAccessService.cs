/*
 * The web access entry points: login and MFA unlock, session invocation, web version and branding,
 * and OpenID authentication session calls, each addressed by instanceID. In this file
 * AuthenticationType2 is an alias for RalviRio.Common.Communication.AuthenticationSessionType, so
 * UserGetAuthenticationType returns that type.
 */
using System;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal interface IWebAccessService
{
	/// <summary>
	/// Same shape as IManagementServer.Login: userName is passed by ref, and mfaCodeRequired and
	/// mfaSecret are returned as out values.
	/// </summary>
	MSBinaryString? Login(string instanceID, RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);
	bool UnlockSessionWithMfaCode(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);
	/// <summary>
	/// Runs a callback with a SessionContext for the given session and returns nothing. InvokeRaw
	/// below instead passes a method name and a request stream and returns a response stream.
	/// </summary>
	void Invoke(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<SessionContext> action);
	MSMemoryStream InvokeRaw(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream);

	/// <summary>
	/// WebVersion and WebBranding are read-only properties.
	/// </summary>
	string WebVersion { get; }
	WebBranding2 WebBranding { get; }

	AuthenticationSession2 AuthenticationSessionCreate(string instanceID, RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(string instanceID, MSBinaryString sessionId, string idToken, string authorizationCode);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenIDFromCode(string instanceID, MSBinaryString sessionId, string code);
	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(string instanceID, MSBinaryString sessionId, string error, string errorDescription);
	AuthenticationSessionState3 AuthenticationSessionState(string instanceID, MSBinaryString sessionId, bool keepSession);
	string AuthenticationSessionGetProviderRedirect(string instanceID, OpenIdState openIDState);
	AuthenticationType2 UserGetAuthenticationType(string instanceID, string username);
}
