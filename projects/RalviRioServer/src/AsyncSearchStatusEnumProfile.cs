using System;
using AutoMapper;
using RalviRio.Common.Search;
using RestApi = RalviRio.RestApi.Models;

/// <summary>
/// Automapper which maps an internally used enumeration for representation of the search status 
/// to an enumeration value used in comunication with API clients.
/// </summary>
internal sealed class AsyncSearchStatusEnumProfile : Profile
{
    public override string ProfileName => nameof(AsyncSearchStatusEnumProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<AsyncSearchStatusEnum, RestApi.AsyncSearchStatusEnum>()
           .ConvertUsing(value =>
           {
               switch (value)
               {
                   case AsyncSearchStatusEnum.Active:
                       return RestApi.AsyncSearchStatusEnum.Active;

                   case AsyncSearchStatusEnum.Cancelled:
                       return RestApi.AsyncSearchStatusEnum.Cancelled;

                   case AsyncSearchStatusEnum.Failed:
                       return RestApi.AsyncSearchStatusEnum.Failed;

                   case AsyncSearchStatusEnum.Finished:
                       return RestApi.AsyncSearchStatusEnum.Finished;

                   default:
                       throw new InvalidOperationException("Invalid value of AsyncSearchStatusEnum.");
               }
           });
    }
}
