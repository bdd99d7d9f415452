using Lucene.Net.Index;
using Lucene.Net.Store;
using System;

/// <summary>
///   Implements a file system access among several IndexReader/IndexWriter instances
/// </summary>
internal abstract class IndexDirectory : Lucene.Net.Store.BaseDirectory, IDisposable, IKeyed<int>
{
	private SearchIndexBase owner;
	private DateTime lastAccessTimeUtc;
	private volatile int refCount;
	private IndexWriter activeWriter;

	internal IndexDirectory(SearchIndexBase owner)
	{
		this.owner = owner;
	}

	public object Owner
	{
		get
		{
			return owner;
		}
	}

	public int Key
	{
		get { return -1; }
	}
	public DateTime LastAccessTimeUtc
	{
		get
		{
			return this.lastAccessTimeUtc;
		}
		set
		{
			this.lastAccessTimeUtc = value;
		}
	}
	public int RefCount
	{
		get
		{
			return this.refCount;
		}
		set
		{
			this.refCount = value;
		}
	}

	public IndexWriter ActiveWriter
	{
		get
		{
			return this.activeWriter;
		}
		set
		{
			this.activeWriter = value;
		}
	}

	public void CloseActiveWriter()
	{
		if (this.activeWriter != null)
		{
			this.activeWriter.Dispose();
			this.activeWriter = null;
			Logger.Info("Index Writer closed.");
		}
	}

	/// <summary>
	/// perform maintenance tasks:
	/// - shut down of directory (via closing of the FSAccess)
	/// - close active index writer
	/// </summary>
	/// <param name="removeMe">if the instance shoud be removed from the cache</param>
	public void Maintenance(out bool removeMe)
	{
		var inactiveSeconds = (int)(DateTime.UtcNow - this.LastAccessTimeUtc).TotalSeconds;
		if (inactiveSeconds > 60 * 60)
		{// remove
			removeMe = true;
		}
		else if (inactiveSeconds > 5 * 60)
		{// close active writer
			try
			{
				this.CloseActiveWriter();
			}
			catch (Exception e1)
			{
				Logger.Error(string.Format("SearchIndex {0}:{1}:{2} is set to needsRebuild.", owner.Gid, owner.SearchIndexID, owner.Folder));
				Logger.ExceptionInContext("SearchIndexDirectory", e1, "Maintenance", GroupCode.SearchIndex_Directory_Maintenance);
				owner.FileGroup.SearchIndexSetNeedsRebuild(owner.SearchIndexID, true);
			}
			removeMe = false;
		}
		else
		{
			removeMe = false;
		}
	}

	public abstract void Dispose();
	public abstract bool IsDisposed { get; }

	public abstract NamedLock XLock { get; }
	public abstract bool Compact(int ifPercentUsedBelow);
}
