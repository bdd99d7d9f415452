/*
 * Maps a common folder tree node to an ArchiveInfo by copying members with the same names.
 */
using AutoMapper;
using RalviRio.Common.Types;
using RalviRio.RestApi.Models;
using FolderTreeNode = RalviRio.Common.Types.FolderTreeNode;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class ArchiveInfoProfile : Profile
    {
        public override string ProfileName
        {
            get { return this.GetType().Name; }
        }

        protected override void Configure()
        {
            // Name and ContainsFolders are never copied from the node and keep their defaults, and
            // the validity check skips them.
            Mapper.CreateMap<FolderTreeNode, ArchiveInfo>()
                .ForMember(dest => dest.Name, opt => opt.Ignore())
                .ForMember(dest => dest.ContainsFolders, opt => opt.Ignore());
        }
    }
}
