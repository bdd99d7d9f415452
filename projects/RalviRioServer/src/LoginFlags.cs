/*
 * How a log-in is made (ServiceHost.SessionLogin): by a user with a password, or on behalf of an
 * authentication that already took place elsewhere (OpenID, the server's own workers), with the
 * session kept alive, the log-in left out of the audit log or the user agent not checked.
 */
using System;

[Flags]
internal enum LoginFlags
{
	None = 0,
	ExternalAuthentication = 1,
	DontExpire = 2,
	DontAuditLogin = 4,
	DontValidateUserAgent = 8,
}

internal static class LoginFlagsExtensions
{
	public static bool IsSet(this LoginFlags options, LoginFlags flag)
	{
		return (options & flag) == flag;
	}
}
