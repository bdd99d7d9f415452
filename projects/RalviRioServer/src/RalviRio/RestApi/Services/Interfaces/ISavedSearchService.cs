/*
 * Manages saved search criteria per archive by name: reading, inserting or replacing, patching,
 * deleting, moving and checking existence.
 */
using System.Collections.Generic;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Services.Interfaces
{
  public interface ISavedSearchService
  {
    SavedSearchMessageCriteria GetSavedSearchBySearchName(string archiveId, string savedSearchName);
    SavedSearchMessageCriteria UpsertSavedSearch(string archiveId, string savedSearchName, SavedSearchMessageCriteria criteria);
    SavedSearchMessageCriteria PatchSavedSearch(string archiveId, string savedSearchName, SavedSearchMessageCriteria criteria);
    void DeleteSavedSearch(string archiveId, string savedSearchName);
    void MoveSavedSearch(string archiveId, Move moveSavedSearch);
    /// <summary>
    /// Unlike the other members, this lookup is keyed by userName rather than by archiveId and
    /// search name.
    /// </summary>
    IEnumerable<string> GetSavedSearchesByUserName(string userName);
    bool SavedSearchExists(string archiveId, string savedSearchName);
  }
}
