/*
 * Saved-search operations allowed only for the logged-in user. Each public method first passes
 * userName through NormalizeUserName, which throws unless the name matches the current user. The
 * method then gives the logged-in name, not the caller's string, to the repository. A mismatch
 * raises SavedSearchAccessDenied, which ApiExceptionHandler2 reports as 404 ResourceNotFound.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.RestApi.Models;
using RalviRio.RestApi.Services;

internal sealed class SavedSearchService2 : ISavedSearchStore
{
    private readonly IRestSavedSearchService savedSearchRepository;
    private readonly IUserProfileService userInformationManager;

    public SavedSearchService2(IRestSavedSearchService savedSearchRepository, IUserProfileService userInformationManager)
    {
        this.userInformationManager = userInformationManager;
        this.savedSearchRepository = savedSearchRepository;
    }

    /// <summary>
    /// A null or empty name throws ArgumentException, which ApiExceptionHandler2 reports as 500
    /// GenericInternalError. Only the input is trimmed and lowercased, so " Alice " matches a
    /// logged-in name of "alice". The logged-in name is used exactly as returned.
    /// </summary>
    private string NormalizeUserName(string userName)
    {
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentException("userName");
        }

        // We enforce that only the logged-in user can use the services. (We don't have an admin panel for this feature.)
        string loggedInUserName = this.userInformationManager.GetUserInformation().UserName;
        if (loggedInUserName != userName.Trim().ToLowerInvariant())
        {
            throw new ApiException(SR.SavedSearchAccessDenied, ApiErrorCode.SavedSearchAccessDenied);
        }

        return loggedInUserName;
    }

    public SavedSearchMessageCriteria AddSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch)
    {
        userName = NormalizeUserName(userName);
        return this.savedSearchRepository.AddSavedSearch(userName, searchName, savedSearch);
    }

    public void DeleteSavedSearch(string userName, string searchName)
    {
        userName = NormalizeUserName(userName);
        this.savedSearchRepository.DeleteSavedSearch(userName, searchName);
    }

    public SavedSearchMessageCriteria GetSavedSearch(string userName, string searchName)
    {
        userName = NormalizeUserName(userName);
        return this.savedSearchRepository.GetSavedSearch(userName, searchName);
    }

    public IEnumerable<string> GetSavedSearchesByUserName(string userName)
    {
        userName = NormalizeUserName(userName);
        return this.savedSearchRepository.GetSavedSearchesByUserName(userName);
    }

    public bool SavedSearchExists(string userName, string searchName)
    {
        userName = NormalizeUserName(userName);
        return this.savedSearchRepository.SavedSearchExists(userName, searchName);
    }

    public SavedSearchMessageCriteria UpdateSavedSearch(string userName, string searchName, SavedSearchMessageCriteria savedSearch)
    {
        userName = NormalizeUserName(userName);
        return this.savedSearchRepository.UpdateSavedSearch(userName, searchName, savedSearch);
    }

    public void MoveSavedSearch(string userName, Move moveModel)
    {
        // A move is passed to the repository as a rename of the user's saved search.
        userName = NormalizeUserName(userName);
        this.savedSearchRepository.RenameSavedSearch(userName, moveModel);
    }
}
