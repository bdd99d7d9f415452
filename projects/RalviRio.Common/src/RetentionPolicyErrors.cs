/*
 * What keeps the retention policies from running (the server's name; the client calls the same
 * flags RetentionPolicyError).
 */
using System;

[Flags]
public enum RetentionPolicyErrors
{
	None = 0,
	NoArchiveStores = 1,
	ArchiveStoreDisabled = 2,
	ArchiveStoreWriteProtected = 4,
	ArchiveStoreNeedsUpgrade = 8,
	ArchiveStoreError = 16,
	IndexNeedsRebuild = 32,
	InvalidSearchCriteria = 64,
}

internal static class RetentionPolicyErrorsExtensions
{
	public static bool IsSet(this RetentionPolicyErrors errors, RetentionPolicyErrors flag)
	{
		return (errors & flag) == flag;
	}
}
