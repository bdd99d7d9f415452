/*
 * Has the same methods as IInstanceHost, each with a caller-supplied TContext added as the first
 * argument. One implementation can therefore serve calls that carry their own context. The methods
 * cover instance lifecycle, login and MFA unlock, method invocation by name, service status and
 * OpenID authentication sessions.
 */
using RalviRio.Core;

internal interface IContextualInstanceHost<TContext>
{
	void Ping(TContext context);
	void Create(TContext context, string baseDirectory, string adminPassword);
	void SetInstanceEnvironmentInfo(TContext context, InstanceEnvironmentInfo instanceEnvironmentInfo);
	/// <summary>
	/// The three flags are vssWriterEnabled, vssWriterExcludeIndexes and safeMode, passed together
	/// with the base directory.
	/// </summary>
	void Start(TContext context, string baseDirectory, bool vssWriterEnabled, bool vssWriterExcludeIndexes, bool safeMode);
	void Stop(TContext context);
	void Freeze(TContext context, bool isLongRunning);
	void Thaw(TContext context);
	/// <summary>
	/// Returns a nullable MSBinaryString session ID. userName is passed by ref, so the
	/// implementation may replace it. mfaCodeRequired and mfaSecret come back as out values.
	/// </summary>
	MSBinaryString? Login(TContext context, RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, bool authenticatedCloud, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);
	/// <summary>
	/// Takes a session ID with an MFA code and returns a bool. When requestTrustedDeviceToken is
	/// set, a token comes back through trustedDeviceToken.
	/// </summary>
	bool UnlockSessionWithMfaCode(TContext context, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);
	/// <summary>
	/// Calls a method by its name within a session. Both the request and the response travel as
	/// MSMemoryStream.
	/// </summary>
	MSMemoryStream Invoke(TContext context, RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_);
	ServiceStatus GetServiceStatus(TContext context);
	AuthenticationSession2 AuthenticationSessionCreate(TContext context, RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(TContext context, MSBinaryString sessionId, string idToken, string authorizationCode);
	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenIDFromCode(TContext context, MSBinaryString sessionId, string code);
	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(TContext context, MSBinaryString sessionId, string error, string errorDescription);
	AuthenticationSessionState3 AuthenticationSessionState(TContext context, MSBinaryString sessionId, bool keepSession);
	string AuthenticationSessionGetProviderRedirect(TContext context, OpenIdState openIDState);
	AuthenticationType2 UserGetAuthenticationType(TContext context, string username);
}
