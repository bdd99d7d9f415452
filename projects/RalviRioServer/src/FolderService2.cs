/*
 * Folder operations for the REST API, passed on to IRestFolderService. Arguments are checked only
 * for moves, and other calls reach the repository unchanged.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.RestApi.Models;
using RalviRio.RestApi.Services;

internal sealed class FolderService2 : IFolderService
{
    private readonly IRestFolderService repository;

    public FolderService2(IRestFolderService repository)
    {
        this.repository = repository;
    }

    public IEnumerable<Folder> GetFolderTree(string archiveName, bool recursive)
    {
        // Passes a null subPath to the three-argument overload.
        return this.GetFolderTree(archiveName, null, recursive);
    }

    public IEnumerable<Folder> GetFolderTree(string archiveName, string subPath, bool recursive)
    {
        return this.repository.GetSubFolders(archiveName, subPath, recursive);
    }

    /// <summary>
    /// oldSubPath is not checked and may be null or empty. Archive names are compared after
    /// ToLowerInvariant, so "Mail" and "mail" count as the same archive, and both names still reach
    /// the repository as given.
    /// </summary>
    public void MoveFolder(string oldArchiveName, string oldSubPath, string newArchiveName, string newSubPath)
    {
        if (string.IsNullOrEmpty(oldArchiveName))
        {
            throw new ApiException(SR.ParameterNotNullOrEmpty("oldArchiveName"), ApiErrorCode.BadRequest);
        }

        if (string.IsNullOrEmpty(newArchiveName))
        {
            throw new ApiException(SR.ParameterNotNullOrEmpty("newArchiveName"), ApiErrorCode.BadRequest);
        }

        if (string.IsNullOrEmpty(newSubPath))
        {
            throw new ApiException(SR.ParameterNotNullOrEmpty("newSubPath"), ApiErrorCode.BadRequest);
        }

        if (newArchiveName.ToLowerInvariant() != oldArchiveName.ToLowerInvariant())
        {
            // ApiExceptionHandler2 maps this code to 400, like the null checks above.
            throw new ApiException(SR.ParametersMustMatch("newArchiveName", "oldArchiveName"), ApiErrorCode.FolderMoveAcrossArchivesNotAllowed);
        }

        this.repository.MoveFolder(oldArchiveName, oldSubPath, newArchiveName, newSubPath);
    }

    public void CreateFolder(string archiveName, string subPath)
    {
        this.repository.CreateFolder(archiveName, subPath);
    }

    public bool FolderExists(string archiveName, string subPath)
    {
        return this.repository.FolderExists(archiveName, subPath);
    }
}
