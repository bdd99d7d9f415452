/*
 * Hands out a RalviRioServiceClient chosen for a given incoming HTTP request.
 */
using System.Net.Http;
using RalviRio.Common.Interfaces;

namespace RalviRio.OpenIDConnect
{
  public interface IOpenIDRalviRioServiceClientProvider
  {
    RalviRioServiceClient GetServiceClient(HttpRequestMessage requestMessage);
  }
}
