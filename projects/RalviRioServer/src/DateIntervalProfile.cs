/*
 * Registers AutoMapper conversions in both directions between the REST model DateInterval and the
 * common DateInterval. Two switches pair None, Day, Week, Month and Year by name. Each direction
 * is a separate switch, so both lists must be kept in step. A member that exists in one enum but
 * has no case here throws InvalidOperationException during mapping rather than passing through by
 * its numeric value.
 */
using System;
using AutoMapper;
using Common = RalviRio.Common;
using Models = RalviRio.RestApi.Models;

/// <summary>
/// DateInterval Type Mapping
/// </summary>
internal sealed class DateIntervalProfile : Profile
{
    /// <see cref="Profile" />
    public override string ProfileName => "DateIntervalEnumProfile";
    /// <summary>
    /// Configure new model by factory.
    /// </summary>
    protected override void Configure()
    {
        // Model to common direction; the mapping does not rely on the two enums having equal
        // underlying numbers.
        Mapper.CreateMap<Models.DateInterval, Common.Types.DateInterval>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case Models.DateInterval.None: return Common.Types.DateInterval.None;
                    case Models.DateInterval.Day: return Common.Types.DateInterval.Day;
                    case Models.DateInterval.Week: return Common.Types.DateInterval.Week;
                    case Models.DateInterval.Month: return Common.Types.DateInterval.Month;
                    case Models.DateInterval.Year: return Common.Types.DateInterval.Year;
                    // Reached by any undefined value, for example an integer cast to the enum, as
                    // well as by members with no case above.
                    default: throw new InvalidOperationException($"Invalid value of DateInterval.");
                }
            });
        // Common to model direction, mirroring the switch above case for case; adding a member
        // means adding it to both switches.
        Mapper.CreateMap<Common.Types.DateInterval, Models.DateInterval>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case Common.Types.DateInterval.None: return Models.DateInterval.None;
                    case Common.Types.DateInterval.Day: return Models.DateInterval.Day;
                    case Common.Types.DateInterval.Week: return Models.DateInterval.Week;
                    case Common.Types.DateInterval.Month: return Models.DateInterval.Month;
                    case Common.Types.DateInterval.Year: return Models.DateInterval.Year;
                    // Same failure rule as the other direction: unknown values throw instead of
                    // falling back to None.
                    default: throw new InvalidOperationException($"Invalid value of DateInterval.");
                }
            });
    }
}
