/*
 * Treats a failure reason of None as a successful authentication; any other reason means
 * authentication failed.
 */
using RalviRio.Storage;

internal static class AuthenticationReasonExtensions
{
	public static bool IsAuthenticated(this AuthenticationFailedAuditingReason authenticationFailedAuditingReason)
	{
		return authenticationFailedAuditingReason == AuthenticationFailedAuditingReason.None;
	}
}
