using System;
using System.Collections.Generic;

/// <summary>
/// A user's access to archive folders, by folder.
/// </summary>
public class FolderAccessList : Dictionary<string, FolderAccess>
{
    public FolderAccessList()
        : base(StringComparer.OrdinalIgnoreCase)
    {
    }
}
