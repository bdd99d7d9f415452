/*
 * Where a user may sign in from (the server's name; the client calls the same flags LoginPrivilege).
 */
using System;

[Flags]
public enum LoginPrivileges
{
	None = 0,
	WinClient = 1,
	WebAccess = 2,
	Outlook = 4,
	WinClientCmd = 8,
	IMAP = 16,
	ManagementAPI = 32,
	All = (1 | 2 | 4 | 8 | 16 | 32),
}
