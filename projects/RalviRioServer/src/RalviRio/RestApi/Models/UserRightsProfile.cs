/*
 * Translates a UserRights2 flags value into the REST UserRights flags through a single AutoMapper
 * converter. If the All flag is set, it returns UserRights.All at once. Otherwise it copies seven
 * named flags one at a time, so any other bits are lost.
 */
using AutoMapper;
using RalviRio.Common.Types;
using RalviRio.RestApi.Models;
using System.Linq;

namespace RalviRio.RestApi.Models
{
    internal sealed class UserRightsProfile : Profile
    {
        public override string ProfileName => "UserRightsProfile";

        protected override void Configure()
        {
            Mapper.CreateMap<UserRights2, RalviRio.RestApi.Models.UserRights>()
                .ConvertUsing((UserRights2 value) =>
                {
                    // Checking All first means All comes back unchanged rather than being rebuilt
                    // from the individual flags.
                    if (EnumFlags.IsSet(value, UserRights2.All))
                        return RalviRio.RestApi.Models.UserRights.All;

                    // Starting from None means a value carrying none of the checked flags maps to
                    // None.
                    var result = RalviRio.RestApi.Models.UserRights.None;
                    // For example, ChangePassword together with Login passes only this test and
                    // the Login test, giving ChangePassword | Login.
                    if (EnumFlags.IsSet(value, UserRights2.ChangePassword))
                        result |= RalviRio.RestApi.Models.UserRights.ChangePassword;

                    if (EnumFlags.IsSet(value, UserRights2.Delete))
                        result |= RalviRio.RestApi.Models.UserRights.Delete;

                    if (EnumFlags.IsSet(value, UserRights2.Export))
                        result |= RalviRio.RestApi.Models.UserRights.Export;

                    if (EnumFlags.IsSet(value, UserRights2.Import))
                        result |= RalviRio.RestApi.Models.UserRights.Import;

                    if (EnumFlags.IsSet(value, UserRights2.Login))
                        result |= RalviRio.RestApi.Models.UserRights.Login;

                    if (EnumFlags.IsSet(value, UserRights2.ModifyExportProfiles))
                        result |= RalviRio.RestApi.Models.UserRights.ModifyExportProfiles;

                    if (EnumFlags.IsSet(value, UserRights2.ModifyImportProfiles))
                        result |= RalviRio.RestApi.Models.UserRights.ModifyImportProfiles;

                    // Only the seven flags tested above can appear in the result.
                    return result;
                });
        }
    }
}
