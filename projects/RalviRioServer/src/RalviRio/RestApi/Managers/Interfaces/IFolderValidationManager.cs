/*
 * Checks that a folder does or does not exist, naming the argument concerned; the overloads taking
 * an ApiErrorCode let the caller choose the code reported.
 */
using RalviRio.Common.Interfaces;

namespace RalviRio.RestApi.Managers.Interfaces
{
  public interface IFolderValidationManager
  {
    void ValidateFolderExists(string folderName, string argumentName);
    void ValidateFolderExists(string folderName, string argumentName, ApiErrorCode code);
    void ValidateFolderNotExists(string folderName, string argumentName);
    void ValidateFolderNotExists(string folderName, string argumentName, ApiErrorCode code);
  }
}
