using AutoMapper;
using Common = RalviRio.Common.Types;
using Models = RalviRio.RestApi.Models;

/// <summary>
/// Automapper which maps an internally used structure for representation of the content archive info
/// to a structure used in comunication with API clients.
/// </summary>
internal sealed class ArchiveInfoProfile : Profile
{
    public override string ProfileName => nameof(ArchiveInfoProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<Common.FolderTreeNode, Models.ArchiveInfo>()
            .ForMember(m => m.Name, map => map.MapFrom(m => m.Name))
            .ForMember(m => m.ContainsFolders, map => map.MapFrom(m => m.HasChildFolders));
    }
}
