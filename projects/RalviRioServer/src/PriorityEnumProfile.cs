/*
 * Converts priority values both ways between the REST API enum and the common search criteria
 * enum. Each direction uses an explicit switch rather than AutoMapper's own matching of enum names
 * or values. High, Low, Normal and NotSpecified each map to the member with the same name. Any
 * other value throws InvalidOperationException, for example an integer cast to the enum that names
 * no member.
 */
using AutoMapper;
using RestApi = RalviRio.RestApi;
using Common = RalviRio.Common;

internal sealed class PriorityEnumProfile: global::AutoMapper.Profile
{
	public override string ProfileName { get { return "PriorityEnumProfile"; } }

	protected override void Configure()
	{
        // Request direction, from the REST model to the common type.
        Mapper.CreateMap<RestApi.Models.PriorityEnum, Common.Types.MessageSearchCriteria.PriorityEnum>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case RestApi.Models.PriorityEnum.High:
                        return Common.Types.MessageSearchCriteria.PriorityEnum.High;
                    case RestApi.Models.PriorityEnum.Low:
                        return Common.Types.MessageSearchCriteria.PriorityEnum.Low;
                    case RestApi.Models.PriorityEnum.Normal:
                        return Common.Types.MessageSearchCriteria.PriorityEnum.Normal;
                    case RestApi.Models.PriorityEnum.NotSpecified:
                        return Common.Types.MessageSearchCriteria.PriorityEnum.NotSpecified;
                    // Reached only by values outside the four named members. The error names the
                    // source enum type.
                    default:
                        throw new System.InvalidOperationException($"Invalid value of {nameof(RestApi.Models.PriorityEnum)}.");
                }
            })
            ;

        // Reverse direction, from the common type back to the REST model. It has the same four
        // cases, so a member added to either enum must be added here as well, or that value will
        // throw.
        Mapper.CreateMap<Common.Types.MessageSearchCriteria.PriorityEnum, RestApi.Models.PriorityEnum>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case Common.Types.MessageSearchCriteria.PriorityEnum.High:
                        return RestApi.Models.PriorityEnum.High;
                    case Common.Types.MessageSearchCriteria.PriorityEnum.Low:
                        return RestApi.Models.PriorityEnum.Low;
                    case Common.Types.MessageSearchCriteria.PriorityEnum.Normal:
                        return RestApi.Models.PriorityEnum.Normal;
                    case Common.Types.MessageSearchCriteria.PriorityEnum.NotSpecified:
                        return RestApi.Models.PriorityEnum.NotSpecified;
                    default:
                        // The message names the common enum type, which shows which direction
                        // failed.
                        throw new System.InvalidOperationException($"Invalid value of {nameof(Common.Types.MessageSearchCriteria.PriorityEnum)}.");
                }
            })
            ;
    }
}
