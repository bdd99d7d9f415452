using AutoMapper;
using RalviRio.Common.Search;
using RestApi = RalviRio.RestApi;

/// <summary>
/// Automapper which maps an internally used structure for representation of the search status 
/// to a structure used in comunication with API clients.
/// </summary>
internal sealed class AsyncSearchStatusProfile : Profile
{
    public override string ProfileName => nameof(AsyncSearchStatusProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        AutoMapper.Mapper.CreateMap<AsyncSearchStatus, RestApi.Models.AsyncSearchStatus>()
           .ForMember(t => t.SearchId, map => map.MapFrom(src => src.SearchID))
           .ForMember(t => t.ErrorCode, map => map.MapFrom(src => src.ErrorCode))
           .ForMember(t => t.ErrorMessage, map => map.MapFrom(src => src.ErrorMessage))
           .ForMember(t => t.InnerErrorCode, map => map.MapFrom(src => src.InnerErrorCode))
           .ForMember(t => t.FoundMessageCount, map => map.MapFrom(src => src.FoundMessageCount))
           .ForMember(t => t.Progress, map => map.MapFrom(src => src.Progress))
           .ForMember(t => t.Status, map => map.MapFrom(src => src.Status));
    }
}
