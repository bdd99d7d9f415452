/*
 * Operations that one instance host exposes for a single instance, so no method takes an instance
 * ID. The operations cover lifecycle (create, environment info, start, stop, freeze, thaw), login
 * with MFA, method invocation by name, status, and OpenID authentication sessions. The interface
 * is public, unlike the other interfaces in these files.
 */
using RalviRio.Core;

public interface IInstanceHost
{
	void Ping();
	void Create(string baseDirectory, string adminPassword);
	void SetInstanceEnvironmentInfo(InstanceEnvironmentInfo instanceEnvironmentInfo);
	/// <summary>
	/// Start receives the base directory along with the VSS writer flag, the index exclusion flag
	/// and the safe-mode flag.
	/// </summary>
	void Start(string baseDirectory, bool vssWriterEnabled, bool vssWriterExcludeIndexes, bool safeMode);
	void Stop();
	/// <summary>
	/// Freeze takes an isLongRunning hint, and Thaw is its counterpart with no arguments.
	/// </summary>
	void Freeze(bool isLongRunning);
	void Thaw();
	/// <summary>
	/// Unlike the management server Login, this one takes an authenticatedCloud flag.
	/// </summary>
	MSBinaryString? Login(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, bool authenticatedCloud, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);
	bool UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);
	MSMemoryStream Invoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_);
	ServiceStatus GetServiceStatus();
	AuthenticationSession2 AuthenticationSessionCreate(RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenIDFromCode(MSBinaryString sessionId, string code);
	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription);
	AuthenticationSessionState3 AuthenticationSessionState(MSBinaryString sessionId, bool keepSession);
	string AuthenticationSessionGetProviderRedirect(OpenIdState openIDState);
	AuthenticationType2 UserGetAuthenticationType(string username);
}
