/*
 * Translates search date range options in both directions between the outward model enum and the
 * internal search criteria enum, registering one converter per direction on the static AutoMapper
 * configuration. Each converter matches members by name in a switch rather than casting, so the
 * two enums need not share numeric values. A member added to either enum needs a case in both
 * converters, or mapping it throws InvalidOperationException at run time.
 */
using System;
using AutoMapper;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
	public sealed class DateRangeEnumProfile : Profile
	{
		public override string ProfileName {
			get {
				return az.ctz.Get(308496);
			}
		}

		/// <summary>
		/// Configure only registers the two maps; the converters run later, whenever Mapper maps a
		/// value of one of these enum types.
		/// </summary>
		protected override void Configure()
		{
			// In the inbound direction every outward member has an internal counterpart of the
			// same name, for example LastWeek maps to LastWeek.
			Mapper.CreateMap<RalviRio.RestApi.Models.DateRangeEnum, RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum>().ConvertUsing(delegate(RalviRio.RestApi.Models.DateRangeEnum a)
			{
				RalviRio.RestApi.Models.DateRangeEnum dateRangeEnum = a;
				// NotSpecified is listed like any other member, so it round-trips as a value
				// instead of being treated as absent.
				switch (dateRangeEnum)
				{
				case RalviRio.RestApi.Models.DateRangeEnum.Custom:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.Custom;
				case RalviRio.RestApi.Models.DateRangeEnum.LastMonth:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.LastMonth;
				case RalviRio.RestApi.Models.DateRangeEnum.LastWeek:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.LastWeek;
				case RalviRio.RestApi.Models.DateRangeEnum.LastYear:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.LastYear;
				case RalviRio.RestApi.Models.DateRangeEnum.NotOlderThanDate:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanDate;
				case RalviRio.RestApi.Models.DateRangeEnum.NotOlderThanRange:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanRange;
				case RalviRio.RestApi.Models.DateRangeEnum.NotSpecified:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.NotSpecified;
				case RalviRio.RestApi.Models.DateRangeEnum.OlderThanDate:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanDate;
				case RalviRio.RestApi.Models.DateRangeEnum.OlderThanRange:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanRange;
				case RalviRio.RestApi.Models.DateRangeEnum.ThisMonth:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.ThisMonth;
				case RalviRio.RestApi.Models.DateRangeEnum.ThisWeek:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.ThisWeek;
				case RalviRio.RestApi.Models.DateRangeEnum.ThisYear:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.ThisYear;
				case RalviRio.RestApi.Models.DateRangeEnum.Today:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.Today;
				case RalviRio.RestApi.Models.DateRangeEnum.Yesterday:
					return RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.Yesterday;
				// Reached only by values outside the listed members, such as an integer cast to
				// the enum that names no member; the mapping then fails instead of passing some
				// default range on to the search.
				default:
					throw new InvalidOperationException(az.ctz.Get(323698));
				}
			});
			// The outbound direction covers the same fourteen named values, plus one internal-only
			// member that has no outward form.
			Mapper.CreateMap<RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum, RalviRio.RestApi.Models.DateRangeEnum>().ConvertUsing(delegate(RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum a)
			{
				RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum dateRangeEnum = a;
				switch (dateRangeEnum)
				{
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.Custom:
					return RalviRio.RestApi.Models.DateRangeEnum.Custom;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.LastMonth:
					return RalviRio.RestApi.Models.DateRangeEnum.LastMonth;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.LastWeek:
					return RalviRio.RestApi.Models.DateRangeEnum.LastWeek;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.LastYear:
					return RalviRio.RestApi.Models.DateRangeEnum.LastYear;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanDate:
					return RalviRio.RestApi.Models.DateRangeEnum.NotOlderThanDate;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanRange:
					return RalviRio.RestApi.Models.DateRangeEnum.NotOlderThanRange;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.NotSpecified:
					return RalviRio.RestApi.Models.DateRangeEnum.NotSpecified;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanDate:
					return RalviRio.RestApi.Models.DateRangeEnum.OlderThanDate;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanRange:
					return RalviRio.RestApi.Models.DateRangeEnum.OlderThanRange;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.ThisMonth:
					return RalviRio.RestApi.Models.DateRangeEnum.ThisMonth;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.ThisWeek:
					return RalviRio.RestApi.Models.DateRangeEnum.ThisWeek;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.ThisYear:
					return RalviRio.RestApi.Models.DateRangeEnum.ThisYear;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.Today:
					return RalviRio.RestApi.Models.DateRangeEnum.Today;
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.Yesterday:
					return RalviRio.RestApi.Models.DateRangeEnum.Yesterday;
				// EvaluatedUtc exists only on the internal enum, so criteria holding it cannot be
				// returned outward; it throws with its own message, separate from the catch-all
				// for undefined values.
				case RalviRio.Common.Types.MessageSearchCriteria.DateRangeEnum.EvaluatedUtc:
					throw new InvalidOperationException(az.ctz.Get(323743));
				// Uses the same message key as the inbound default and applies to any value not
				// named above.
				default:
					throw new InvalidOperationException(az.ctz.Get(323698));
				}
			});
		}
	}
}
