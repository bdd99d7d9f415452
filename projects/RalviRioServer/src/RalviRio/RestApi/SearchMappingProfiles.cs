using AutoMapper;

// The three search profiles AutoMapperSetup registers. This version's REST models carry no sort field or sort
// direction (MessageSearchCriteria has none), and MessageSearchService builds its SearchResult itself (search id,
// count, Mapper.Map of the items by SearchResultItemProfile): these profiles have no maps of their own.

internal sealed class SearchSortFieldProfile : Profile
{
	public override string ProfileName => nameof(SearchSortFieldProfile);
}

internal sealed class SearchSortDirectionProfile : Profile
{
	public override string ProfileName => nameof(SearchSortDirectionProfile);
}

internal sealed class SearchResultProfile : Profile
{
	public override string ProfileName => nameof(SearchResultProfile);
}
