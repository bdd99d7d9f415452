using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Types;

/// <summary>
/// A tree node of an archive folder (the main window's tree, the archive folder browser): its subfolders are asked
/// of the server when the node is first expanded. OverrideText replaces the folder's name as the node's text.
/// </summary>
public sealed class FolderNode2 : ITreeNodeInfo
{
	private readonly SessionContext _service;
	private readonly FolderTreeNode _folder;
	private List<ITreeNodeInfo> _children;

	public FolderNode2(SessionContext service, FolderTreeNode folder, string imageKey)
	{
		_service = service;
		_folder = folder;
		ImageKey = imageKey;
	}

	public string OverrideText { get; set; }

	public string Text => OverrideText ?? _folder.Name;

	public string ImageKey { get; }

	public object UnderlyingObject => _folder;

	public bool HasChildren => _folder.HasChildFolders;

	public bool ChildrenLoaded => _folder.ChildFoldersAvailable;

	public IEnumerable<ITreeNodeInfo> Children
	{
		get
		{
			if (_children == null)
			{
				if (!_folder.ChildFoldersAvailable && _folder.HasChildFolders)
				{
					FolderTreeNode loaded = _service.FolderGetChildFolders(_folder.FullName, 1, true);
					_folder.SetChildFolders(loaded?.ChildFolders ?? new FolderTreeNode[0]);
				}
				_children = (_folder.ChildFolders ?? new FolderTreeNode[0]).Select(f => (ITreeNodeInfo)new FolderNode2(_service, f, ImageKey)).ToList();
			}
			return _children;
		}
	}

	/// <summary>
	/// Forgets the child nodes, so that they are built again from the folder's subfolders (after a subfolder was added).
	/// </summary>
	public void ResetChildren()
	{
		_children = null;
	}
}
