using AutoMapper;
using RalviRio.Common.Interfaces;
using RestApi = RalviRio.RestApi;

/// <summary>
/// Automapper which maps an internally used enumeration for representation of the Web API error codes 
/// to an enumeration value used in comunication with API clients.
/// </summary>
internal sealed class ApiErrorCodeEnumProfile : Profile
{
    public override string ProfileName => nameof(ApiErrorCodeEnumProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<ApiErrorCode, RestApi.Models.ApiErrorCodeEnum>()
              .ConvertUsing(value => (RestApi.Models.ApiErrorCodeEnum)value);
    }
}
