/*
 * REST folder operations scoped by archiveId: existence checks, child listings from the archive
 * root or from a parent path, moves and creation.
 */
using System.Collections.Generic;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Services.Interfaces
{
  public interface IFolderService
  {
    bool FolderExists(string archiveId, string folderPath);
    IEnumerable<Folder> GetChildFolders(string archiveId, bool includeFolderSize);
    IEnumerable<Folder> GetChildFolders(string archiveId, string parentFolderPath, bool includeFolderSize);
    void MoveFolder(string archiveId, string parentFolderPath, string folderName, string folderPath);
    void CreateFolder(string archiveId, string folderPath);
  }
}
