using RalviRio.Common.Types;

/// <summary>
/// Whether a session may change what lies under a folder path of the archive (create, delete, rename, move folders
/// and messages): archive administrators may; a user may in their own archive (the path's top-level folder) and,
/// looking into the other archives, where the folder permissions grant write access. Without looking into
/// archives, a user may not act on an archive's top-level folder itself.
/// </summary>
internal static class AccessControlExtensions
{
	public static bool HavePermissionForArchivePath(this IAccessControl access, ArchiveFileGroupManager store, string folder, bool lookIntoArchives = true)
	{
		if (access.IsArchiveAdmin)
			return true;

		string[] path = FolderPath.ToPath(folder);
		if (access.IsUserWithArchiveAccess(path[0]))
			return lookIntoArchives || path.Length > 1;

		return lookIntoArchives && access.HasFolderAccess(new InstanceLease(null, store), folder, FolderAccess.Write, true);
	}
}
