/*
 * Produces a dereferred form of a URL and checks a referrer against a referred URL.
 */
namespace RalviRio.RestApi.Services.Interfaces
{
  public interface IDereferUrlManagerService
  {
    string GetDereferredUrl(string url);
    bool ValidateReferrerUrl(string referrerUrl, string referredUrl);
  }
}
