/*
 * Defines a custom converter that turns the internal UserRights flags into Models.UserRights, one
 * flag at a time.
 */
using AutoMapper;
using RalviRio.Common.Types;

namespace RalviRio.RestApi.Mapping.MappingProfiles {
  public sealed class UserRightsProfile : Profile {

    public override string ProfileName
    {
      get { return "UserRightsProfile"; }
    }

    protected override void Configure()
    {
      Mapper.CreateMap<UserRights, Models.UserRights>().ConvertUsing(r => {

        // HasFlag is true only when every bit of All is set in r, and then the result is
        // Models.UserRights.All without checking individual flags.
        if (r.HasFlag(UserRights.All)) {
          return Models.UserRights.All;
        }

        // Each known source flag that is present is ORed in separately; for example,
        // ChangePassword|Login becomes the model's ChangePassword|Login. Source bits with no
        // matching check are dropped, and a value with none of them maps to None.
        Models.UserRights result = Models.UserRights.None;
        if (r.HasFlag(UserRights.ChangePassword)) {
          result |= Models.UserRights.ChangePassword;
        }

        if (r.HasFlag(UserRights.Delete)) {
          result |= Models.UserRights.Delete;
        }

        if (r.HasFlag(UserRights.Export)) {
          result |= Models.UserRights.Export;
        }

        if (r.HasFlag(UserRights.Import)) {
          result |= Models.UserRights.Import;
        }

        if (r.HasFlag(UserRights.Login)) {
          result |= Models.UserRights.Login;
        }

        if (r.HasFlag(UserRights.ModifyExportProfiles)) {
          result |= Models.UserRights.ModifyExportProfiles;
        }

        if (r.HasFlag(UserRights.ModifyImportProfiles)) {
          result |= Models.UserRights.ModifyImportProfiles;
        }

        return result;
      });
    }
  }
}
