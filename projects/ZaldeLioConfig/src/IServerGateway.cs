/*
 * Declares the server operations a caller can use: login that may return a session ID or ask for a
 * second-factor code, unlocking and running work in a session by that ID, store and job upkeep,
 * license and key queries, and OpenID-style authentication sessions.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;
using RalviRio.Core;

// Not using any namespace here because this is used on the client.

/// <summary>
/// Local interface to access a RalviRio Server instance <br />
/// There may be both local and remote implementations of this interface <br />
/// </summary>
internal interface IServerGateway
{
	/// <summary>
	/// May return null. userName is passed by ref, so an implementation can hand back a changed
	/// name. The out values report whether an MFA code is still needed and an MFA secret.
	/// </summary>
	MSBinaryString? SessionLogin( RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture,
		string userAgent, string machineName, LoginOptions options, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret );

	/// <summary>
	/// Takes a session ID of the kind SessionLogin returns. The out trustedDeviceToken has the same
	/// type as SessionLogin's trustedDeviceToken parameter.
	/// </summary>
	bool UnlockSessionWithMfaCode( RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken,
	out string trustedDeviceToken );

	/// <summary>
	/// Returns nothing, so any result must be captured by the delegate.
	/// </summary>
	void SessionInvoke( RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<SessionContext> action );

	StoreFileInfo[] StoreGetFileListUnchecked( bool excludeIndex );

	void StoreFreezeUnchecked( bool isLongRunning );

	void StoreThawUnchecked();

	void StoreKickOffUnchecked();

	void SessionLogoutUnchecked( MSBinaryString sessionID );

	ServerProfile ServerWorkerGetProfileListUnchecked( long? profileID );

	CloudServiceStatus CloudGetServiceStatus();

	void JobLogStarted( JobInfo job, DateTime startTime );

	void JobLogCompleted( JobInfo job, DateTime startTime, DateTime completeTime, string report, string terminal, int result );

	IEnumerable<JobInfo> JobList();

	bool LicenseIsValid { get; }

	ProductType ProductType { get; }

	KeyManager KeyManagement { get; }

	AuthenticationSessionResponse AuthenticationSessionCreate( RemoteClientInfo remoteInfo, AuthenticationSessionRequest request );

	AuthenticationResult AuthenticationSessionAuthenticateOpenID( MSBinaryString sessionId, string code );

	/// <summary>
	/// An overload that takes an ID token and an authorization code instead of the single code
	/// above.
	/// </summary>
	AuthenticationResult AuthenticationSessionAuthenticateOpenID( MSBinaryString sessionId, string idToken, string authorizationCode );

	AuthenticationResult AuthenticationSessionOpenIDFailed( MSBinaryString sessionId, string error, string errorDescription );

	AuthenticationState AuthenticationSessionState( MSBinaryString sessionId, bool keepSession );

	string AuthenticationSessionGetProviderRedirect( OpenIdState openIDState );

	AuthenticationTypeInfo UserGetAuthenticationType( string username );
}
