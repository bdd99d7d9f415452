/// <summary>
/// Why a log-in failed, as the audit log records it; None (Unspecific) when it did not fail.
/// </summary>
internal enum AuthenticationFailedAuditingReason
{
	None = 0,
	Unspecific = None,
	WrongAuthenticationData,
	WrongAppPasswordAuthenticationData,
	MissingLogonPrivilege,
	UserAgentNotAllowedDenied
}
