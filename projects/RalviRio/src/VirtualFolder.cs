using System;
using System.Collections.Generic;

/// <summary>
/// A folder of the tree an export scope builds (ExportScope.CreateVirtualFolder): its subfolders and the files to export.
/// </summary>
public sealed class VirtualFolder
{
	private readonly List<VirtualFolder> _folders = new List<VirtualFolder>();
	private readonly List<VirtualFile> _files = new List<VirtualFile>();

	public string Name { get; set; }

	public VirtualFolder ParentFolder { get; set; }

	public List<VirtualFolder> Folders
	{
		get { return _folders; }
	}

	public List<VirtualFile> Files
	{
		get { return _files; }
	}

	/// <summary>
	/// The names from the root folder down to this one, separated by '/'.
	/// </summary>
	public string FullName
	{
		get { return ParentFolder == null ? Name : ParentFolder.FullName + "/" + Name; }
	}

	public VirtualFolder FindFolder(string name)
	{
		return _folders.Find(folder => string.Equals(folder.Name, name, StringComparison.Ordinal));
	}

	/// <summary>
	/// The number of files in this folder and all folders below it.
	/// </summary>
	public int GetCompleteFileCount()
	{
		int count = _files.Count;
		foreach (VirtualFolder folder in _folders)
		{
			count += folder.GetCompleteFileCount();
		}
		return count;
	}
}
