/*
 * Summarises the user list as counts: total users, users per right, users per authentication type,
 * and users with access to more than one folder.
 */
using RalviRio.Common.Types;
using System;
using System.Collections.Generic;
using System.Linq;

sealed class UserStatisticsTelemetry : TelemetryProviderBase
{
    public UserStatisticsTelemetry(ArchiveFileGroupManager ralvirio)
        : base(ralvirio)
    { }

    protected override object
    InternalGetTelemetry()
    {
        var ret = new Dictionary<string, object>();
        
        var ul = ralvirio.UserList(true, false);
        ret["count"] = ul.Count;

        int multifolder = 0;

        var rights = new Dictionary<string, int>();
        // The dictionaries are stored in ret before they are filled, and the later increments
        // still show because ret holds references to them; setting each counter to 0 first keeps
        // every key present even when no user has that right.
        ret["rights"] = rights;
        rights["admin"] = 0;
        rights["login"] = 0;
        rights["archive_unlimited"] = 0;
        rights["archive_existing"] = 0;
        rights["archive_modify"] = 0;
        rights["export_unlimited"] = 0;
        rights["export_existing"] = 0;
        rights["export_modify"] = 0;
        rights["delete"] = 0;

        var auth = new Dictionary<string, int>();
        ret["auth"] = auth;
        auth["internal"] = 0;
        auth["external"] = 0;

        foreach (UserInfo user in ul)
        {
            if (user.IsAdmin)
                rights["admin"]++;

            if (EnumFlags.IsSet(user.Rights, UserRights2.Login))
                rights["login"]++;

            // Masking keeps just the two archive bits: Import alone counts as existing,
            // ModifyImportProfiles alone as modify, and both together as unlimited; the export
            // check below follows the same rule.
            UserRights2 arexp = user.Rights & (UserRights2.Import | UserRights2.ModifyImportProfiles);
            if (arexp != UserRights2.None)
            {
                if (arexp == UserRights2.Import)
                    rights["archive_existing"]++;
                else if (arexp == UserRights2.ModifyImportProfiles)
                    rights["archive_modify"]++;
                else
                    rights["archive_unlimited"]++;
            }

            UserRights2 expexp = user.Rights & (UserRights2.Export | UserRights2.ModifyExportProfiles);
            if (expexp != UserRights2.None)
            {
                if (expexp == UserRights2.Export)
                    rights["export_existing"]++;
                else if (expexp == UserRights2.ModifyExportProfiles)
                    rights["export_modify"]++;
                else
                    rights["export_unlimited"]++;
            }

            if (EnumFlags.IsSet(user.Rights, UserRights2.Delete))
                rights["delete"]++;

            // Users with any other authentication type are counted in neither bucket.
            if (user.Auth == AuthenticationType.DirectoryServices)
                auth["external"]++;

            if (user.Auth == AuthenticationType.Internal)
                auth["internal"]++;

            // Counts folders whose access is anything other than None, so a user with two such
            // folders adds one here.
            if (user.FolderAccessList.Count(kvp => kvp.Value != FolderAccess.None) > 1)
                multifolder++;
        }

        ret["multifolder"] = multifolder;

        return ret;
    }
}
