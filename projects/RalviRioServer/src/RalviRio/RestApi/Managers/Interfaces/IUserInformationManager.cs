/*
 * Reads user information without arguments and applies a ChangePassword request.
 */
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface IUserInformationManager
  {
    UserInfo GetUserInformation();
    void ChangePassword(ChangePassword changePassword);
  }
}
