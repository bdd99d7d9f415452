/*
 * Registers an AutoMapper map from the internal UserInfo to the Models.UserInfo object the
 * interface returns. The admin flag, rights and authentication mode are passed through resolvers.
 * Folder access entries and protocol login mappings are converted by the two static helpers. The
 * three name fields and MessageDeleteRequiresReason are ignored and stay at their defaults.
 */
using System.Collections.Generic;
using AutoMapper;
using RalviRio.Common.Types;

namespace RalviRio.RestApi.Mapping.MappingProfiles {
  public sealed class UserInfoProfile : Profile {

    public override string ProfileName
    {
      get { return "UserInfoProfile"; }
    }

    protected override void Configure()
    {
      Mapper.CreateMap<UserInfo, Models.UserInfo>()
        .ForMember(u => u.UserName, o => o.Ignore())
        .ForMember(u => u.DistinguishedName, o => o.Ignore()).
        ForMember(u => u.FullName, o => o.Ignore())
        .ForMember(u => u.IsAdmin, o => o.ResolveUsing(u => u.IsAdmin))
        .ForMember(u => u.Rights, o => o.ResolveUsing(u => u.Rights))
        .ForMember(u => u.AccessPermissions,
             o => o.ResolveUsing(u => MapFolderAccessList(u.FolderAccessList)))
        .ForMember(u => u.AuthenticationMode, o => o.ResolveUsing(u => u.AuthenticationMode))
        .ForMember(u => u.Pop3Usernames, o => o.ResolveUsing(u => GetUserMappings(u, Pop3MappingPropertyName)))
        .ForMember(u => u.SmtpAddresses, o => o.ResolveUsing(u => GetUserMappings(u, SmtpMappingPropertyName)))
        .ForMember(u => u.MessageDeleteRequiresReason, o => o.Ignore());
    }

    /// <summary>
    /// Returns null rather than an empty dictionary for a null or empty list, so both cases give an
    /// unset field. Each value goes through Mapper.Map, so a map to Models.FolderAccessMode must
    /// already be registered when a mapping runs. Dictionary.Add would throw if the enumeration
    /// yielded the same key twice.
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
    /// Returns the array stored under the given key, or null both when the user has no mappings and
    /// when the key is absent, so a caller cannot tell those two cases apart.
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
