/*
 * A user's access to archive folders, by folder (folder names compared ignoring case): the user's
 * folder permissions (UserGetFolderAccess/UserInfo) and the default permissions for users synced
 * from a directory service, stored as a JSON object of folder name to access.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalviRio.Common.Types;

public sealed class FolderAccessList : Dictionary<string, FolderAccess>
{
	public FolderAccessList()
		: base(StringComparer.OrdinalIgnoreCase)
	{
	}

	public string Serialize()
	{
		return JsonConvert.SerializeObject(this);
	}

	/// <summary>
	/// The list stored as text; an empty list for none.
	/// </summary>
	public static FolderAccessList Deserialize(string serialized)
	{
		var result = new FolderAccessList();
		if (!string.IsNullOrEmpty(serialized))
		{
			foreach (var item in JsonConvert.DeserializeObject<Dictionary<string, FolderAccess>>(serialized))
			{
				result[item.Key] = item.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Whether the list grants that access (all its flags) to at least one folder.
	/// </summary>
	public bool ContainsFolderAccess(FolderAccess access)
	{
		foreach (FolderAccess value in Values)
		{
			if ((value & access) == access)
			{
				return true;
			}
		}
		return false;
	}

	public FolderAccessList Clone()
	{
		var result = new FolderAccessList();
		foreach (var item in this)
		{
			result[item.Key] = item.Value;
		}
		return result;
	}
}
