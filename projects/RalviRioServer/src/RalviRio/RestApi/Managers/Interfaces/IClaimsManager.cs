/*
 * Reads tokens, the authorization token and the client IP, either from a given HttpRequestMessage
 * or without one; the Try variants return a bool and give the value through out.
 */
using System.Net.Http;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface IClaimsManager
  {
    Token GetMsUserToken(HttpRequestMessage request);
    Token GetMsSessionToken(HttpRequestMessage request);
    Token GetToken(HttpRequestMessage request);
    Token GetToken();

    bool TryGetToken(out Token token);
    string GetAuthorizationToken(HttpRequestMessage request);
    string GetAuthorizationToken();
    bool TryGetAuthorizationToken(out string authorizationToken);
    void SetToken(HttpRequestMessage request);
    System.Net.IPAddress GetIpAddress();
  }
}
