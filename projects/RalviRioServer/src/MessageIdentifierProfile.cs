using AutoMapper;

internal sealed class MessageIdentifierProfile : Profile
{
    /// <see cref="Profile" />
    public override string ProfileName => "MessageIdentifierProfile";
    /// <summary>
    /// Configure new model by factory.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<RalviRio.RestApi.Models.MessageIdentifier, RalviRio.Common.Types.MessageIdentifier>()
            .ConstructUsing(src => new RalviRio.Common.Types.MessageIdentifier(src.Gid, src.Mid))
            // the constructor sets both (the shared type's properties are settable)
            .ForMember(dest => dest.FileGroupID, opt => opt.Ignore())
            .ForMember(dest => dest.StorageID, opt => opt.Ignore());
    }
}
