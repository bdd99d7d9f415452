using AutoMapper;
using RalviRio.RestApi.AutoMapperProfiles;

/// <summary>
/// Provides initialization of the automapper to map internal types
/// to the types used in communication with API clients.
/// </summary>
internal sealed class AutoMapperSetup
{
    /// <summary>
    /// Configures the mapping framework
    /// </summary>
    public static void Configure()
    {
        Mapper.Initialize(x =>
        {
            x.AddProfile<ArchiveInfoProfile>();
            x.AddProfile<AsyncSearchErrorCodeProfile>();
            x.AddProfile<AsyncSearchStatusEnumProfile>();
            x.AddProfile<AsyncSearchStatusProfile>();
            x.AddProfile<AuthenticationModeProfile>();
            x.AddProfile<AuthenticationSessionContextProfile>();
            x.AddProfile<AuthenticationSessionStateProfile>();
            x.AddProfile<DateRangeEnumProfile>();
            x.AddProfile<FolderAccessModeProfile>();
            x.AddProfile<FolderProfile>();
            x.AddProfile<MessageIdentifierProfile>();
            x.AddProfile<MessageMappingProfile>();
            x.AddProfile<MessageSearchCriteriaProfile>();
            x.AddProfile<PriorityEnumProfile>();
            x.AddProfile<DateIntervalProfile>();
            x.AddProfile<SavedSearchCriteriaMapProfile>();
            x.AddProfile<SearchResultItemProfile>();
            x.AddProfile<SearchSortFieldProfile>();
            x.AddProfile<SearchSortDirectionProfile>();
            x.AddProfile<SearchResultProfile>();
            // the user information (tokens/user; SessionTokenManager.GetUserInformation maps it) and its rights
            x.AddProfile<RalviRio.RestApi.Models.UserInfoProfile>();
            x.AddProfile<RalviRio.RestApi.Models.UserRightsProfile>();
        });
        Mapper.AssertConfigurationIsValid();
    }
}
