using System.ComponentModel;
using AutoMapper;
using IdP = RalviRio.RestApi.Models;

/// <summary>
/// Automapper which maps an internally used enumeration for representation of the auth context
/// to an enumeration value used in comunication with API clients.
/// </summary>
internal sealed class AuthenticationSessionContextProfile : Profile
{
    public override string ProfileName => nameof(AuthenticationSessionContextProfile);

    /// <summary>
    /// Configures automappers profile based on this class.
    /// </summary>
    protected override void Configure()
    {
        Mapper.CreateMap<IdP.AuthenticationSessionContext, AuthenticationContext>()
            .ConvertUsing(value =>
            {
                switch (value)
                {
                    case IdP.AuthenticationSessionContext.WebAccess:
                    case IdP.AuthenticationSessionContext.RestApi:
                        return AuthenticationContext.Web;

                    case IdP.AuthenticationSessionContext.OutlookAppWeb:
                        return AuthenticationContext.OutlookApp;

                    case IdP.AuthenticationSessionContext.OutlookAppDesktop:
                        return AuthenticationContext.OutlookApp;

                    default:
                        throw new InvalidEnumArgumentException(nameof(value));
                }
            }
        );
    }
}
