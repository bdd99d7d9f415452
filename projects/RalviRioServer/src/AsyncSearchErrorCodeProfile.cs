/*
 * Registers a one-way AutoMapper conversion from the common search error code to the REST model
 * enum. An explicit switch pairs the three known members by name, not by numeric value. Any value
 * with no case here, such as an integer cast to the enum, makes the conversion throw instead of
 * producing a result.
 */
using AutoMapper;
using RalviRio.Common.Search;
using RalviRio.RestApi.Models;
using System;

/// <summary>
/// AsyncSeachErrorCode Type Mapping
/// </summary>
internal sealed class AsyncSearchErrorCodeProfile : Profile
{
    /// <see cref="Profile" />
    public override string ProfileName => "AsyncSearchErrorCodeEnumProfile";
    /// <summary>
    /// Configure new model by factory.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<RalviRio.Common.Search.AsyncSearchErrorCode, RalviRio.RestApi.Models.AsyncSearchErrorCodeEnum>()
            .ConvertUsing(value =>
            {
                // Unspecified and None are separate members and stay separate here, so a caller
                // can still tell an unset code from an explicit "no error".
                switch (value)
                {
                    case RalviRio.Common.Search.AsyncSearchErrorCode.Unspecified:
                        return RalviRio.RestApi.Models.AsyncSearchErrorCodeEnum.Unspecified;
                    case RalviRio.Common.Search.AsyncSearchErrorCode.AccessDenied:
                        return RalviRio.RestApi.Models.AsyncSearchErrorCodeEnum.AccessDenied;
                    case RalviRio.Common.Search.AsyncSearchErrorCode.None:
                        return RalviRio.RestApi.Models.AsyncSearchErrorCodeEnum.None;
                    default:
                        // Throwing keeps an unmapped code from silently appearing in API output as
                        // one of the three known values.
                        throw new InvalidOperationException($"Invalid value of AsyncSearchErrorCode.");
                }
            });
    }
}
