/*
 * Lets the search index keep its files as named streams inside one container file rather than in a
 * folder. The constructor takes an optional named lock and then opens the container, which must
 * already exist. Reads, writes, deletes and renames all go straight to the container. Lucene's
 * per-file locks are not kept; the only lock held here is the named one, exposed through XLock.
 * Compact closes the container, rewrites it and opens it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

/// <summary>
/// Handles index information which is stored in a <see cref="ContainerFile"/>.
/// </summary>
internal sealed class ContainerDirectory : IndexDirectory
{
	#region Member variables

	private readonly string path;
	private ContainerFile containerFile;
	private volatile bool isDisposed = false;
	private NamedLock xlock;

	#endregion

	#region Constructors

	/// <summary>
	/// Inits a new instance of <see cref="ContainerDirectory"/>.
	/// </summary>
	/// <param name="owner">The <see cref="SearchIndexBase"/> who owns this directory.</param>
	/// <param name="path">The path to the Index container file.</param>
	/// <param name="xlockName">The name of a global Xlock to use.</param>
	public ContainerDirectory(SearchIndexBase owner, string path, string xlockName) : base(owner)
	{
		// A null name means no named lock is taken, and XLock then returns null.
		if (xlockName != null)
		{
			xlock = new NamedLock(xlockName, false);
		}
		this.path = path;
		try
		{
			if (!File.Exists(this.path))
			{
				throw new FileNotFoundException("The file '" + this.path + "' does not exist.", this.path);
			}
			InternalOpenContainerFile();
		}
		catch
		{
			// A missing file or a failed open releases the lock taken above before rethrowing,
			// since a failed constructor leaves no object to dispose.
			DisposeHelper.DisposeAndNull(ref xlock);
			throw;
		}
	}

	#endregion

	#region Member methods

	private void InternalOpenContainerFile()
	{
		containerFile = new ContainerFile(path);
	}

	private void InternalCloseContainerFile()
	{
		// The active writer is closed first, while the container it writes to is still open.
		CloseActiveWriter();
		DisposeHelper.DisposeAndNull(ref containerFile);
	}

	#endregion

	#region Directory implementation

	public void Close()
	{
		InternalCloseContainerFile();
		DisposeHelper.DisposeAndNull(ref xlock);
		GC.SuppressFinalize(this);
	}

	public override void Dispose()
	{
		Close();
		isDisposed = true;
	}

	protected override void Dispose(bool disposing)
	{
		Dispose();
	}

	public override bool IsDisposed
	{
		get { return isDisposed; }
	}

	public override string[] ListAll()
	{
		return containerFile.EnumStreams();
	}

	public override bool FileExists(string name)
	{
		// Each call asks the container for its live names afresh, so a stream deleted or renamed
		// in the meantime is seen at once.
		return Array.IndexOf(containerFile.EnumStreams(), name) != -1;
	}

	public long FileModified(string name)
	{
		return 0;
	}

	public void TouchFile(string name)
	{
	}

	public override long FileLength(string name)
	{
		using (var s = containerFile.OpenStreamReadOnly(name))
		{
			return s.Length;
		}
	}

	public override void DeleteFile(string name)
	{
		containerFile.DestroyStream(name);
	}

	public void RenameFile(string @from, string to)
	{
		containerFile.RenameStream(@from, to);
	}

	public override Lucene.Net.Store.IndexOutput CreateOutput(string name, Lucene.Net.Store.IOContext context)
	{
		return new ContainerIndexOutput(containerFile, name);
	}

	public override void Sync(ICollection<string> names)
	{
	}

	public override Lucene.Net.Store.IndexInput OpenInput(string name, Lucene.Net.Store.IOContext context)
	{
		return new ContainerIndexInput(containerFile.OpenStreamReadOnly(name));
	}

	public override Lucene.Net.Store.Lock MakeLock(string name)
	{
		return new NoOpLock();
	}

	public override bool Compact(int ifPercentUsedBelow)
	{
		// With 60 percent used and ifPercentUsedBelow 50, this returns false and leaves the file
		// alone; at 40 percent it rewrites the file.
		if (containerFile.GetPercentUsed() >= ifPercentUsedBelow) { return false; }
		
		// since we need to pack the file we have to close it first to clean up open streams.
		InternalCloseContainerFile();
		try
		{
			ContainerFile.Compact(path);
		}
		finally
		{
			// The container is reopened even when compaction throws, so the directory still has an
			// open file afterwards.
			InternalOpenContainerFile();
		}
		return true;
	}

	public string ReadAllText(string name)
	{
		using (var stream = containerFile.OpenStreamReadOnly(name))
		{
			return new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd();
		}
	}

	public void WriteAllText(string name, string text)
	{
		using (var ms = new MSMemoryStream())
		{
			var writer = new StreamWriter(ms, System.Text.Encoding.UTF8);
			writer.Write(text);
			writer.Flush();
			// Encoding.UTF8 writes a byte order mark first; the StreamReader in ReadAllText skips
			// it. Rewinding makes CreateStream copy from the first byte.
			ms.Seek(0, SeekOrigin.Begin);
			containerFile.CreateStream(name, ms, ms.Length);
		}
	}

	public override NamedLock XLock { get { return xlock; } }

	#endregion
}
