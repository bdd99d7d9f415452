/*
 * Maps the common asynchronous search status to the REST model's status, copying progress, found
 * count, message and status, with error codes routed through the common error code type.
 */
using AutoMapper;
using RalviRio.Common.Search;
using AsyncSearchStatus = RalviRio.RestApi.Models.AsyncSearchStatus;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class AsyncSearchStatusProfile : Profile
    {
        public override string ProfileName => GetType().Name;

        protected override void Configure()
        {
            // SearchId stays at its default because this map never sets it. The casts to
            // AsyncSearchErrorCode hand AutoMapper the type that AsyncSearchErrorCodeEnumProfile
            // converts from.
            Mapper.CreateMap<Common.Search.AsyncSearchStatus, AsyncSearchStatus>()
                .ForMember(d => d.SearchId, m => m.Ignore())
                .ForMember(d => d.ErrorCode, m => m.MapFrom(s => (AsyncSearchErrorCode)s.ErrorCode))
                .ForMember(d => d.ErrorMessage, m => m.MapFrom(s => s.ErrorMessage))
                .ForMember(d => d.InnerErrorCode, m => m.MapFrom(s => (AsyncSearchErrorCode)s.InnerErrorCode))
                .ForMember(d => d.FoundMessageCount, m => m.MapFrom(s => s.FoundMessageCount))
                .ForMember(d => d.Progress, m => m.MapFrom(s => s.Progress))
                .ForMember(d => d.Status, m => m.MapFrom(s => s.Status));
        }
    }
}
