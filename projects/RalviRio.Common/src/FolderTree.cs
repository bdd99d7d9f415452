// The connectors and mailboxes build folder trees as FolderTree; the server's service hands them out (ProfileGetFolders,
// the directory browse trees) as BrowseTreeNode, the client calls it FolderNode. One tree, three names.
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// A node of a folder tree: a mailbox's folders or a directory's containers. The root has no name; each node has
/// its child folders, a key the mailbox finds the folder by, and optionally a purpose (sent items) and a display text
/// other than its name.
/// </summary>
public sealed class FolderTree
{
    public FolderTree()
    {
        Folders = new List<FolderTree>();
    }

    public FolderTree(string name) : this()
    {
        Name = name;
    }

    public FolderTree(string name, object key) : this(name)
    {
        Key = key;
    }

    /// <summary>
    /// A folder below the parent; the callers add it to the parent's child folders themselves (they all do, so adding it
    /// here too listed every folder twice).
    /// </summary>
    public FolderTree(string name, object key, FolderTree parent) : this(name, key)
    {
        Parent = parent;
    }

    public string Name { get; set; }

    public object Key { get; set; }

    public List<FolderTree> Folders { get; set; }

    [JsonIgnore]
    public FolderTree Parent { get; set; }

    public FolderPurpose Purpose { get; set; }

    /// <summary>
    /// Set where the connector leaves the folder out of an import unless it is asked for (spam, trash).
    /// </summary>
    public bool IsAutoExcluded { get; set; }

    public string OverrideDisplayText { get; set; }

    /// <summary>
    /// Set by the mailboxes on the folder that receives new mail (the client imports from it and its subfolders only
    /// when asked).
    /// </summary>
    public bool IsInboxFolder { get; set; }

    [JsonIgnore]
    public string DisplayText
    {
        get { return OverrideDisplayText ?? Name; }
    }

    /// <summary>
    /// The folder's path below the root: the names of the folders from the root's child down to this one, each an
    /// archive folder path part, joined by '/'. Empty for the root.
    /// </summary>
    [JsonIgnore]
    public string Path
    {
        get
        {
            if (Parent == null)
            {
                return Name == null ? string.Empty : FolderPath.EncodePart(Name);
            }
            string parentPath = Parent.Path;
            if (Name == null)
            {
                // an unnamed folder below the root (the mailbox root the IMAP and Graph mailboxes put their folders in)
                // adds no part
                return parentPath;
            }
            return parentPath.Length == 0 ? FolderPath.EncodePart(Name) : parentPath + "/" + FolderPath.EncodePart(Name);
        }
    }

    /// <summary>
    /// Adds a child folder of the given name and returns it.
    /// </summary>
    public FolderTree CreateFolder(string name)
    {
        var folder = new FolderTree { Name = name, Parent = this };
        Folders.Add(folder);
        return folder;
    }

    /// <summary>
    /// The child folder of the given name (case ignored), or null.
    /// </summary>
    public FolderTree FindFolder(string name)
    {
        return Folders.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The folder at the path below this one (encoded parts separated by '/'): with create, the folders missing on the
    /// way are added; else null when one is missing.
    /// </summary>
    public FolderTree Open(string path, bool create)
    {
        FolderTree folder = this;
        foreach (string name in FolderPath.ToPath(path))
        {
            FolderTree child = folder.FindFolder(name);
            if (child == null)
            {
                if (!create)
                {
                    return null;
                }
                child = folder.CreateFolder(name);
            }
            folder = child;
        }
        return folder;
    }

    /// <summary>
    /// The folder at the end of the names below this one, adding the folders missing on the way.
    /// </summary>
    public FolderTree CreateFolders(string[] names)
    {
        FolderTree folder = this;
        foreach (string name in names)
        {
            folder = folder.FindFolder(name) ?? folder.CreateFolder(name);
        }
        return folder;
    }

    /// <summary>
    /// A copy of this folder and all folders below it (the copy has no parent).
    /// </summary>
    public FolderTree Clone()
    {
        var copy = new FolderTree(Name, Key)
        {
            Purpose = Purpose,
            IsAutoExcluded = IsAutoExcluded,
            OverrideDisplayText = OverrideDisplayText,
            IsInboxFolder = IsInboxFolder,
        };
        foreach (FolderTree folder in Folders)
        {
            FolderTree child = folder.Clone();
            child.Parent = copy;
            copy.Folders.Add(child);
        }
        return copy;
    }

    /// <summary>
    /// All folders below this one, each before its children.
    /// </summary>
    public List<FolderTree> GetAllFolders()
    {
        var result = new List<FolderTree>();
        foreach (FolderTree folder in Folders)
        {
            result.Add(folder);
            result.AddRange(folder.GetAllFolders());
        }
        return result;
    }

    /// <summary>
    /// Orders the child folders by display text (case ignored), and with recursive their children too (the callers
    /// name the flag recursive or deep).
    /// </summary>
    public void Sort(bool recursive = false, bool deep = false)
    {
        Sort((a, b) => string.Compare(a.DisplayText, b.DisplayText, StringComparison.CurrentCultureIgnoreCase), recursive || deep);
    }

    /// <summary>
    /// Drops the folders below that have no key and no folder with a key under them (they can't be read).
    /// </summary>
    public void RecursiveRemoveFoldersWithoutKey()
    {
        foreach (FolderTree folder in Folders.ToArray())
        {
            folder.RecursiveRemoveFoldersWithoutKey();
            if (folder.Key == null && folder.Folders.Count == 0)
            {
                Folders.Remove(folder);
            }
        }
    }

    /// <summary>
    /// The folders below an auto-excluded folder are auto-excluded too.
    /// </summary>
    public void RecursiveHandDownIsAutoExcluded()
    {
        foreach (FolderTree folder in Folders)
        {
            folder.IsAutoExcluded |= IsAutoExcluded;
            folder.RecursiveHandDownIsAutoExcluded();
        }
    }

    public void Sort(Comparison<FolderTree> comparison, bool sortFolders)
    {
        Folders.Sort(comparison);
        if (sortFolders)
        {
            foreach (FolderTree folder in Folders)
            {
                folder.Sort(comparison, true);
            }
        }
    }
}

/// <summary>
/// What a mailbox folder is for, where the connector knows it.
/// </summary>
public enum FolderPurpose
{
    None = 0,
    SentItems = 1,
}
