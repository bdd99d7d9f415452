/*
 * Converts the common-layer UserInfo into the REST UserInfo model through AutoMapper. Configure
 * registers a single map that copies most members directly and routes folder access and the POP3
 * and SMTP login lists through the two private helpers.
 */
using AutoMapper;
using RalviRio.Common.Types;
using RalviRio.RestApi.Models;
using System.Collections.Generic;
using System.Web;

namespace RalviRio.RestApi.Models
{
    internal sealed class UserInfoProfile : Profile
    {
        public override string ProfileName => "UserInfoProfile";

        protected override void Configure()
        {
            Mapper.CreateMap<RalviRio.Common.Types.UserInfo, RalviRio.RestApi.Models.UserInfo>()
                .ForMember(t => t.UserName, map => map.MapFrom(s => s.UserName))
                .ForMember(t => t.DistinguishedName, map => map.MapFrom(s => s.DistinguishedName))
                .ForMember(t => t.FullName, map => map.MapFrom(s => s.FullName))
                .ForMember(t => t.IsAdmin, map => map.MapFrom(s => s.IsAdmin))
                .ForMember(t => t.Rights, map => map.MapFrom(s => s.Rights))
                .ForMember(t => t.AccessPermissions, map => map.ResolveUsing(s => MapFolderAccess(s.FolderAccessList)))
                .ForMember(t => t.AuthenticationMode, map => map.MapFrom(s => s.Auth))
                .ForMember(t => t.Pop3Usernames, map => map.ResolveUsing(s => ResolveMappings(s, "POP3")))
                .ForMember(t => t.SmtpAddresses, map => map.ResolveUsing(s => ResolveMappings(s, "SMTP")))
                .ForMember(t => t.MessageDeleteRequiresReason, map => map.Ignore());

        }

        /// <summary>
        /// Runs at map time, not while the profile is configured.
        /// </summary>
        private static Dictionary<string, FolderAccessMode> MapFolderAccess(FolderAccessList source)
        {
            if (source == null || source.Count == 0) return null;

            Dictionary<string, FolderAccessMode> result = new Dictionary<string, FolderAccessMode>();
            foreach (KeyValuePair<string, FolderAccess> x in source)
            {
                // Each value is converted by a nested Mapper.Map call. A map from FolderAccess to
                // FolderAccessMode must exist in the configuration by then, or this call fails.
                result.Add(x.Key, Mapper.Map<FolderAccessMode>(x.Value));
            }
            return result;
        }

        private static string[] ResolveMappings(
            RalviRio.Common.Types.UserInfo userInfo,
            string key)
        {
            // A missing Mappings dictionary and an absent key both give null.
            if (userInfo.Mappings == null) return null;
            if (userInfo.Mappings.TryGetValue(key, out string[] logins))
                return logins;

            return null;
        }
    }
}
