/*
 * Export scope covering one archive folder and every folder below it, stored as "folder:" plus the
 * folder path. An empty folder means the whole archive. BuildMessageList fetches the full folder
 * tree from the host service, finds the chosen folder and gathers the messages of that folder and
 * of each descendant.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Common.Providers.TreeProvider;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;
using SR_ExportCommon = RalviRio.Connectors.ExportCommon.SR;

internal sealed class FolderExportScope : VirtualFolderExportScope
{
	private string folder;

	public FolderExportScope(IServerContext host)
		: this(host, String.Empty)
	{
	}

	public FolderExportScope(IServerContext host, String folder)
		: base(host)
	{
		this.folder = folder;
	}

	public String Folder
	{
		get {
			return folder; }
		set {
			folder = value; }
	}

	public override String Serialize()
	{
		// A null folder cannot be serialized. An empty one serializes to "folder:" and stands for
		// all folders.
		if (folder == null) {
			throw new InvalidOperationException("Can't serialize a null FolderExportScope.");
		}
		return "folder:" + folder;
	}

	public override String GetDisplayText()
	{
		String name = folder ?? String.Empty;
		// On the Home edition, "default" shows as the my-archive label and other paths go through
		// FolderDisplayHelper. An empty result or "/" then shows as the all-folders label.
		if (ProductInfo.ProductType == ProductType.Home) {
			if (name.Equals("default", StringComparison.InvariantCultureIgnoreCase)) {
				name = SR_ExportCommon.ScopeDisplayMyArchive;
			} else {
				name = FolderDisplayHelper.ToDisplayFolder(name, false);
			}
		}
		if (name == String.Empty || name == "/") {
			name = SR_ExportCommon.ScopeDisplayAllFolders;
		}
		return BuildDisplayText(name);
	}

	protected override MessageList2 BuildMessageList()
	{
		FolderTreeNode root = Host.Service.FolderGetChildFolders(null, int.MaxValue, true);
		FolderTreeNode exproot;
		// An empty folder exports from the whole tree. Otherwise the node is located through
		// PathEncoder.ToPath of the stored folder string.
		if (String.IsNullOrEmpty(folder)) {
			exproot = root;
		} else {
			exproot = root.FindFolder(PathEncoder.ToPath(folder), int.MaxValue, true);
		}
		MessageList2 list = new MessageList2();
		InternalBuildMessageList(list, exproot);
		return list;
	}

	private void InternalBuildMessageList(MessageList2 list, FolderTreeNode exproot)
	{
		// A node without FullName adds no messages of its own, but its child folders are still
		// walked.
		if (exproot.FullName != null) {
			list.AddRange(Host.Service.MessageList(exproot.FullName, false, true));
		}
		if (exproot.HasChildFolders) {
			foreach (FolderTreeNode root in exproot.ChildFolders) {
				InternalBuildMessageList(list, root);
			}
		}
	}
}
