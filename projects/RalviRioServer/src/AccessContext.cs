/*
 * Answers permission questions for one logged-in session by combining the product type, the
 * session's admin flag and rights, and whether the session is a cloud system-admin session.
 * Callers usually ask through Require with a predicate, or through the explicit IAccessControl
 * members. On the service-provider edition a cloud system-admin session is split from archive
 * work: it gets system-admin rights but no archive, folder or message access. Folder and message
 * checks read live per-user permissions from the archive manager held by the caller's
 * InstanceLease.
 */
using System;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

internal sealed class AccessContext : IAccessControl
{
    public AccessContext(ProductType productType, RemoteClientInfo remoteInfo, UserSession session, bool isCloudSysAdminSession)
    {
        if (remoteInfo == null) throw new ArgumentNullException(nameof(remoteInfo));
        if (session == null) throw new ArgumentNullException(nameof(session));

        _productType = productType;
        _remoteInfo = remoteInfo;
        _session = session;
        _isCloudSysAdminSession = isCloudSysAdminSession;
    }

    public RemoteClientInfo RemoteInfo => _remoteInfo;

    public UserSession Session => _session;

    /// <summary>
    /// Runs the predicate against this context and throws ServerAccessDeniedException when it
    /// returns false, for example Require(a =&gt; a.IsSysAdmin).
    /// </summary>
    public void Require(Predicate<IAccessControl> match)
    {
        if (!match(this))
        {
            throw new ServerAccessDeniedException("Access denied.");
        }
    }

    /// <summary>
    /// Outside the service-provider edition any admin is a sys admin; inside it only a cloud
    /// system-admin session is, so an admin user with isCloudSysAdminSession true is sys admin but
    /// not archive admin there.
    /// </summary>
    bool IAccessControl.IsSysAdmin
    {
        get { return _session.UserIsAdmin && (_productType != ProductType.ServiceProviderEdition || _isCloudSysAdminSession); }
    }

    /// <summary>
    /// Mirror of IsSysAdmin: on the service-provider edition an admin counts as archive admin only
    /// when the session is not a cloud system-admin session.
    /// </summary>
    bool IAccessControl.IsArchiveAdmin
    {
        get { return _session.UserIsAdmin && (_productType != ProductType.ServiceProviderEdition || !_isCloudSysAdminSession); }
    }

    private bool IsCloudArchiveAdmin()
    {
        return UserInfo.GetIsCloudArchiveAdmin(Session.UserIsAdmin, _session.UserName, _productType);
    }

    bool IAccessControl.IsCloudArchiveAdmin
    {
        get { return IsCloudArchiveAdmin(); }
    }

    private bool IsCloudSysAdmin()
    {
        return _productType == ProductType.ServiceProviderEdition && _isCloudSysAdminSession;
    }

    bool IAccessControl.IsCloudSysAdmin
    {
        get { return IsCloudSysAdmin(); }
    }

    /// <summary>
    /// True for every session outside the service-provider edition, and for every session there
    /// except cloud system-admin ones, whatever the admin flag.
    /// </summary>
    bool IAccessControl.HasArchiveAccess
    {
        get { return _productType != ProductType.ServiceProviderEdition || !_isCloudSysAdminSession; }
    }

    bool IAccessControl.CanLogon
    {
        get { return EnumFlags.IsSet(_session.UserRights, UserRights2.Login); }
    }

    bool IAccessControl.CanChangePassword
    {
        get { return EnumFlags.IsSet(_session.UserRights, UserRights2.ChangePassword); }
    }

    bool IAccessControl.CanArchiveMessages
    {
        get { return EnumFlags.IsSet(_session.UserRights, UserRights2.Import); }
    }

    bool IAccessControl.CanModifyArchiveProfiles
    {
        get { return EnumFlags.IsSet(_session.UserRights, UserRights2.ModifyImportProfiles); }
    }

    bool IAccessControl.CanExportMessages
    {
        get { return EnumFlags.IsSet(_session.UserRights, UserRights2.Export); }
    }

    bool IAccessControl.CanModifyExportProfiles
    {
        get { return EnumFlags.IsSet(_session.UserRights, UserRights2.ModifyExportProfiles); }
    }

    /// <summary>
    /// Cloud archive admins and cloud sys admins are refused even when their rights include Delete.
    /// </summary>
    bool IAccessControl.CanDeleteMessages
    {
        get { return !IsCloudArchiveAdmin() && !IsCloudSysAdmin() && EnumFlags.IsSet(_session.UserRights, UserRights2.Delete); }
    }

    /// <summary>
    /// Home always reports unblocked and cloud admins always blocked; only other cases call
    /// getSetting, so the setting is read lazily and only when it matters.
    /// </summary>
    public bool EffectiveIsAdminPreviewBlocked(Func<bool> getSetting)
    {
        if (_productType == ProductType.Home)
        {
            return false;
        }

        if (IsCloudArchiveAdmin() || IsCloudSysAdmin())
        {
            return true;
        }

        return getSetting();
    }

    /// <summary>
    /// Non-admins never get blanket access; Home admins always do; other admins do when the preview
    /// check is skipped or the compliance.adminPreviewBlocked property of the leased instance is
    /// not "1".
    /// </summary>
    private bool HasGeneralAdminAccess(InstanceLease handle, bool checkBlockedAdminPreview)
    {
        if (!_session.UserIsAdmin)
        {
            return false;
        }

        if (_productType == ProductType.Home)
        {
            return true;
        }

        if (!checkBlockedAdminPreview)
        {
            return true;
        }

        return EffectiveIsAdminPreviewBlocked(() => handle.Instance.Properties["compliance.adminPreviewBlocked"] == "1") == false;
    }

    bool IAccessControl.HasFolderAccess(InstanceLease handle, string folder, FolderAccess access, bool checkBlockedAdminPreview)
    {
        // Checked before the admin shortcut so a cloud sys admin is refused even though
        // UserIsAdmin may be set.
        if (IsCloudSysAdmin())
        {
            return false;
        }

        if (HasGeneralAdminAccess(handle, checkBlockedAdminPreview))
        {
            return true;
        }

        // Every requested flag must be granted: asking for two flags while the user holds only one
        // of them masks to a value unequal to access and fails.
        return (handle.Instance.UserGetFolderAccess(_session.UserName, folder) & access) == access;
    }

    bool IAccessControl.HasMessageAccess(InstanceLease handle, int gid, long mid, FolderAccess access, bool checkBlockedAdminPreview)
    {
        if (IsCloudSysAdmin())
        {
            return false;
        }

        if (HasGeneralAdminAccess(handle, checkBlockedAdminPreview))
        {
            return true;
        }

        // The message's folder is looked up from gid and mid, then the same per-folder check as
        // HasFolderAccess applies.
        string folder = handle.Instance.MessageGetFolder(gid, mid);

        return (handle.Instance.UserGetFolderAccess(_session.UserName, folder) & access) == access;
    }

    bool IAccessControl.IsUserWithArchiveAccess(string userName)
    {
        // Case-sensitive ordinal match against the session's own user name, so this only ever
        // approves the caller's own account.
        if (!string.Equals(_session.UserName, userName, StringComparison.Ordinal))
        {
            return false;
        }

        return _productType != ProductType.ServiceProviderEdition || !_isCloudSysAdminSession;
    }

    private readonly ProductType _productType;
    private readonly RemoteClientInfo _remoteInfo;
    private readonly UserSession _session;
    private readonly bool _isCloudSysAdminSession;
}
