/*
 * Picks a directory backend from the public.ldap.type setting and forwards user-list and group
 * requests to it. Any other or missing value falls back to Active Directory. Both methods use the
 * same switch: the Office 365 variants first read a stored credential ID and fetch that credential
 * from the manager, and the MDaemon type is refused in the ServiceProviderEdition.
 */
using System;
using System.Collections.Generic;

using RalviRio.Common.Types;
using RalviRio.Storage.DirectoryServices;

using DirectoryUserList = System.Collections.Generic.List<DirectoryUser>;

internal static class DirectoryServiceRouter
{
  #region Login & user import support

  public static DirectoryUserList GetUserList(ArchiveFileGroupManager ralviRio, ProductType productType)
  {
    var ldapType = ralviRio.Properties["public.ldap.type"];

    switch (ldapType)
    {
      case "LdapGeneric":
        return LdapGeneric.GetUserList(ralviRio.Properties);

      case "MDaemon":
        {
          if (productType == ProductType.ServiceProviderEdition)
          {
            throw new NotSupportedException(
              "The MDaemon USERLIST.DAT directory services type " +
              "is not supported in RalviRio Service Provider Edition.");
          }
          return UserListProvider.GetUserList(ralviRio.Properties);
        }

      case "Kerio":
        return DirectoryExporter.GetUserList(ralviRio.Properties);

      case "IceWarp":
        return IceWarpDirectory.GetUserList(ralviRio.Properties);

      case "AppIntegration":
        return AppIntegrationClient.GetUserList(ralviRio.Properties);

      case "GoogleApps":
        return GoogleAppsDirectory.GetUserList(ralviRio.Properties);

      case "Office365OpenIDConnect":
        {
          // A missing credential ID stops the call with Office365SettingsIncomplete before any
          // connection is tried. The China variant reads its own separate setting key.
          long? credentialId = ralviRio.Properties.ReadInt64("public.ldap.office365.credential");
          if (credentialId == null)
          {
            throw new Exception(SR.Office365SettingsIncomplete);
          }
          var credential = ralviRio.CredentialGet(credentialId.Value);
          return Office365Exporter.GetUserList(ralviRio.Properties, credential);
        }

      case "Office365ChinaOpenIDConnect":
        {
          long? credentialId = ralviRio.Properties.ReadInt64("public.ldap.office365china.credential");
          if (credentialId == null)
          {
            throw new Exception(SR.Office365SettingsIncomplete);
          }
          var credential = ralviRio.CredentialGet(credentialId.Value);
          return Office365ChinaExporter.GetUserList(ralviRio.Properties, credential);
        }

      // Unknown, empty and missing type values all end up here, so an unset type means Active
      // Directory.
      default:
        {
          return ActiveDirectorySupport.GetUserList(ralviRio.Properties, productType);
        }
    }
  }

  public static DirectoryGroup[] GetGroups(ArchiveFileGroupManager ralviRio, ProductType productType)
  {
    var ldapType = ralviRio.Properties["public.ldap.type"];

    switch (ldapType)
    {
      // AppIntegration can supply user lists but not groups, so a group request fails at once.
      case "AppIntegration":
        throw new NotSupportedException();

      case "LdapGeneric":
        return LdapGeneric.GetGroups(ralviRio.Properties);

      case "MDaemon":
        {
          if (productType == ProductType.ServiceProviderEdition)
          {
            throw new NotSupportedException(
              "The MDaemon USERLIST.DAT directory services type " +
              "is not supported in RalviRio Service Provider Edition.");
          }

          var groupList = new List<DirectoryGroup>();
          // The code page defaults to 0 when unset. Each group's user count is the size of its
          // member list, and the MDaemon database is disposed before sorting.
          using (var mdaemon = new MDaemonDatabase(
            ralviRio.Properties["public.ldap.mdaemon.appPath"],
            ralviRio.Properties.ReadInt32("public.ldap.mdaemon.codePage") ?? 0))
          {
            foreach (GroupInfo group in mdaemon.GetAccountDatabase().Groups)
            {
              groupList.Add(new DirectoryGroup(group.Name, group.Description, userCount: group.Users.Count));
            }
          }

          // Sorted by DirectoryGroup's default ordering, then copied to an array.
          groupList.Sort();

          return groupList.ToArray();
        }

      case "Kerio":
        return DirectoryExporter.GetGroups(ralviRio.Properties);

      case "IceWarp":
        return IceWarpDirectory.GetGroups(ralviRio.Properties);

      case "GoogleApps":
        return GoogleAppsDirectory.GetGroups(ralviRio.Properties);

      case "Office365OpenIDConnect":
        {
          long? credentialId = ralviRio.Properties.ReadInt64("public.ldap.office365.credential");
          if (credentialId == null)
          {
            throw new Exception(SR.Office365SettingsIncomplete);
          }
          var credential = ralviRio.CredentialGet(credentialId.Value);
          return Office365Exporter.GetGroups(ralviRio.Properties, credential);
        }

      case "Office365ChinaOpenIDConnect":
        {
          long? credentialId = ralviRio.Properties.ReadInt64("public.ldap.office365china.credential");
          if (credentialId == null)
          {
            throw new Exception(SR.Office365SettingsIncomplete);
          }
          var credential = ralviRio.CredentialGet(credentialId.Value);
          return Office365ChinaExporter.GetGroups(ralviRio.Properties, credential);
        }

      default:
        {
          return ActiveDirectorySupport.GetGroups(ralviRio.Properties, productType);
        }
    }
  }

  #endregion

}
