/*
 * Registers two AutoMapper maps between the web service's saved search criteria and the internal
 * message search criteria, one for each direction. Incoming empty date bounds, for both the
 * message date range and the archive date range, become the minimum date, and outgoing minimum
 * dates become null again, so a missing bound survives a round trip. Every other shared setting is
 * copied across unchanged. The internal-only settings are ignored on the way in, so they keep
 * whatever the destination already holds.
 */
using System;
using AutoMapper;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    /// <summary>
    /// AutoMapper creates an instance and calls Configure when the profile is added, so both maps
    /// exist only after that point.
    /// </summary>
    public sealed class SavedSearchMessageCriteriaProfile : Profile
    {
        /// <summary>
        /// The marker written for a missing lower bound, on both the message date range and the
        /// archive date range; the reverse map turns exactly this value back into null, so a real
        /// bound of the minimum date also comes back as null.
        /// </summary>
        private static readonly DateTime DefaultDateRangeFrom = DateTime.MinValue;
        /// <summary>
        /// Same value as the lower-bound marker. The reverse map compares each upper bound against
        /// this field, so it must stay equal to whatever the forward map writes for an empty upper
        /// bound, or empty bounds would come back as real dates.
        /// </summary>
        private static readonly DateTime DefaultDateRangeTo = DateTime.MinValue;

        /// <summary>
        /// The profile is named after its runtime type, so the name is
        /// "SavedSearchMessageCriteriaProfile" and changes if the class is renamed.
        /// </summary>
        public override string ProfileName => GetType().Name;

        /// <summary>
        /// The maps are registered on the static Mapper, not on this profile. In the forward map, a
        /// null date bound becomes the minimum date; for example, a null DateRangeFrom and a
        /// DateRangeTo of day D give the minimum date and D, and the reverse map gives back null
        /// and D. The interval counts and HasAttachments pass through unchanged, nulls included.
        /// AttachmentCountMax, AttachmentCountMin, Id, IncludeExtensions, MessageIDs and
        /// ExcludeExtensions are explicitly ignored so the map configuration stays complete without
        /// touching them. The reverse map lists only the settings both types share.
        /// </summary>
        protected override void Configure()
        {
            //DTO  -> Domain
            Mapper.CreateMap<SavedSearchMessageCriteria, Common.Types.MessageSearchCriteria>()
                .ForMember(i => i.From, a => a.MapFrom(m => m.From))
                .ForMember(i => i.DateRange,
                    a => a.MapFrom(m => m.DateRange))
                .ForMember(i => i.DateRangeFrom,
                    a => a.MapFrom(m => m.DateRangeFrom ?? DefaultDateRangeFrom))
                .ForMember(i => i.DateRangeTo,
                    a => a.MapFrom(m => m.DateRangeTo ?? DefaultDateRangeTo))
                .ForMember(i => i.DateInterval,
                    a => a.MapFrom(m => m.DateInterval))
                .ForMember(i => i.IntervalCount,
                    a => a.MapFrom(m => m.IntervalCount.HasValue
                        ? m.IntervalCount
                        : null))
                .ForMember(i => i.ArchiveDateRange,
                    a => a.MapFrom(m => m.ArchiveDateRange))
                .ForMember(i => i.ArchiveDateRangeFrom,
                    a => a.MapFrom(m => m.ArchiveDateRangeFrom ?? DefaultDateRangeFrom))
                .ForMember(i => i.ArchiveDateRangeTo,
                    a => a.MapFrom(m => m.ArchiveDateRangeTo ?? DefaultDateRangeTo))
                .ForMember(i => i.ArchiveDateInterval,
                    a => a.MapFrom(m => m.ArchiveDateInterval))
                .ForMember(i => i.ArchiveDateIntervalCount,
                    a => a.MapFrom(m => m.ArchiveDateIntervalCount.HasValue
                        ? m.ArchiveDateIntervalCount
                        : null))
                .ForMember(i => i.HasAttachments,
                    a => a.MapFrom(m => m.HasAttachments ?? null))
                .ForMember(i => i.Query,
                    a => a.MapFrom(m => m.Query))
                .ForMember(i => i.QueryAttachmentContents,
                    a => a.MapFrom(m => m.QueryAttachmentContents))
                .ForMember(i => i.QueryAttachments,
                    a => a.MapFrom(m => m.QueryAttachments))
                .ForMember(i => i.QueryFromToCcBcc,
                    a => a.MapFrom(m => m.QueryFromToCcBcc))
                .ForMember(i => i.QueryMessageBody,
                    a => a.MapFrom(m => m.QueryMessageBody))
                .ForMember(i => i.QuerySubject,
                    a => a.MapFrom(m => m.QuerySubject))
                .ForMember(i => i.To,
                    a => a.MapFrom(m => m.To))
                .ForMember(i => i.Folder,
                    a => a.MapFrom(m => m.Folder))
                .ForMember(i => i.SizeMax,
                    a => a.MapFrom(m => m.SizeMax))
                .ForMember(i => i.SizeMin,
                    a => a.MapFrom(m => m.SizeMin))
                .ForMember(i => i.FolderRecurse,
                    a => a.MapFrom(m => m.FolderRecurse))
                .ForMember(i => i.Priority,
                    a => a.MapFrom(m => m.Priority))
                .ForMember(i => i.AttachmentCountMax, a => a.Ignore())
                .ForMember(i => i.AttachmentCountMin, a => a.Ignore())
                .ForMember(i => i.Id, a => a.Ignore())
                .ForMember(i => i.IncludeExtensions, a => a.Ignore())
                .ForMember(i => i.MessageIDs, a => a.Ignore())
                .ForMember(i => i.ExcludeExtensions, a => a.Ignore());

            //Domain -> DTO
            Mapper.CreateMap<Common.Types.MessageSearchCriteria, SavedSearchMessageCriteria>()
                .ForMember(dest => dest.From,
                    opt => opt.MapFrom(i => i.From))
                .ForMember(dest => dest.DateRange,
                    opt => opt.MapFrom(i => i.DateRange))
                .ForMember(dest => dest.DateRangeFrom,
                    opt => opt.MapFrom(i =>
                        i.DateRangeFrom == DefaultDateRangeFrom ? (DateTime?) null : i.DateRangeFrom))
                .ForMember(dest => dest.DateRangeTo,
                    opt => opt.MapFrom(i =>
                        i.DateRangeTo == DefaultDateRangeTo ? (DateTime?) null : i.DateRangeTo))
                .ForMember(dest => dest.DateInterval,
                    opt => opt.MapFrom(i => i.DateInterval))
                .ForMember(dest => dest.IntervalCount,
                    opt => opt.MapFrom(i => i.IntervalCount))
                .ForMember(dest => dest.ArchiveDateRange,
                    opt => opt.MapFrom(i => i.ArchiveDateRange))
                .ForMember(dest => dest.ArchiveDateRangeFrom,
                    opt => opt.MapFrom(i =>
                        i.ArchiveDateRangeFrom == DefaultDateRangeFrom ? (DateTime?) null : i.ArchiveDateRangeFrom))
                .ForMember(dest => dest.ArchiveDateRangeTo,
                    opt => opt.MapFrom(i =>
                        i.ArchiveDateRangeTo == DefaultDateRangeTo ? (DateTime?) null : i.ArchiveDateRangeTo))
                .ForMember(dest => dest.ArchiveDateInterval,
                    opt => opt.MapFrom(i => i.ArchiveDateInterval))
                .ForMember(dest => dest.ArchiveDateIntervalCount,
                    opt => opt.MapFrom(i => i.ArchiveDateIntervalCount))
                .ForMember(dest => dest.HasAttachments,
                    opt => opt.MapFrom(i => i.HasAttachments))
                .ForMember(dest => dest.Query,
                    opt => opt.MapFrom(i => i.Query))
                .ForMember(dest => dest.QueryAttachmentContents,
                    opt => opt.MapFrom(i => i.QueryAttachmentContents))
                .ForMember(dest => dest.QueryAttachments,
                    opt => opt.MapFrom(i => i.QueryAttachments))
                .ForMember(dest => dest.QueryFromToCcBcc,
                    opt => opt.MapFrom(i => i.QueryFromToCcBcc))
                .ForMember(dest => dest.QueryMessageBody,
                    opt => opt.MapFrom(i => i.QueryMessageBody))
                .ForMember(dest => dest.QuerySubject,
                    opt => opt.MapFrom(i => i.QuerySubject))
                .ForMember(dest => dest.To,
                    opt => opt.MapFrom(i => i.To))
                .ForMember(dest => dest.Folder,
                    opt => opt.MapFrom(i => i.Folder))
                .ForMember(dest => dest.SizeMax,
                    opt => opt.MapFrom(i => i.SizeMax))
                .ForMember(dest => dest.SizeMin,
                    opt => opt.MapFrom(i => i.SizeMin))
                .ForMember(dest => dest.FolderRecurse,
                    opt => opt.MapFrom(i => i.FolderRecurse))
                .ForMember(dest => dest.Priority,
                    opt => opt.MapFrom(i => i.Priority))
                ;
        }
    }
}
