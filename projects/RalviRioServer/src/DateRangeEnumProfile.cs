/*
 * Registers two-way AutoMapper conversions between the REST model DateRangeEnum and the
 * DateRangeEnum nested in the common MessageSearchCriteria type. Both switches pair the same
 * fourteen members by name, so mapping does not depend on matching numeric values. The directions
 * are not symmetric, because the common enum also has EvaluatedUtc and the reverse conversion
 * refuses it with an exception. A criteria object carrying that value therefore cannot be mapped
 * back to the API model. Any value with no case in either switch throws InvalidOperationException.
 */
using AutoMapper;
using System;
using Common = RalviRio.Common;
using Models = RalviRio.RestApi.Models;

/// <summary>
/// DateRangeEnum Type Mapping
/// </summary>
internal sealed class DateRangeEnumProfile : Profile
{
    /// <see cref="Profile" />
    public override string ProfileName => "DateRangeEnumProfile";
    /// <summary>
    /// Configure new model by factory.
    /// </summary>
    protected override void Configure()
    {
        // Model to common direction; each of the fourteen cases has a same-named counterpart in
        // the common enum.
        Mapper.CreateMap<Models.DateRangeEnum, Common.Types.MessageSearchCriteria.DateRangeEnum>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    // Cases are in alphabetical order. Case order does not change a switch's
                    // result, so a new member can go anywhere, as long as both switches get it.
                    case Models.DateRangeEnum.Custom: return Common.Types.MessageSearchCriteria.DateRangeEnum.Custom;
                    case Models.DateRangeEnum.LastMonth: return Common.Types.MessageSearchCriteria.DateRangeEnum.LastMonth;
                    case Models.DateRangeEnum.LastWeek: return Common.Types.MessageSearchCriteria.DateRangeEnum.LastWeek;
                    case Models.DateRangeEnum.LastYear: return Common.Types.MessageSearchCriteria.DateRangeEnum.LastYear;
                    case Models.DateRangeEnum.NotOlderThanDate: return Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanDate;
                    case Models.DateRangeEnum.NotOlderThanRange: return Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanRange;
                    // NotSpecified is mapped like every other member, not treated as a default, so
                    // it round-trips unchanged.
                    case Models.DateRangeEnum.NotSpecified: return Common.Types.MessageSearchCriteria.DateRangeEnum.NotSpecified;
                    case Models.DateRangeEnum.OlderThanDate: return Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanDate;
                    case Models.DateRangeEnum.OlderThanRange: return Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanRange;
                    case Models.DateRangeEnum.ThisMonth: return Common.Types.MessageSearchCriteria.DateRangeEnum.ThisMonth;
                    case Models.DateRangeEnum.ThisWeek: return Common.Types.MessageSearchCriteria.DateRangeEnum.ThisWeek;
                    case Models.DateRangeEnum.ThisYear: return Common.Types.MessageSearchCriteria.DateRangeEnum.ThisYear;
                    case Models.DateRangeEnum.Today: return Common.Types.MessageSearchCriteria.DateRangeEnum.Today;
                    case Models.DateRangeEnum.Yesterday: return Common.Types.MessageSearchCriteria.DateRangeEnum.Yesterday;
                    // Reached by undefined values and by any model member not listed above; the
                    // mapping fails rather than guessing a range.
                    default: throw new InvalidOperationException($"Invalid value of DateRangeEnum.");
                }
            });
        // Common to model direction: the same fourteen pairs reversed, plus an explicit refusal of
        // EvaluatedUtc.
        Mapper.CreateMap<Common.Types.MessageSearchCriteria.DateRangeEnum, Models.DateRangeEnum>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.Custom: return Models.DateRangeEnum.Custom;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.LastMonth: return Models.DateRangeEnum.LastMonth;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.LastWeek: return Models.DateRangeEnum.LastWeek;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.LastYear: return Models.DateRangeEnum.LastYear;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanDate: return Models.DateRangeEnum.NotOlderThanDate;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.NotOlderThanRange: return Models.DateRangeEnum.NotOlderThanRange;
                    // NotSpecified on the common side maps back to NotSpecified, so a model to
                    // common to model round trip returns the original value for every listed
                    // member.
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.NotSpecified: return Models.DateRangeEnum.NotSpecified;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanDate: return Models.DateRangeEnum.OlderThanDate;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.OlderThanRange: return Models.DateRangeEnum.OlderThanRange;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.ThisMonth: return Models.DateRangeEnum.ThisMonth;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.ThisWeek: return Models.DateRangeEnum.ThisWeek;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.ThisYear: return Models.DateRangeEnum.ThisYear;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.Today: return Models.DateRangeEnum.Today;
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.Yesterday: return Models.DateRangeEnum.Yesterday;
                    // EvaluatedUtc gets its own case so the exception names the unsupported value
                    // instead of reporting a generic invalid one. The mapping still fails, as in
                    // the default case.
                    case Common.Types.MessageSearchCriteria.DateRangeEnum.EvaluatedUtc: throw new InvalidOperationException($"EvaluatedUtc not supported in Rest API.");
                    // Any other common value, including undefined integers cast to the enum,
                    // throws as well.
                    default: throw new InvalidOperationException($"Invalid value of DateRangeEnum.");
                }
            });
    }
}
