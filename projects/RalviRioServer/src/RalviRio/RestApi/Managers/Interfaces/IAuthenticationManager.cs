/*
 * Signs a caller in with login or server credentials, then revokes, validates or renews tokens;
 * each of these has one overload taking a Token and one without.
 */
using RalviRio.Common.Types;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface IAuthenticationManager
  {
    AuthenticationResult Authenticate(LoginCredentials loginCredentials);
    AuthenticationResult Authenticate(ServerCredentials serverCredentials);

    void Revoke(Token token);
    void Revoke();

    bool Validate(Token token);
    bool Validate();

    AuthenticationResult Renew(Token token, int tokenTimeoutInMilliseconds);
    AuthenticationResult Renew(int tokenTimeoutInMilliseconds);
  }
}
