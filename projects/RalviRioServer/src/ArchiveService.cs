/*
 * ArchiveService lists archives by asking the server for the folder tree one level below the root,
 * which it requests with a null path and depth 1. It then maps those child nodes to ArchiveInfo
 * through AutoMapper.
 */
#region using directives

using RalviRio.RestApi.Models;
using System.Collections.Generic;
using AutoMapper;
#endregion

internal sealed class ArchiveService : IRestArchiveService
{
    #region Fields

    private readonly IServerHandle ralviRioServiceManager;
    #endregion

    #region Constructors

    public ArchiveService(IServerHandle ralviRioServiceManager)
    {
        this.ralviRioServiceManager = ralviRioServiceManager;
    }

    #endregion

    #region IRestArchiveService Members

    public IEnumerable<ArchiveInfo> GetArchives()
    {
        RalviRio.Common.Types.FolderTreeNode result = this.ralviRioServiceManager.Server.FolderGetChildFolders(null, 1, true);

        // Both flags must hold for the children to be mapped; otherwise the result is an empty
        // array, never null.
        if (result.HasChildFolders && result.ChildFoldersAvailable)
        {
            return Mapper.Map<IEnumerable<ArchiveInfo>>(result.ChildFolders);
        }

        return new ArchiveInfo[0];
    }
    #endregion
}
