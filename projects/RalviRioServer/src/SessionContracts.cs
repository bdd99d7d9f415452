/*
 * Declares session and identity contracts: request token handling, client registration with MFA,
 * token creation, endpoint and cloud instance settings, access checks, logging, and a session
 * store keyed by MSBinaryString. Tokens travel as TypedValue and come in reference or transient
 * form. IRequestTokenProvider attaches a token, the cloud instance id or alias, and the remote
 * address to an HttpRequestMessage, and reads them back.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Duende.IdentityModel.Client;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.RestApi.Models;

internal interface IRequestTokenProvider
{
	TypedValue AddReferenceToken(HttpRequestMessage request);

	TypedValue AddTransientToken(HttpRequestMessage request);

	TypedValue AddToken(HttpRequestMessage request);

	TypedValue GetToken();

	/// <summary>
	/// Follows the Try pattern: the bool reports whether a token was available and the out
	/// parameter carries it, where GetToken just returns it.
	/// </summary>
	bool TryGetToken(out TypedValue token);

	string AddCloudInstanceIdOrAlias(HttpRequestMessage request);

	string GetCloudInstanceIdOrAlias();

	bool TryGetCloudInstanceIdOrAlias(out string cloudInstanceIdOrAlias);

	void AddRemoteIpAddress(HttpRequestMessage request);

	IPAddress GetRemoteIpAddress();
}

internal interface ILicenseStatus
{
	bool LicenseIsTrial();

	bool LicenseHasExpired();
}

internal interface ILogWriter
{
	void Info(string message);

	void Warn(string message);

	void Error(string message);

	void Exception(Exception exception);

	void Exception(string message, Exception exception);

	/// <summary>
	/// methodName and lineNumber carry CallerMemberName and CallerLineNumber, so each call site
	/// fills them in automatically and callers normally leave them out.
	/// </summary>
	void ExceptionInContext(string className, Exception exception, [CallerMemberName] string methodName = "", [CallerLineNumber] int lineNumber = -1);

	void ExceptionInContext(string className, string additionalContext, Exception exception, [CallerMemberName] string methodName = "", [CallerLineNumber] int lineNumber = -1);
}

internal interface IClientRegistration
{
	/// <summary>
	/// Besides the token information, the out values give the sanitized user name, whether an MFA
	/// code is still required, and an MFA secret; UnlockSessionWithMFACode is the call that takes
	/// such a code.
	/// </summary>
	TokenInformation RegisterClient(LoginCredentials credentials, out string sanitizedUsername, out bool mfaCodeRequired, out string mfaSecret);

	TokenInformation RegisterClient(OpenIdState openID);

	bool UnlockSessionWithMFACode(string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken);

	/// <summary>
	/// Revoke, IsRegistered and CreateTransientToken each have one overload with an explicit
	/// TypedValue and one without. The one without can only act on a token the implementation
	/// already holds.
	/// </summary>
	void Revoke(TypedValue token);

	void Revoke();

	bool IsRegistered(TypedValue token);

	bool IsRegistered();

	TokenInformation CreateTransientToken(TypedValue token, int tokenLifetime);

	TokenInformation CreateTransientToken(int timeToLive);
}

internal interface IServerHandle
{
	SessionContext Server { get; }

	ServiceClient2 ServiceClient { get; }
}

internal interface IEndpointSettings
{
	string HttpsEndpointHost { get; }

	int HttpsEndpointPort { get; }

	string FastRpcEndpointHost { get; }

	/// <summary>
	/// HTTPS and fast RPC endpoints are configured separately, each with its own host and port.
	/// </summary>
	int FastRpcEndpointPort { get; }
}

internal interface ITokenFactory
{
	TypedValue CreateReferenceToken();

	TypedValue CreateTransientToken();

	TypedValue GetToken(string token);

	int TokenLifetime { get; }
}

/// <summary>
/// None is 0, so a default-initialized TokenKind reads as None.
/// </summary>
internal enum TokenKind
{
	None = 0,
	ReferenceToken = 1,
	TransientToken = 2,
}

internal interface ICloudInstanceInfo
{
	ProductType ProductType { get; }

	string CloudInstanceID { get; }

	string CloudInstanceURLAlias { get; }

	string SoftwareProvidedBy { get; }

	void UpdateCertificateThumbprint(string thumbprint);
}

internal interface IAccessControl
{
	bool IsSysAdmin { get; }

	bool IsArchiveAdmin { get; }

	bool IsCloudArchiveAdmin { get; }

	bool IsCloudSysAdmin { get; }

	bool HasArchiveAccess { get; }

	/// <summary>
	/// Folder and message checks take an InstanceLease and the FolderAccess wanted, and
	/// checkBlockedAdminPreview switches on one more condition.
	/// </summary>
	bool HasFolderAccess(InstanceLease handle, string folder, FolderAccess access, bool checkBlockedAdminPreview);

	bool HasMessageAccess(InstanceLease handle, int gid, long mid, FolderAccess access, bool checkBlockedAdminPreview);

	bool CanLogon { get; }

	bool CanChangePassword { get; }

	bool CanArchiveMessages { get; }

	bool CanModifyArchiveProfiles { get; }

	bool CanExportMessages { get; }

	bool CanModifyExportProfiles { get; }

	bool CanDeleteMessages { get; }

	bool IsUserWithArchiveAccess(string userName);
}

internal interface ISessionStore : IDisposable
{
	/// <summary>
	/// TryGetSession and TryRemoveSession report through their bool whether the session id was
	/// found.
	/// </summary>
	bool TryGetSession(MSBinaryString sessionId, out AuthenticationSession3 session);

	AuthenticationSession3 CreateOpenIDConnectSession(RemoteClientInfo remoteInfo, string username, string clientCulture, string clientUICulture, string userAgent, string machineName, DiscoveryDocumentResponse discoveryDocumentResponse, string tokenAudience, string webAppRedirectUrl, bool testSession);

	bool TryRemoveSession(MSBinaryString sessionId);
}
