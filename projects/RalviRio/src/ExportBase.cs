/// <summary>
/// The virtual file system an export worker copies from (ExportWorker.VirtualFileSystem): the folder tree of the messages to
/// export and the copying of one of them to a file; an export scope implements it.
/// </summary>
public abstract class ExportBase
{
	public abstract VirtualFolder CreateVirtualFolder();

	public abstract void CopyVirtualFile(VirtualFile source, string destination);

	public virtual void FreeVirtualFolder(VirtualFolder vfolder)
	{
	}

	public virtual void Initialize()
	{
	}

	public virtual void Uninitialize()
	{
	}
}
