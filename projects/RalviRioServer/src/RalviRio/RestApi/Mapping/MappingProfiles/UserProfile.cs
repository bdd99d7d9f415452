/*
 * Registers the AutoMapper map from the internal UserInfo to Models.User, with the same member
 * rules as the Models.UserInfo map except that only the three name fields are ignored here. Folder
 * permissions are rebuilt entry by entry, and POP3 and SMTP values are looked up by key in the
 * user's mappings.
 */
using System.Collections.Generic;
using AutoMapper;
using RalviRio.Common.Types;

namespace RalviRio.RestApi.Mapping.MappingProfiles {
  public sealed class UserProfile : Profile {

    public override string ProfileName
    {
      get { return "UserProfile"; }
    }

    protected override void Configure()
    {
      Mapper.CreateMap<UserInfo, Models.User>()
        .ForMember(u => u.UserName, o => o.Ignore())
        .ForMember(u => u.DistinguishedName, o => o.Ignore()).
        ForMember(u => u.FullName, o => o.Ignore())
        .ForMember(u => u.IsAdmin, o => o.ResolveUsing(u => u.IsAdmin))
        .ForMember(u => u.Rights, o => o.ResolveUsing(u => u.Rights))
        .ForMember(u => u.AccessPermissions, o => o.ResolveUsing(u => MapFolderAccessList(u.FolderAccessList)))
        .ForMember(u => u.AuthenticationMode, o => o.ResolveUsing(u => u.AuthenticationMode))
        .ForMember(u => u.Pop3Usernames, o => o.ResolveUsing(u => GetUserMappings(u, Pop3MappingPropertyName)))
        .ForMember(u => u.SmtpAddresses, o => o.ResolveUsing(u => GetUserMappings(u, SmtpMappingPropertyName)));
    }

    /// <summary>
    /// A null or empty access list yields null, not an empty dictionary. Each entry value is
    /// converted with Mapper.Map, which needs a registered FolderAccessMode map. A key repeated in
    /// the enumeration would make Add throw.
    /// </summary>
    private static Dictionary<string, Models.FolderAccessMode> MapFolderAccessList(Access folderAccessList)
    {
      if (folderAccessList == null || folderAccessList.Count == 0) {
        return null;
      }

      var result = new Dictionary<string, Models.FolderAccessMode>();

      foreach (var folder in folderAccessList) {
        result.Add(folder.Key, Mapper.Map<Models.FolderAccessMode>(folder.Value));
      }

      return result;
    }

    /// <summary>
    /// A missing Mappings table and a missing key both give null, so the destination array is left
    /// null in either case.
    /// </summary>
    private static string[] GetUserMappings(UserInfo user, string protocoll)
    {
      if (user.Mappings == null) {
        return null;
      }

      string[] result;

      if (user.Mappings.TryGetValue(protocoll, out result)) {
        return result;
      }

      return null;
    }

  }
}
