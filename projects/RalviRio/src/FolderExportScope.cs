/*
 * Describes an export of one mail folder and all of its subfolders, or of the whole tree when the
 * folder is empty or null. The scope serializes as "folder:" plus the path and produces a display
 * label that Home products adjust. It collects message keys by fetching the full folder tree from
 * the host service and walking it depth-first from the chosen node.
 */
using System;

using RalviRio.Common.Types;

sealed class FolderExportScope : FullScopeFolder
{
    private string folder;

    public FolderExportScope(IServerContext host)
        : this(host, String.Empty)
    {
    }

    public FolderExportScope(IServerContext host, string folder)
        : base(host)
    {
        this.folder = folder;
    }


    public string Folder
    {
        get { return folder; }
        set { folder = value; }
    }

    public override string Serialize()
    {
        if (folder == null)
            throw new InvalidOperationException("Can't serialize a null FolderExportScope.");
        // For example, folder "Inbox/Work" serializes as "folder:Inbox/Work", and an empty folder
        // gives "folder:".
        return "folder:" + folder;
    }

    public override string GetDisplayText()
    {
        // NOTE: when root folder is "default" we display "My Archive" for ProductType == Home
        string display = folder ?? String.Empty;
        // On Home products "default", in any casing, shows as the My Archive label and other names
        // go through the display formatter; other products keep the raw folder text.
        if (ProductInfo.ProductType == RalviRio.Common.Types.ProductType.Home)
        {
            if (display.Equals("default", StringComparison.InvariantCultureIgnoreCase))
            {
                display = RalviRio.Connectors.ExportCommon.SR.ScopeDisplayMyArchive;
            }
            else
            {
                display = FolderNameFormatter.ToDisplayFolder(display, false);
            }
        }

        // An empty or "/" result, whether raw or formatted, falls back to the All Folders label.
        if ((display == String.Empty) || (display == "/"))
            display = RalviRio.Connectors.ExportCommon.SR.ScopeDisplayAllFolders;

        return BuildDisplayText(display);
    }

    protected override MessageKeyList BuildMessageList()
    {
        FolderTreeNode root;
        var treeGen = Host.Service.FolderGetChildFolders(null, int.MaxValue, true);

        if (string.IsNullOrEmpty(folder)) // Means root folder
        {
            root = treeGen;
        }
        else
        {
            root = treeGen.FindFolder(FolderPathHelper.ToPath(folder), int.MaxValue, true);
        }
        var list = new MessageKeyList();
        InternalBuildMessageList(list, root);
        return list;
    }

    private void InternalBuildMessageList(MessageKeyList list, FolderTreeNode exproot)
    {
        // A node without a full name adds no messages, but its children are still visited.
        if (exproot.FullName != null)
            list.AddRange(Host.Service.MessageList(exproot.FullName, false, true));
        if (exproot.HasChildFolders == true)
        {
            foreach (FolderTreeNode f in exproot.ChildFolders)
            {
                InternalBuildMessageList(list, f);
            }
        }
    }
}
