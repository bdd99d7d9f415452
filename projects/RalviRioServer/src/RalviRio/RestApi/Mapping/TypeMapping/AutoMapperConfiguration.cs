/*
 * Builds the application-wide AutoMapper setup in one call. Each listed profile registers its maps
 * on the static Mapper. The whole configuration is then checked, so a member left unmapped fails
 * here rather than during a later Map call.
 */
using AutoMapper;
using RalviRio.RestApi.Mapping.MappingProfiles;

namespace RalviRio.RestApi.Mapping.TypeMapping
{
    public sealed class AutoMapperConfiguration
    {
        public static void Configure()
        {
            // Configure must run before any Mapper.Map call relies on these maps. Calling
            // Mapper.Initialize again replaces the earlier static configuration.
            Mapper.Initialize(
                cfg =>
                    {
                        cfg.AddProfile<ArchiveInfoProfile>();
                        cfg.AddProfile<AsyncSearchErrorCodeEnumProfile>();
                        cfg.AddProfile<AsyncSearchStatusEnumProfile>();
                        cfg.AddProfile<AsyncSearchStatusProfile>();
                        cfg.AddProfile<AuthenticationModeProfile>();
                        cfg.AddProfile<DateRangeEnumProfile>();
                        cfg.AddProfile<FolderAccessModeProfile>();
                        cfg.AddProfile<FolderProfile>();
                        cfg.AddProfile<MessageIdentifierProfile>();
                        cfg.AddProfile<MessageProfile>();
                        cfg.AddProfile<MessageSearchCriteriaProfile>();
                        cfg.AddProfile<PriorityEnumProfile>();
                        cfg.AddProfile<DateIntervalEnumProfile>();
                        cfg.AddProfile<SavedSearchMessageCriteriaProfile>();
                        cfg.AddProfile<SearchResultItemProfile>();
                        cfg.AddProfile<UserInfoProfile>();
                        cfg.AddProfile<UserProfile>();
                        cfg.AddProfile<UserRightsProfile>();
                    });
            // Throws if any destination member has neither a source nor an Ignore, which is why
            // the profiles explicitly ignore members they do not fill.
            Mapper.AssertConfigurationIsValid();
        }
    }
}
