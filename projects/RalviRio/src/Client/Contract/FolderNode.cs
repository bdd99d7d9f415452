using RalviRio.Common.Types;
/// <summary>
/// A folder of a mailbox or directory tree, with its subfolders.
/// </summary>
public class FolderNode
{
}
