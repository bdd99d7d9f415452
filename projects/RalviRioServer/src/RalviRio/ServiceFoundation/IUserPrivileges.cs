/*
 * Answers privilege questions about one user. It reports whether they are a system, archive or
 * cloud administrator and which rights they hold. It also decides whether they may reach an
 * archive, a folder or a single message with a given FolderAccess. Being internal, the interface
 * is visible only inside its own assembly.
 */
using RalviRio.Common.Types;

namespace RalviRio.ServiceFoundation
{
  /// <summary>
  /// Every member is read-only or a query, so callers inspect privileges through it but never
  /// change them.
  /// </summary>
  internal interface IUserPrivileges
  {
    bool IsSysAdmin { get; }
    bool IsArchiveAdmin { get; }
    bool IsCloudArchiveAdmin { get; }
    bool IsCloudSysAdmin { get; }

    /// <summary>
    ///   Indicates whether a user has right to access an archive.
    /// </summary>
    /// <remarks>
    ///   System administrators and archive administrators automatically have access to each
    ///   archive regardless of what is set at user profile level.
    /// </remarks>
    bool HasArchiveAccess { get; }

    /// <summary>
    ///   Indicates whether a user has access to a folder.
    /// </summary>
    /// <remarks>
    ///   System administrators and archive administrators automatically have full access to
    ///   each folder regardless of what is set at user profile level.
    /// </remarks>
    /// <param name="archiveRootID">Archive for which the folder access is to be checked.</param>
    /// <param name="folderPath">Folder for which the access is to be checked.</param>
    /// <param name="requiredAccess">
    ///   Access required for the specified folder (use the operator '|'
    ///   for multiple permissions)
    /// </param>
    /// <param name="recursive">Check permissions of the folder's child folders.</param>
    bool HasFolderAccess(ArchiveRoot archiveRootID, string folderPath, FolderAccess requiredAccess, bool recursive);

    /// <summary>
    /// Counterpart of HasFolderAccess for one message, identified by folder checksum and message
    /// checksum. requiredAccess combines flags, for example Read|Delete gives 0x05.
    /// </summary>
    bool HasMessageAccess(ArchiveRoot archiveRootID, int folderCheckSum, long messageCheckSum, FolderAccess requiredAccess, bool recursive);

    /// <summary>
    /// Each Can property is a plain bool read without arguments, unlike the access checks above
    /// that need an archive and a location.
    /// </summary>
    bool CanLogon { get; }
    bool CanChangePassword { get; }
    bool CanArchiveMessages { get; }
    bool CanModifyArchiveProfiles { get; }
    bool CanExportMessages { get; }
    bool CanModifyExportProfiles { get; }
    bool CanDeleteMessages { get; }

    /// <summary>
    /// Denotes whether the user can access the provisioning status overview.
    /// </summary>
    /// <param name="requestProfileId">If null: Check whether the user has global right to do that. Provide the profile to which browsing from not.</param>
    bool CanAccessProvisioningStatus(string requestProfileId);
  }
}
