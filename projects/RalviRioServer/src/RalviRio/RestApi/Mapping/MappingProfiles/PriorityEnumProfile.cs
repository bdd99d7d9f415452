/*
 * Registers two AutoMapper conversions between the internal priority enum and the priority enum
 * nested in the search-criteria model, one for each direction. Each conversion is a switch that
 * pairs members by name, not by numeric value. Any value without a case, such as an integer cast
 * to the enum, raises InvalidOperationException. Both maps are registered through the static
 * Mapper when AutoMapper runs Configure.
 */
namespace RalviRio.RestApi.Mapping.MappingProfiles
{
    using System;
    using AutoMapper;
    using RalviRio.Common.Types;
    using RalviRio.RestApi.Models;

    public sealed class PriorityEnumProfile : Profile
    {
        #region Overrides of Profile

        protected override void Configure()
        {
            // ConvertUsing replaces member-wise mapping, so the lambda alone decides the result;
            // for example, internal High yields the model's High.
            Mapper.CreateMap<PriorityEnum, MessageSearchCriteria.PriorityEnum>()
                .ConvertUsing(
                    (PriorityEnum priorityEnum) =>
                    {
                        switch (priorityEnum)
                        {
                            case PriorityEnum.High:
                                return MessageSearchCriteria.PriorityEnum.High;
                            case PriorityEnum.Low:
                                return MessageSearchCriteria.PriorityEnum.Low;
                            case PriorityEnum.Normal:
                                return MessageSearchCriteria.PriorityEnum.Normal;
                            case PriorityEnum.NotSpecified:
                                return MessageSearchCriteria.PriorityEnum.NotSpecified;
                            // Reached only by values outside the four named members. A member
                            // added to the internal enum without a case here throws when it is
                            // mapped.
                            default:
                                throw new InvalidOperationException(
                                    "Priority type conversion for this value is not defined.");
                        }
                    });

            // Reverse direction mirrors the first switch, so a value mapped out and back returns
            // the same member.
            Mapper.CreateMap<MessageSearchCriteria.PriorityEnum, PriorityEnum>()
                .ConvertUsing(
                    (MessageSearchCriteria.PriorityEnum priorityEnum) =>
                    {
                        switch (priorityEnum)
                        {
                            case MessageSearchCriteria.PriorityEnum.High:
                                return PriorityEnum.High;
                            case MessageSearchCriteria.PriorityEnum.Low:
                                return PriorityEnum.Low;
                            case MessageSearchCriteria.PriorityEnum.Normal:
                                return PriorityEnum.Normal;
                            case MessageSearchCriteria.PriorityEnum.NotSpecified:
                                return PriorityEnum.NotSpecified;
                            // Same guard for the model enum. An unlisted value fails loudly
                            // instead of defaulting to a priority.
                            default:
                                throw new InvalidOperationException(
                                    "Priority type conversion for this value is not defined.");
                        }
                    });
        }

        #endregion
    }
}
