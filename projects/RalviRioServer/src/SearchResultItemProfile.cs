/*
 * Maps each common search result item to the REST API result model, member by member. Every name
 * matches except the source's Outgoing, which fills IsOutgoing. Only the direction from the common
 * type to the REST model is defined here.
 */
using AutoMapper;
using RestApi = RalviRio.RestApi;
using Common = RalviRio.Common;

internal sealed class SearchResultItemProfile: global::AutoMapper.Profile
{
	public override string ProfileName { get { return "SearchResultItemProfile"; } }

	protected override void Configure()
	{
		// Outgoing is mapped by hand because its name differs, so AutoMapper would not fill
		// IsOutgoing by matching names.
		Mapper.CreateMap<Common.Types.SearchResultItem, RestApi.Models.SearchResultItem>()
			.ForMember(t => t.Subject, map => { map.MapFrom(src => src.Subject); })
			.ForMember(t => t.Date, map => { map.MapFrom(src => src.Date); })
			.ForMember(t => t.Folder, map => { map.MapFrom(src => src.Folder); })
			.ForMember(t => t.FromOrTo, map => { map.MapFrom(src => src.FromOrTo); })
			.ForMember(t => t.Gid, map => { map.MapFrom(src => src.Gid); })
			.ForMember(t => t.Mid, map => { map.MapFrom(src => src.Mid); })
			.ForMember(t => t.HasAttachment, map => { map.MapFrom(src => src.HasAttachment); })
			.ForMember(t => t.IsOutgoing, map => { map.MapFrom(src => src.Outgoing); })
			.ForMember(t => t.Index, map => { map.MapFrom(src => src.Index); })
			;
	}
}
