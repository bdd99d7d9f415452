/*
 * The Google Workspace directory backend DirectoryServiceRouter names (on GoogleWorkspaceDirectory,
 * with the filtering of the namespaced twin's GoogleAppsSync): each call
 * logs in with the public.ldap.googleApps.* service account acting as the admin user. When groups
 * are configured (comma-separated names), only their members (nested groups included) are listed;
 * a configured group that does not exist fails the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalviRio.Common.Types;

/// <summary>
/// Each public method logs in, works within one using block so the client is disposed even on
/// failure, and reads its settings straight from the property bag.
/// </summary>
internal static class GoogleAppsDirectory
{
    public static List<DirectoryUser> GetUserList(PropertyBag prop)
    {
        var result = new List<DirectoryUser>();
        // An unset groups property becomes an empty string before splitting; when the split gives
        // no names, no group filter is applied and all users are listed.
        List<string> groupsFilter = new List<string>(StringNormalizer.SafeSplit(prop["public.ldap.googleApps.groups"] ?? string.Empty, ','));

        using (GoogleWorkspaceDirectory client = Login(prop))
        {
            HashSet<string> members = null;
            if (groupsFilter.Count > 0)
            {
                var groupIds = new List<string>();
                foreach (GoogleGroup group in client.GetGroups())
                {
                    // Remove deletes at most one matching name and reports whether it found one.
                    // Each configured name therefore claims one group, and the names left over
                    // afterwards are exactly those no group matched. Matching is case-sensitive.
                    if (groupsFilter.Remove(group.Name))
                    {
                        groupIds.Add(group.Id);
                    }
                }
                if (groupsFilter.Count > 0)
                {
                    // All unmatched names are joined into the message, so one failure reports
                    // every missing group.
                    throw new Exception(StringResources.GoogleAppsSyncGroupsNotFoundException(string.Join(",", groupsFilter)));
                }

                members = new HashSet<string>();
                foreach (string groupId in groupIds)
                {
                    // true: the group holds the whole customer, so every user passes
                    if (client.GetMembers(groupId, members))
                    {
                        // Dropping the set turns off filtering for the rest of the call; later
                        // groups need not be expanded once one covers everyone.
                        members = null;
                        break;
                    }
                }
            }

            foreach (GoogleUser user in client.GetUsers())
            {
                if (members != null && !members.Contains(user.Id))
                {
                    continue;
                }
                // The primary address comes first and is lowercased. Later addresses are
                // lowercased before the duplicate check, so an alias differing only in case from
                // one already collected is not added twice.
                var smtpAddresses = new List<string> { user.PrimaryEmail.ToLowerInvariant() };
                IEnumerable<string> more = (user.Emails ?? new List<GoogleUserEmail>()).Select(e => e.Address)
                    .Concat(user.Aliases ?? new List<string>())
                    .Concat(user.NonEditableAliases ?? new List<string>());
                foreach (string address in more.Where(a => a != null).Select(a => a.ToLowerInvariant()))
                {
                    if (!smtpAddresses.Contains(address))
                    {
                        smtpAddresses.Add(address);
                    }
                }
                result.Add(new DirectoryUser
                {
                    UserName = user.PrimaryEmail.ToLowerInvariant(),
                    FullName = user.Name?.FullName,
                    SmtpAddresses = smtpAddresses.ToArray()
                });
            }
        }
        return result;
    }

    public static DirectoryGroup[] GetGroups(PropertyBag prop)
    {
        var result = new List<DirectoryGroup>();
        using (GoogleWorkspaceDirectory client = Login(prop))
        {
            foreach (GoogleGroup group in client.GetGroups())
            {
                int count;
                // DirectMembersCount arrives as a string; a missing or non-numeric value gives a
                // null member count rather than failing the whole listing.
                result.Add(new DirectoryGroup(group.Name, group.Description,
                    int.TryParse(group.DirectMembersCount, out count) ? count : (int?)null));
            }
        }
        // Sorted by DirectoryGroup's own comparison, so the returned order does not depend on the
        // order the service listed the groups in.
        result.Sort();
        return result.ToArray();
    }

    static GoogleWorkspaceDirectory Login(PropertyBag prop)
    {
        string serviceAccount = prop["public.ldap.googleApps.serviceAccountEmailAddress"];
        string adminUserName = prop["public.ldap.googleApps.adminUserName"];
        string privateKey = prop.ReadPassword("public.ldap.googleApps.privateKey");
        // All three settings are checked before any client is created, so a missing setting fails
        // with the login message without opening a connection.
        if (serviceAccount == null || adminUserName == null || privateKey == null)
        {
            throw new Exception(StringResources.GoogleAppsLoginFailed);
        }
        var client = new GoogleWorkspaceDirectory();
        try
        {
            client.Login(serviceAccount, adminUserName, privateKey);
            return client;
        }
        catch
        {
            // A client whose login threw is disposed here before the exception is rethrown. A
            // client that logs in is returned undisposed, and the caller's using block owns it
            // from then on.
            client.Dispose();
            throw;
        }
    }
}
