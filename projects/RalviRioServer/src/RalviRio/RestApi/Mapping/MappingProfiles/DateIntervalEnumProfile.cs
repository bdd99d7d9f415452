/*
 * Registers converters in both directions between the REST model's date interval and the common
 * one. AutoMapper can then turn intervals arriving from clients into common values and turn common
 * values back into model values. Each direction matches None, Day, Week, Month and Year by name
 * and rejects everything else.
 */
using System;
using AutoMapper;
using RalviRio.RestApi.Models;
using DateInterval = RalviRio.Common.Types.DateInterval;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    public sealed class DateIntervalEnumProfile : Profile
    {
        public override string ProfileName => GetType().Name;

        protected override void Configure()
        {
            // Model to common: a model value outside the five named members, such as a cast
            // integer with no matching member, reaches the throw and makes the mapping fail with
            // InvalidOperationException.
            Mapper.CreateMap<Models.DateInterval, DateInterval>()
                .ConvertUsing(
                    a =>
                        {
                            switch (a)
                            {
                                case Models.DateInterval.None:
                                    return DateInterval.None;

                                case Models.DateInterval.Day:
                                    return DateInterval.Day;

                                case Models.DateInterval.Week:
                                    return DateInterval.Week;

                                case Models.DateInterval.Month:
                                    return DateInterval.Month;

                                case Models.DateInterval.Year:
                                    return DateInterval.Year;
                            }

                            throw new InvalidOperationException();
                        });

            // Common to model mirrors the map above case for case. Adding an interval therefore
            // means adding a case to both switches, or the new value throws in one direction.
            Mapper.CreateMap<DateInterval, Models.DateInterval>()
                .ConvertUsing(
                    a =>
                        {
                            switch (a)
                            {
                                case DateInterval.None:
                                    return Models.DateInterval.None;

                                case DateInterval.Day:
                                    return Models.DateInterval.Day;

                                case DateInterval.Week:
                                    return Models.DateInterval.Week;

                                case DateInterval.Month:
                                    return Models.DateInterval.Month;

                                case DateInterval.Year:
                                    return Models.DateInterval.Year;
                            }

                            throw new InvalidOperationException();
                        });
        }
    }
}
