using System;
using AutoMapper;
using RestApi = RalviRio.RestApi;

/// <summary>
/// Automapper which maps an internally used enumeration for representation of the user authentication
/// to an enumeration value used in comunication with API clients.
/// </summary>
internal sealed class AuthenticationModeProfile : Profile
{
    public override string ProfileName => nameof(AuthenticationModeProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<AuthenticationType, RestApi.Models.AuthenticationMode>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case AuthenticationType.Integrated:
                        return RestApi.Models.AuthenticationMode.Integrated;

                    case AuthenticationType.DirectoryServices:
                        return RestApi.Models.AuthenticationMode.DirectoryService;

                    default:
                        throw new ArgumentOutOfRangeException("UserAuth");
                }
            });
    }
}
