/*
 * Registers one AutoMapper map that copies a search hit from the common type into the web model.
 * MapFrom names each of nine members explicitly, and each destination member is filled from the
 * same-named source member.
 */
namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    using AutoMapper;
    using RalviRio.Common.Types;

    public sealed class SearchResultItemProfile : Profile
    {
        #region Overrides of Profile

        protected override void Configure()
        {
            // HasAttachment and IsOutgoing are cast to object inside MapFrom, so the expression's
            // declared type is object. AutoMapper then fills those destination members from the
            // boxed value.
            Mapper.CreateMap<SearchResultItem, RestApi.Models.SearchResultItem>()
                .ForMember(item => item.Subject, expression => expression.MapFrom(src => src.Subject))
                .ForMember(item => item.Date, expression => expression.MapFrom(src => src.Date))
                .ForMember(item => item.Folder, expression => expression.MapFrom(src => src.Folder))
                .ForMember(item => item.FromOrTo, expression => expression.MapFrom(src => src.FromOrTo))
                .ForMember(item => item.Gid, expression => expression.MapFrom(src => src.Gid))
                .ForMember(item => item.Mid, expression => expression.MapFrom(src => src.Mid))
                .ForMember(item => item.HasAttachment, expression => expression.MapFrom(src => (object)src.HasAttachment))
                .ForMember(item => item.IsOutgoing, expression => expression.MapFrom(src => (object)src.IsOutgoing))
                .ForMember(item => item.Index, expression => expression.MapFrom(src => src.Index));
        }

        #endregion
    }
}
