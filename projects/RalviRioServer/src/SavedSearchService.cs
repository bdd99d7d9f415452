/*
 * SavedSearchService stores each user's saved searches as named user-data entries in one server
 * folder. On save, the criteria are mapped from the REST model to the common
 * MessageSearchCriteria, serialized to a string and normalized; on load, the steps run in reverse.
 * Existence is tested by attempting a load. Every add, get, update, delete and rename checks
 * existence first and answers with Conflict or ResourceNotFound as an ApiException.
 */
using System.Collections.Generic;
using AutoMapper;
using RalviRio.RestApi.DataAccess;
using RalviRio.RestApi.Models;
using RalviRio.Common.Interfaces;

internal sealed class SavedSearchService : IRestSavedSearchService
{
    #region Constants
    /// <summary>
    /// This names the per-user data folder that holds every saved search. All calls in this class
    /// must use the same value to see the same entries.
    /// </summary>
    private const string UserDataFolderSavedSearch = "SearchCriteria";
    #endregion

    #region Fields
    private readonly IServerHandle ralviRioServiceManager;
    #endregion

    #region Constructors
    public SavedSearchService(IServerHandle ralviRioServiceManager)
    {
        this.ralviRioServiceManager = ralviRioServiceManager;
    }
    #endregion

    #region IRestSavedSearchService Members
    public SavedSearchMessageCriteria AddSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch)
    {
        if (!this.SavedSearchExists(userName, searchName))
        {
            RalviRio.Common.Types.MessageSearchCriteria messageSearchCriteria = Mapper.Map<RalviRio.Common.Types.MessageSearchCriteria>(savedSearch);
            // The caller's savedSearch object is returned as it was sent, not read back from
            // storage.
            this.ralviRioServiceManager.Server.UserDataSave(userName, SavedSearchService.UserDataFolderSavedSearch, searchName, StringNormalizer.Normalize(messageSearchCriteria.SerializeAsString()));
            return savedSearch;
        }
        throw new ApiException(SR.SavedSearchAllreadyExisting(searchName), ApiErrorCode.Conflict);
    }

    public void DeleteSavedSearch(string userName, string searchName)
    {
        if (this.SavedSearchExists(userName, searchName))
        {
            this.ralviRioServiceManager.Server.UserDataDelete(userName, SavedSearchService.UserDataFolderSavedSearch, searchName);
        }
        else
        {
            throw new ApiException(SR.SavedSearchNotExisting(searchName), ApiErrorCode.ResourceNotFound);
        }
    }

    public SavedSearchMessageCriteria GetSavedSearch(string userName, string searchName)
    {
        SavedSearchMessageCriteria savedSearchMessageCriteria;
        if (this.SavedSearchExists(userName, searchName))
        {
            // The loaded text is normalized as well before it is deserialized and mapped back to
            // the REST model.
            RalviRio.Common.Types.MessageSearchCriteria  messageSearchCriteria = RalviRio.Common.Types.MessageSearchCriteria.Deserialize(StringNormalizer.Normalize(this.ralviRioServiceManager.Server.UserDataLoad(userName, SavedSearchService.UserDataFolderSavedSearch, searchName)));
            savedSearchMessageCriteria = Mapper.Map<SavedSearchMessageCriteria>(messageSearchCriteria);
        }
        else
        {
            throw new ApiException(SR.SavedSearchNotExisting(searchName), ApiErrorCode.ResourceNotFound);
        }

        return savedSearchMessageCriteria;
    }

    public IEnumerable<string> GetSavedSearchesByUserName(string userName)
    {
        // This lists the entry names only; it does not load their contents.
        return this.ralviRioServiceManager.Server.UserDataList(userName, SavedSearchService.UserDataFolderSavedSearch);
    }

    public bool SavedSearchExists(string userName, string searchName)
    {
        try
        {
            // The loaded value is discarded, because only whether the load throws matters. A
            // ServerException with any other error code, or any other exception, propagates to the
            // caller.
            this.ralviRioServiceManager.Server.UserDataLoad(
                userName, SavedSearchService.UserDataFolderSavedSearch, searchName);
        }
        catch (ServerException e) when (e.ErrorCode == (long)RalviRio.Common.Interfaces.ApiErrorCode.ResourceNotFound)
        {
            return false;
        }

        return true;
    }

    public void RenameSavedSearch(string userName, Move renameModel)
    {
        if (SavedSearchExists(userName, renameModel.OldName))
        {
            // Renaming to the same name does nothing, but this is checked only after the old name
            // is confirmed to exist.
            if (renameModel.NewName == renameModel.OldName)
            {
                return;
            }

            if (SavedSearchExists(userName, renameModel.NewName))
            {
                throw new ApiException(SR.SavedSearchAllreadyExisting(renameModel.NewName), ApiErrorCode.Conflict);
            }

            // Renaming copies and then deletes: the stored text is saved under the new name before
            // the old entry is removed, so if the save throws, the original entry stays in place.
            string searchCritera = StringNormalizer.Normalize(this.ralviRioServiceManager.Server.UserDataLoad(userName, SavedSearchService.UserDataFolderSavedSearch, renameModel.OldName));
            this.ralviRioServiceManager.Server.UserDataSave(userName, SavedSearchService.UserDataFolderSavedSearch, renameModel.NewName, searchCritera);
            this.ralviRioServiceManager.Server.UserDataDelete(userName, SavedSearchService.UserDataFolderSavedSearch, renameModel.OldName);
        }
        else
        {
            throw new ApiException(SR.SavedSearchNotExisting(renameModel.OldName), ApiErrorCode.ResourceNotFound);
        }
    }

    public SavedSearchMessageCriteria UpdateSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch)
    {
        if (SavedSearchExists(userName, searchName))
        {
            // The new criteria are mapped and serialized first; the stored entry is then removed
            // and the new text written under the same name, and the previous text is written back
            // if that save throws. As in AddSavedSearch, the input model is returned.
            string previousCriteria = this.ralviRioServiceManager.Server.UserDataLoad(userName, SavedSearchService.UserDataFolderSavedSearch, searchName);
            RalviRio.Common.Types.MessageSearchCriteria messageSearchCriteria = Mapper.Map<RalviRio.Common.Types.MessageSearchCriteria>(savedSearch);
            string newCriteria = StringNormalizer.Normalize(messageSearchCriteria.SerializeAsString());

            this.ralviRioServiceManager.Server.UserDataDelete(userName, SavedSearchService.UserDataFolderSavedSearch, searchName);
            try
            {
                this.ralviRioServiceManager.Server.UserDataSave(userName, SavedSearchService.UserDataFolderSavedSearch, searchName, newCriteria);
            }
            catch
            {
                this.ralviRioServiceManager.Server.UserDataSave(userName, SavedSearchService.UserDataFolderSavedSearch, searchName, previousCriteria);
                throw;
            }

            return savedSearch;
        }
        else
        {
            throw new ApiException(SR.SavedSearchNotExisting(searchName), ApiErrorCode.ResourceNotFound);
        }
    }
    #endregion
}
