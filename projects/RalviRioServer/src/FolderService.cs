/*
 * FolderService combines an archive name and a slash-separated sub path into one server folder
 * path, then checks, lists, creates or moves folders at that path. Every public method goes
 * through GetFullPath, so a null or empty archive name is always rejected as BadRequest before the
 * server is called.
 */
using System.Web.Http;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.RestApi.DataAccess;

#region using directives

using AutoMapper;
using RalviRio.RestApi.Models;
using System.Collections.Generic;
using System.Net.Http;
using static JsonConfig;
#endregion

internal sealed class FolderService : IRestFolderService
{
    private readonly IServerHandle ralviRioServiceManager;

    public FolderService(IServerHandle ralviRioServiceManager)
    {
        this.ralviRioServiceManager = ralviRioServiceManager;
    }

    private string GetFullPath(string archiveName, string subPath)
    {
        if (string.IsNullOrEmpty(archiveName))
        {
            throw new ApiException(SR.ParameterNotNullOrEmpty(nameof(archiveName)), ApiErrorCode.BadRequest);
        }

        // Only the archive name is encoded; subPath is appended as given. For example, archive
        // Mail with subPath Projects/Inbox gives EncodePart("Mail") + "/Projects/Inbox", and an
        // empty subPath gives the archive root alone.
        var fullPath = FolderPath.EncodePart(archiveName);

        if (!string.IsNullOrEmpty(subPath))
        {
            fullPath = fullPath + "/" + subPath;
        }

        return fullPath;
    }

    public IEnumerable<Folder> GetSubFolders(string archiveName, string subPath, bool recursive)
    {
        var fullPath = GetFullPath(archiveName, subPath);

        if (!ralviRioServiceManager.Server.FolderExists(fullPath))
        {
            throw new ApiException(SR.PathNotExisting(fullPath), ApiErrorCode.ResourceNotFound);
        }

        // The depth is 1 when only direct children are wanted, or int.MaxValue for the whole
        // subtree. The unencoded subPath reaches the mapping under ContextKeys.BasePath.
        var folder = Mapper.Map<Folder>(ralviRioServiceManager.Server.FolderGetChildFolders(fullPath, recursive ? int.MaxValue : 1, true), opts => opts.Items.Add(ContextKeys.BasePath, subPath));

        if (!folder.HasChildren)
        {
            return new Folder[0];
        }

        return folder.ChildFolders;
    }

    public void MoveFolder(string oldArchiveName, string oldSubPath, string newArchiveName, string newSubPath)
    {
        var fullOldPath = GetFullPath(oldArchiveName, oldSubPath);
        var fullNewPath = GetFullPath(newArchiveName, newSubPath);

        // When both paths are equal, the server call is skipped, so moving a folder onto itself
        // does nothing.
        if (fullOldPath != fullNewPath)
        {
            ralviRioServiceManager.Server.FolderMove(System.Guid.Empty, fullOldPath, fullNewPath);
        }
    }

    public void CreateFolder(string archiveName, string subPath)
    {
        // Without a subPath, GetFullPath would name the archive root itself, so creating a folder
        // requires one.
        if (string.IsNullOrEmpty(subPath))
        {
            throw new ApiException(SR.ParameterNotNullOrEmpty(nameof(subPath)), ApiErrorCode.BadRequest);
        }

        var fullPath = GetFullPath(archiveName, subPath);

        ralviRioServiceManager.Server.FolderCreate(fullPath);
    }

    public bool FolderExists(string archiveName, string subPath)
    {
        var fullPath = GetFullPath(archiveName, subPath);

        return ralviRioServiceManager.Server.FolderExists(fullPath);
    }
}
