/*
 * Process-wide registry of open file groups, reached through Global, that refuses to register a
 * second group with the same Identity. Add and Remove lock one shared object, so the duplicate
 * check and the insert can't interleave with another call.
 */
using System;
using System.Collections.Generic;

internal sealed class FileGroupRegistry
{
	private FileGroupRegistry()
	{
	}

	public void Add(FileGroup2 fileGroup)
	{
		lock (_lockObj)
		{
			if (fileGroup.Identity == null)
			{
				throw new InvalidOperationException("The file group does not have an identity.");
			}
			// Identity is compared with ==; on a match the error message names the group that is
			// already registered.
			var existing = _list.Find(m => m.Identity == fileGroup.Identity);
			if (existing != null)
			{
				throw new Exception(RalviRio.Storage.SR.RalviRio_FileGroupOpenErrorDbInUse(existing.Name));
			}
			_list.Add(fileGroup);
		}
	}

	public void Remove(FileGroup2 fileGroup)
	{
		lock (_lockObj)
		{
			// Removing a group that was never added does nothing.
			_list.Remove(fileGroup);
		}
	}

	public static readonly FileGroupRegistry Global = new FileGroupRegistry();

	private object _lockObj = new object();

	private List<FileGroup2> _list = new List<FileGroup2>();
}
