/*
 * Management server operations. Server-level calls cover ping, status, active instances and
 * directories. Instance administration covers create, control, lock, unlock, freeze and thaw.
 * Per-instance login, MFA unlock, invocation and OpenID session calls name their target by
 * instanceID. IContextualManagementServer has the same methods with a leading TContext.
 */
using RalviRio.Core;

internal interface IManagementServer
{
	void Ping();
	ServiceStatus2 GetServiceStatus();
	InstanceInfo[] GetActiveInstances();
	void CreateInstance(string instanceID, InstanceConfig config, string adminPassword);
	void ControlInstance(string instanceID, ServiceControlCode controlCode);
	void LockInstance(string instanceID);
	void UnlockInstance(string instanceID);
	/// <summary>
	/// Takes arrays, so several instances can be frozen or thawed in one call.
	/// </summary>
	void FreezeInstances(string[] instanceIDs, bool isLongRunning);
	void ThawInstances(string[] instanceIDs);
	/// <summary>
	/// Unlike IInstanceHost.Login, there is no authenticatedCloud parameter; the instanceID selects
	/// the instance.
	/// </summary>
	MSBinaryString? Login(string instanceID, RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);
	bool UnlockSessionWithMfaCode(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);
	MSMemoryStream Invoke(string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_);
	/// <summary>
	/// Directory calls take only a path, with no instance ID.
	/// </summary>
	void CreateDirectory(string path);
	DirectoryEntry[] GetDirectories(string path);
	AuthenticationSession2 AuthenticationSessionCreate(string instanceID, RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(string instanceID, MSBinaryString sessionId, string idToken, string authorizationCode);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenIDFromCode(string instanceID, MSBinaryString sessionId, string code);
	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(string instanceID, MSBinaryString sessionId, string error, string errorDescription);
	AuthenticationSessionState3 AuthenticationSessionState(string instanceID, MSBinaryString sessionId, bool keepSession);
	string AuthenticationSessionGetProviderRedirect(string instanceID, OpenIdState openIDState);
	AuthenticationType2 UserGetAuthenticationType(string instanceID, string username);
}
