using System.ComponentModel;
using AutoMapper;
using RalviRio.Common.Interfaces;
using AuthenticationSessionState2 = RalviRio.Common.Communication.AuthenticationSessionState;
using RestApi = RalviRio.RestApi;

/// <summary>
/// Automapper which maps an internally used enumeration for representation of the state of an authentication session
/// to an enumeration value used in comunication with API clients.
/// </summary>
internal sealed class AuthenticationSessionStateProfile : Profile
{
    public override string ProfileName => nameof(AuthenticationSessionStateProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<AuthenticationSessionState2, RestApi.Models.AuthenticationSessionStateEnum>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case AuthenticationSessionState2.NotFound:
                        return RestApi.Models.AuthenticationSessionStateEnum.NotFound;

                    case AuthenticationSessionState2.OpenIDConnectInProgress:
                        return RestApi.Models.AuthenticationSessionStateEnum.OpenIDConnectInProgress;

                    case AuthenticationSessionState2.OpenIDConnectFailed:
                        return RestApi.Models.AuthenticationSessionStateEnum.OpenIDConnectFailed;

                    case AuthenticationSessionState2.OpenIDAuthenticated:
                        return RestApi.Models.AuthenticationSessionStateEnum.OpenIDAuthenticated;

                    default:
                        throw new InvalidEnumArgumentException(nameof(value));
                }
            });
    }
}
