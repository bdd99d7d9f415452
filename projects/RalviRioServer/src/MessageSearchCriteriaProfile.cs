/*
 * Builds an AutoMapper map that turns the REST API's message search criteria into the common
 * search criteria type. Most members are copied across unchanged. The two date ranges are
 * normalised: a missing bound becomes DateTime.MinValue or DateTime.MaxValue marked as UTC. Each
 * range's flag is NotSpecified only when both of its bounds are null. The parsed, interval and ID
 * members of the target are excluded, so the map fills only values that the request itself
 * carries.
 */
using System;
using AutoMapper;
using RestApi = RalviRio.RestApi;
using Common = RalviRio.Common;

internal sealed class MessageSearchCriteriaProfile: global::AutoMapper.Profile
{
	/// <summary>
	/// A fixed name for this profile, kept the same as the class name.
	/// </summary>
	public override string ProfileName { get { return "MessageSearchCriteriaProfile"; } }

	protected override void Configure()
	{
		// Worked example: DateRangeFrom is set and DateRangeTo is null, so DateRange is
		// EvaluatedUtc. DateRangeFrom is copied and DateRangeTo becomes MaxValue (Utc), which
		// leaves the range open at its upper end. When both bounds are null, DateRange is
		// NotSpecified and the bounds still become MinValue and MaxValue, so later code always
		// gets non-null dates. The archive range follows the same rule. Ignore tells AutoMapper
		// not to fill the target members listed below from the source by name, so they keep
		// whatever the target object already holds.
		Mapper.CreateMap<RestApi.Models.MessageSearchCriteria, Common.Types.MessageSearchCriteria>()
			// properties taken from the REST API model
			.ForMember(t => t.From, map => { map.MapFrom(src => src.From); })
			.ForMember(t => t.DateRange, map => { map.MapFrom(src => src.DateRangeFrom == null && src.DateRangeTo == null ? Common.Types.MessageSearchCriteria.DateRangeEnum.NotSpecified : Common.Types.MessageSearchCriteria.DateRangeEnum.EvaluatedUtc); })
			.ForMember(t => t.DateRangeFrom, map => { map.MapFrom(src => src.DateRangeFrom ?? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc)); })
			.ForMember(t => t.DateRangeTo, map => { map.MapFrom(src => src.DateRangeTo ?? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc)); })
			.ForMember(t => t.ArchiveDateRange, map => { map.MapFrom(src => src.ArchiveDateRangeFrom == null && src.ArchiveDateRangeTo == null ? Common.Types.MessageSearchCriteria.DateRangeEnum.NotSpecified : Common.Types.MessageSearchCriteria.DateRangeEnum.EvaluatedUtc); })
			.ForMember(t => t.ArchiveDateRangeFrom, map => { map.MapFrom(src => src.ArchiveDateRangeFrom ?? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc)); })
			.ForMember(t => t.ArchiveDateRangeTo, map => { map.MapFrom(src => src.ArchiveDateRangeTo ?? DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc)); })
			.ForMember(t => t.HasAttachments, map => { map.MapFrom(src => src.HasAttachments); })
			.ForMember(t => t.Query, map => { map.MapFrom(src => src.Query); })
			.ForMember(t => t.QueryAttachmentContents, map => { map.MapFrom(src => src.QueryAttachmentContents); })
			.ForMember(t => t.QueryAttachments, map => { map.MapFrom(src => src.QueryAttachments); })
			.ForMember(t => t.QueryFromToCcBcc, map => { map.MapFrom(src => src.QueryFromToCcBcc); })
			.ForMember(t => t.QueryMessageBody, map => { map.MapFrom(src => src.QueryMessageBody); })
			.ForMember(t => t.QuerySubject, map => { map.MapFrom(src => src.QuerySubject); })
			.ForMember(t => t.To, map => { map.MapFrom(src => src.To); })
			.ForMember(t => t.Folder, map => { map.MapFrom(src => src.Folder); })
			.ForMember(t => t.SizeMax, map => { map.MapFrom(src => src.SizeMax); })
			.ForMember(t => t.SizeMin, map => { map.MapFrom(src => src.SizeMin); })
			.ForMember(t => t.FolderRecurse, map => { map.MapFrom(src => src.FolderRecurse); })
			.ForMember(t => t.Priority, map => { map.MapFrom(src => src.Priority); })

			// internal properties ignored
			.ForMember(t => t.__QueryParsed, map => { map.Ignore(); })
			.ForMember(t => t.__FromParsed, map => { map.Ignore(); })
			.ForMember(t => t.__ToParsed, map => { map.Ignore(); })
			.ForMember(t => t.DateInterval, map => { map.Ignore(); })
			.ForMember(t => t.IntervalCount, map => { map.Ignore(); })
			.ForMember(t => t.ArchiveDateInterval, map => { map.Ignore(); })
			.ForMember(t => t.ArchiveDateIntervalCount, map => { map.Ignore(); })
			.ForMember(t => t.__UserFolderID, map => { map.Ignore(); })
			.ForMember(t => t.FileGroupID, map => { map.Ignore(); })
			.ForMember(t => t.__FolderID, map => { map.Ignore(); })
			;
	}
}
