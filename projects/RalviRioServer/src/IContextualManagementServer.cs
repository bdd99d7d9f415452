/*
 * Has the same 21 methods as IManagementServer, each with a caller-supplied TContext added first.
 * The server-level calls (ping, status, active instances, directories) take no instance ID.
 * Create, control, lock and per-instance session calls name their target by instanceID, and freeze
 * and thaw take arrays of IDs.
 */
using RalviRio.Core;

internal interface IContextualManagementServer<TContext>
{
	void Ping(TContext context);
	ServiceStatus2 GetServiceStatus(TContext context);
	InstanceInfo[] GetActiveInstances(TContext context);
	void CreateInstance(TContext context, string instanceID, InstanceConfig config, string adminPassword);
	/// <summary>
	/// The controlCode argument is one of the ServiceControlCode values: Start, Stop, Restart or
	/// SafeMode.
	/// </summary>
	void ControlInstance(TContext context, string instanceID, ServiceControlCode controlCode);
	void LockInstance(TContext context, string instanceID);
	void UnlockInstance(TContext context, string instanceID);
	/// <summary>
	/// Freeze and thaw act on several instances in one call, which is why they take string arrays
	/// rather than a single ID.
	/// </summary>
	void FreezeInstances(TContext context, string[] instanceIDs, bool isLongRunning);
	void ThawInstances(TContext context, string[] instanceIDs);
	/// <summary>
	/// Differs from IContextualInstanceHost.Login by the added instanceID and by having no
	/// authenticatedCloud flag. userName is still passed by ref, and the MFA results come back as
	/// out values.
	/// </summary>
	MSBinaryString? Login(TContext context, string instanceID, RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);
	bool UnlockSessionWithMfaCode(TContext context, string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);
	MSMemoryStream Invoke(TContext context, string instanceID, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_);
	/// <summary>
	/// CreateDirectory and GetDirectories work on a server path and take no instanceID.
	/// </summary>
	void CreateDirectory(TContext context, string path);
	DirectoryEntry[] GetDirectories(TContext context, string path);
	AuthenticationSession2 AuthenticationSessionCreate(TContext context, string instanceID, RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(TContext context, string instanceID, MSBinaryString sessionId, string idToken, string authorizationCode);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenIDFromCode(TContext context, string instanceID, MSBinaryString sessionId, string code);
	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(TContext context, string instanceID, MSBinaryString sessionId, string error, string errorDescription);
	AuthenticationSessionState3 AuthenticationSessionState(TContext context, string instanceID, MSBinaryString sessionId, bool keepSession);
	string AuthenticationSessionGetProviderRedirect(TContext context, string instanceID, OpenIdState openIDState);
	AuthenticationType2 UserGetAuthenticationType(TContext context, string instanceID, string username);
}
