/*
 * Lists the archives known to the REST API as ArchiveInfo records.
 */
using System.Collections.Generic;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Services.Interfaces
{
  public interface IArchiveService
  {
    IEnumerable<ArchiveInfo> GetArchives();
  }
}
