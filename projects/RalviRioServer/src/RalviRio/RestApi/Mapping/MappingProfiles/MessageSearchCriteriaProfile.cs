/*
 * Registers one AutoMapper map from the web API's search model to the common search criteria type.
 * Each target member is filled in one of three ways: copied from a source member of the same name
 * or a renamed one, computed from an expression (the two date ranges), or explicitly ignored. The
 * map takes effect only after AutoMapper loads this profile and calls Configure.
 */
using System;
using AutoMapper;
using RalviRio.Common.Types;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class MessageSearchCriteriaProfile : Profile
    {
        /// <summary>
        /// AutoMapper registers this profile's maps under this fixed name, so every instance of the
        /// profile reports the same name.
        /// </summary>
        public override string ProfileName
        {
            get
            {
                return "MessageSearchCriteria";
            }
        }

        /// <summary>
        /// Builds the one map for this profile through the static Mapper, as a chain of ForMember
        /// calls.
        /// </summary>
        protected override void Configure()
        {
            Mapper.CreateMap<RalviRio.RestApi.Models.MessageSearchCriteria, RalviRio.Common.Types.MessageSearchCriteria>()
              .ForMember(obj => obj.From, config => { config.MapFrom(m => m.From); })
              .ForMember(obj => obj.ArchiveDateRangeEnum, config =>
              {
                  // The mode is NotSpecified only when both ends are null. A request with only
                  // DateRangeFrom set, and DateRangeTo null, still gives EvaluatedUtc.
                  config.MapFrom(m => m.DateRangeFrom == null && m.DateRangeTo == null
                      ? MessageSearchCriteria.DateRangeEnum.NotSpecified
                      : MessageSearchCriteria.DateRangeEnum.EvaluatedUtc);
              })
              .ForMember(obj => obj.ArchiveDateRangeFrom, config =>
              {
                  // A missing start becomes DateTime.MinValue marked as UTC, so the range is open
                  // at the bottom. A supplied value is passed through unchanged, including its
                  // Kind.
                  config.MapFrom(m => m.DateRangeFrom ?? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc));
              })
              .ForMember(obj => obj.ArchiveDateRangeTo, config =>
              {
                  // A missing end becomes DateTime.MaxValue marked as UTC, so the range is open at
                  // the top.
                  config.MapFrom(m => m.DateRangeTo ?? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));
              })
              .ForMember(obj => obj.DateRangeEnum, config =>
              {
                  // This applies the same rule to the other pair, crossing over: the source's
                  // ArchiveDateRange ends set the target's plain DateRange mode and ends, while
                  // the source's plain ends set the target's Archive ones above.
                  config.MapFrom(m => m.ArchiveDateRangeFrom == null && m.ArchiveDateRangeTo == null
                      ? MessageSearchCriteria.DateRangeEnum.NotSpecified
                      : MessageSearchCriteria.DateRangeEnum.EvaluatedUtc);
              })
              .ForMember(obj => obj.DateRangeFrom, config =>
              {
                  config.MapFrom(m => m.ArchiveDateRangeFrom ?? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc));
              })
              .ForMember(obj => obj.DateRangeTo, config =>
              {
                  config.MapFrom(m => m.ArchiveDateRangeTo ?? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc));
              })
              .ForMember(obj => obj.HasAttachments, config => { config.MapFrom(m => m.HasAttachments); })
              .ForMember(obj => obj.Query, config => { config.MapFrom(m => m.Query); })
              .ForMember(obj => obj.QueryAttachmentContents, config => { config.MapFrom(m => m.QueryAttachmentContents); })
              .ForMember(obj => obj.QueryAttachments, config => { config.MapFrom(m => m.QueryAttachments); })
              .ForMember(obj => obj.QueryFromToCcBcc, config => { config.MapFrom(m => m.QueryFromToCcBcc); })
              .ForMember(obj => obj.QueryMessageBody, config => { config.MapFrom(m => m.QueryMessageBody); })
              .ForMember(obj => obj.QuerySubject, config => { config.MapFrom(m => m.QuerySubject); })
              .ForMember(obj => obj.To, config => { config.MapFrom(m => m.To); })
              .ForMember(obj => obj.FolderWithName, config => { config.MapFrom(m => m.Folder); })
              .ForMember(obj => obj.SizeMax, config => { config.MapFrom(m => m.SizeMax); })
              .ForMember(obj => obj.SizeMin, config => { config.MapFrom(m => m.SizeMin); })
              .ForMember(obj => obj.FolderRecurse, config => { config.MapFrom(m => m.FolderRecurse); })
              .ForMember(obj => obj.Priority, config => { config.MapFrom(m => m.Priority); })
              .ForMember(obj => obj.ExchangeFrom, config => { config.Ignore(); })
              .ForMember(obj => obj.ExchangeCC, config => { config.Ignore(); })
              .ForMember(obj => obj.ExchangeTo, config => { config.Ignore(); })
              .ForMember(obj => obj.ExchangeBCC, config => { config.Ignore(); })
              .ForMember(obj => obj.HideDeleted, config => { config.Ignore(); })
              .ForMember(obj => obj.SearchSph, config => { config.Ignore(); })
              .ForMember(obj => obj.Store, config => { config.Ignore(); })
              .ForMember(obj => obj.Filter, config => { config.Ignore(); })
              .ForMember(obj => obj.FilterConfirmed, config => { config.Ignore(); })
              .ForMember(obj => obj.Flagged, config => { config.Ignore(); });
        }
    }
}
