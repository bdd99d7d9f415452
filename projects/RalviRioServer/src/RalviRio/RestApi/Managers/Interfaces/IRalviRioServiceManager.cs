/*
 * Gives REST code both the IRalviRioService contract and a RalviRioServiceClient.
 */
using RalviRio.Common.Interfaces;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface IRalviRioServiceManager
  {
    IRalviRioService Server { get; }
    RalviRioServiceClient ServiceClient { get; }
  }
}
