// The connectors and mailboxes build folder trees as FolderTree (Common); the service hands them out (ProfileGetFolders,
// the directory browse trees) as BrowseTreeNode. One tree, two names.
global using BrowseTreeNode = global::FolderTree;
