/*
 * The archive service as its host and its listeners reach it, outside any session: log-in and
 * session invocation for the RPC, web and API listeners, the store controls that need no session
 * (kick-off, freeze, thaw, file list for the VSS writer), the job log and the OpenID authentication
 * sessions. ArchiveComplianceService implements it.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using AuthenticationType2 = RalviRio.Common.Communication.AuthenticationSessionType;

internal interface ServiceHost
{
	MSBinaryString? SessionLogin(RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, LoginFlags options, string trustedDeviceToken, out bool mfaCodeRequired, out string mfaSecret);

	bool UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);

	void SessionInvoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, Action<SessionContext> action);

	AuditLogFile[] StoreGetFileListUnchecked(bool excludeIndex);

	void StoreFreezeUnchecked(bool isLongRunning);

	void StoreThawUnchecked();

	void StoreKickOffUnchecked();

	void SessionLogoutUnchecked(MSBinaryString sessionID);

	ProfileList ServerWorkerGetProfileListUnchecked(long? profileID);

	ServiceStatus CloudGetServiceStatus();

	void JobLogStarted(Job job, DateTime startTime);

	void JobLogCompleted(Job job, DateTime startTime, DateTime completeTime, string report, string terminal, int result);

	IEnumerable<Job> JobList();

	bool LicenseIsValid { get; }

	ProductType ProductType { get; }

	KeyManager KeyManagement { get; }

	AuthenticationSession2 AuthenticationSessionCreate(RemoteClientInfo remoteInfo, AuthenticationSessionRequest request);

	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string code);

	OpenIdAuthenticationResult AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode);

	OpenIdAuthenticationResult AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription);

	AuthenticationSessionState3 AuthenticationSessionState(MSBinaryString sessionId, bool keepSession);

	string AuthenticationSessionGetProviderRedirect(OpenIdState openIDState);

	AuthenticationType2 UserGetAuthenticationType(string username);
}
