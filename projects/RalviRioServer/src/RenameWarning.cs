/*
 * Why renaming an archive store needs confirmation (the server's name; the client calls the same
 * flags ArchiveRenameWarning).
 */
using System;

[Flags]
public enum RenameWarning
{
	None = 0,
	TargetArchiveExists = 1,
	SourceArchiveUsedInRetentionPolicy = 2,
	TargetArchiveUsedInRetentionPolicy = 4,
	SourceArchiveUsedInFolderPermission = 8,
	TargetArchiveUsedInFolderPermission = 16,
}
