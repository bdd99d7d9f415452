/*
 * AutoMapper profile that converts the server's FolderAccess flags into the REST model's
 * FolderAccessMode. When EnumFlags.IsSet reports Full, the result is Full alone. Otherwise Delete,
 * Read and Write are each copied over when set, any other FolderAccess bits are dropped, and a
 * value with none of them maps to None.
 */
using AutoMapper;
using RalviRio.Common.Types;
using Models = RalviRio.RestApi.Models;

internal sealed class FolderAccessModeProfile : Profile
{
    /// <see cref="Profile" />
    public override string ProfileName => "FolderAccessModeProfile";
    /// <summary>
    /// Configure new model by factory.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<FolderAccess, Models.FolderAccessMode>()
             .ConvertUsing(value =>
             {
                 if(EnumFlags.IsSet(value, FolderAccess.Full))
                 {
                     return Models.FolderAccessMode.Full;
                 }
                 // Built up from None by OR-ing, so Read and Write without Full give Read | Write.
                 var mode = Models.FolderAccessMode.None;
                 if (EnumFlags.IsSet(value, FolderAccess.Delete))
                 {
                     mode = mode | Models.FolderAccessMode.Delete;
                 }
                 if (EnumFlags.IsSet(value, FolderAccess.Read))
                 {
                     mode = mode | Models.FolderAccessMode.Read;
                 }
                 if(EnumFlags.IsSet(value, FolderAccess.Write))
                 {
                     mode = mode | Models.FolderAccessMode.Write;
                 }
                 return mode;
             });
    }
}
