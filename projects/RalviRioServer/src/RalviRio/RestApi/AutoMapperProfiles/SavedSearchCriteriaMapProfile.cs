/*
 * Maps search criteria both ways between the REST API's saved-search model and the common
 * MessageSearchCriteria type, registering both maps on the static Mapper when AutoMapper
 * configures this profile. On the way in, each nullable date bound becomes DateTime.MinValue. The
 * members the saved model does not supply (the parsed query, from and to values, the folder IDs
 * and FileGroupID) are ignored. On the way back, a MinValue date bound becomes null again, so an
 * unset date survives the round trip. For example, DateRangeFrom null becomes MinValue, and
 * MinValue comes back as null.
 */
namespace RalviRio.RestApi.AutoMapperProfiles
{
	using RalviRio.RestApi.Models;
	using RalviRio.Common.Types;
	using MessageSearchCriteria = RalviRio.Common.Types.MessageSearchCriteria;

	using AutoMapper;

	using System;

	#region class SavedSearchCriteriaMapProfile

	/// <summary>AutoMapper profile containing the mapping instructions for <see cref="SavedSearchMessageCriteria"/>.</summary>
	internal sealed class SavedSearchCriteriaMapProfile : Profile
	{
		#region Fields

		/// <summary>
		/// Stands for "no lower bound" in MessageSearchCriteria, whose date members take a plain
		/// DateTime; the reverse map relies on equality with it to restore null.
		/// </summary>
		private static readonly DateTime DateRangeFromDefaultValue = DateTime.MinValue;
		/// <summary>
		/// Uses the same MinValue as the lower bound, so an unset upper bound is also MinValue, not
		/// MaxValue; a real date of MinValue in either bound maps back as null.
		/// </summary>
		private static readonly DateTime DateRangeToDefaultValue = DateTime.MinValue;

		#endregion

		#region Member

		/// <summary>See <see cref="Profile.ProfileName"/>.</summary>
		public override string ProfileName
		{
			// Name under which AutoMapper registers this profile.
			get { return "SavedSearchMessageCriteriaProfile"; }
		}

		/// <summary>See <see cref="Profile.Configure"/>.</summary>
		protected override void Configure()
		{
			// Saved model to search criteria: each shared member is copied by name, the four date
			// bounds fall back to the defaults above, and the internal members are ignored so they
			// are left at their defaults.
			Mapper.CreateMap<SavedSearchMessageCriteria, MessageSearchCriteria>()
				.ForMember(t => t.From, map => map.MapFrom(src => src.From))
				.ForMember(t => t.DateRange, map => map.MapFrom(src => src.DateRange))
				.ForMember(t => t.DateRangeFrom, map => map.MapFrom(src => src.DateRangeFrom ?? DateRangeFromDefaultValue))
				.ForMember(t => t.DateRangeTo, map => map.MapFrom(src => src.DateRangeTo ?? DateRangeToDefaultValue))
				.ForMember(t => t.DateInterval, map => map.MapFrom(src => src.DateInterval))
				.ForMember(t => t.IntervalCount, map => map.MapFrom(src => src.IntervalCount))
				.ForMember(t => t.ArchiveDateRange, map => map.MapFrom(src => src.ArchiveDateRange))
				.ForMember(t => t.ArchiveDateRangeFrom, map => map.MapFrom(src => src.ArchiveDateRangeFrom ?? DateRangeFromDefaultValue))
				.ForMember(t => t.ArchiveDateRangeTo, map => map.MapFrom(src => src.ArchiveDateRangeTo ?? DateRangeToDefaultValue))
				.ForMember(t => t.ArchiveDateInterval, map => map.MapFrom(src => src.ArchiveDateInterval))
				.ForMember(t => t.ArchiveDateIntervalCount, map => map.MapFrom(src => src.ArchiveDateIntervalCount))
				.ForMember(t => t.HasAttachments, map => map.MapFrom(src => src.HasAttachments))
				.ForMember(t => t.Query, map => map.MapFrom(src => src.Query))
				.ForMember(t => t.QueryAttachmentContents, map => map.MapFrom(src => src.QueryAttachmentContents))
				.ForMember(t => t.QueryAttachments, map => map.MapFrom(src => src.QueryAttachments))
				.ForMember(t => t.QueryFromToCcBcc, map => map.MapFrom(src => src.QueryFromToCcBcc))
				.ForMember(t => t.QueryMessageBody, map => map.MapFrom(src => src.QueryMessageBody))
				.ForMember(t => t.QuerySubject, map => map.MapFrom(src => src.QuerySubject))
				.ForMember(t => t.To, map => map.MapFrom(src => src.To))
				.ForMember(t => t.Folder, map => map.MapFrom(src => src.Folder))
				.ForMember(t => t.SizeMax, map => map.MapFrom(src => src.SizeMax))
				.ForMember(t => t.SizeMin, map => map.MapFrom(src => src.SizeMin))
				.ForMember(t => t.FolderRecurse, map => map.MapFrom(src => src.FolderRecurse))
				.ForMember(t => t.Priority, map => map.MapFrom(src => src.Priority))
				.ForMember(t => t.__QueryParsed, map => map.Ignore())
				.ForMember(t => t.__FromParsed, map => map.Ignore())
				.ForMember(t => t.__ToParsed, map => map.Ignore())
				.ForMember(t => t.__UserFolderID, map => map.Ignore())
				.ForMember(t => t.FileGroupID, map => map.Ignore())
				.ForMember(t => t.__FolderID, map => map.Ignore())
				;

			// Search criteria back to the saved model: the same members as above, but any date
			// bound equal to its default becomes a null DateTime?, which undoes the fallback of
			// the first map.
			Mapper.CreateMap<MessageSearchCriteria, SavedSearchMessageCriteria>()
				.ForMember(t => t.From, map => map.MapFrom(src => src.From))
				.ForMember(t => t.DateRange, map => map.MapFrom(src => src.DateRange))
				.ForMember(t => t.DateRangeFrom, map => map.MapFrom(src => src.DateRangeFrom == DateRangeFromDefaultValue ? (DateTime?)null : src.DateRangeFrom))
				.ForMember(t => t.DateRangeTo, map => map.MapFrom(src => src.DateRangeTo == DateRangeToDefaultValue ? (DateTime?)null : src.DateRangeTo))
				.ForMember(t => t.DateInterval, map => map.MapFrom(src => src.DateInterval))
				.ForMember(t => t.IntervalCount, map => map.MapFrom(src => src.IntervalCount))
				.ForMember(t => t.ArchiveDateRange, map => map.MapFrom(src => src.ArchiveDateRange))
				.ForMember(t => t.ArchiveDateRangeFrom, map => map.MapFrom(src => src.ArchiveDateRangeFrom == DateRangeFromDefaultValue ? (DateTime?)null : src.ArchiveDateRangeFrom))
				.ForMember(t => t.ArchiveDateRangeTo, map => map.MapFrom(src => src.ArchiveDateRangeTo == DateRangeToDefaultValue ? (DateTime?)null : src.ArchiveDateRangeTo))
				.ForMember(t => t.ArchiveDateInterval, map => map.MapFrom(src => src.ArchiveDateInterval))
				.ForMember(t => t.ArchiveDateIntervalCount, map => map.MapFrom(src => src.ArchiveDateIntervalCount))
				.ForMember(t => t.HasAttachments, map => map.MapFrom(src => src.HasAttachments))
				.ForMember(t => t.Query, map => map.MapFrom(src => src.Query))
				.ForMember(t => t.QueryAttachmentContents, map => map.MapFrom(src => src.QueryAttachmentContents))
				.ForMember(t => t.QueryAttachments, map => map.MapFrom(src => src.QueryAttachments))
				.ForMember(t => t.QueryFromToCcBcc, map => map.MapFrom(src => src.QueryFromToCcBcc))
				.ForMember(t => t.QueryMessageBody, map => map.MapFrom(src => src.QueryMessageBody))
				.ForMember(t => t.QuerySubject, map => map.MapFrom(src => src.QuerySubject))
				.ForMember(t => t.To, map => map.MapFrom(src => src.To))
				.ForMember(t => t.Folder, map => map.MapFrom(src => src.Folder))
				.ForMember(t => t.SizeMax, map => map.MapFrom(src => src.SizeMax))
				.ForMember(t => t.SizeMin, map => map.MapFrom(src => src.SizeMin))
				.ForMember(t => t.FolderRecurse, map => map.MapFrom(src => src.FolderRecurse))
				.ForMember(t => t.Priority, map => map.MapFrom(src => src.Priority))
				;
		}

		#endregion
	}

	#endregion
}
