/*
 * Stores and queries messages in one Lucene search index kept inside a single container file.
 * Every public operation gets the index's directory from the shared ActiveDirectories pool, takes
 * that directory's XLock, works through a MessageOperations implementation chosen by index
 * version, and releases the directory in a finally block. Writes reuse one IndexWriter kept on the
 * directory, and reads close that writer first so that a fresh reader sees its changes. A property
 * file inside the container ties the index to one file group identity and one folder, and this is
 * checked whenever the directory is opened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Util;
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;

/// <summary>
///   Access to the Lucene Index Database and its query strings
/// </summary>
internal sealed class LuceneSearchIndex : SearchIndexBase
{
	/// <summary>
	///   Stores static SearchIndexDirectory instances, so that IndexReaders/IndexWriters can be re-used
	/// </summary>
	protected static readonly ObjectPool<int, IndexDirectory> ActiveDirectories = new ObjectPool<int, IndexDirectory>(25);

	/// <summary>
	/// Name of the file inside the container that stores the owning file group identity and folder.
	/// </summary>
	private const string IdentifierPropertySetName = "__RalviRioIndexIdentifier";

	private MessageOperations luceneOp;
	/// <summary>
	/// Serializes closing the shared writer and opening a reader, because readers take the XLock
	/// with the non-exclusive flag and may run side by side.
	/// </summary>
	private readonly object createReaderLock = new object();
	private string _fullPath;

	public LuceneSearchIndex(FileGroup2 filegroup, int searchIndexID, string folder, string fullPath, int version)
		: base(filegroup, searchIndexID, folder)
	{
		_fullPath = Path.Combine(fullPath, PasswordHasher.CreateIndexName(searchIndexID) + ".dat");

		// Only version 2 gets a working implementation. Any other version still constructs, but
		// every index operation then throws NotSupportedException.
		if (version == 2)
		{
			luceneOp = new LuceneMessageIndex();
		}
		else
		{
			luceneOp = new UnsupportedMessageOperations();
		}
	}

	public string FullPath => _fullPath;

	/// <summary>
	/// Sets up a new index file. It creates the container and records the identity and folder, then
	/// opens and at once disposes a CREATE-mode writer. This leaves an empty Lucene index, which
	/// later APPEND-mode writers require.
	/// </summary>
	public static void Create(string path, string fileGroupIdentifier, string folder)
	{
		ContainerFile.Create(path);
		using (var directory = new ContainerDirectory(null, path, null))
		{
			InternalCheckIndexIdentifier(directory, fileGroupIdentifier, folder);
			new IndexWriter(directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, new StandardAnalyzer(LuceneVersion.LUCENE_48)) { OpenMode = OpenMode.CREATE }).Dispose();
		}
    }

    public override void Dispose()
    {
        // Drops the pooled directories owned by this instance so that none outlive it.
        ActiveDirectories.RemoveObjectsOfOwner(this);
        base.Dispose();
    }

    /// <summary>
    /// The first open of an index without the property file claims it by writing the given identity
    /// and folder. Later opens throw unless both values match exactly.
    /// </summary>
    private static void InternalCheckIndexIdentifier(ContainerDirectory fsdir, string fileGroupIdentifier, string folder)
    {
        if (fsdir.FileExists(IdentifierPropertySetName))
        {
            var psl = RecoveryProperties.Deserialize(fsdir.ReadAllText(IdentifierPropertySetName));
            if (psl["fileGroupIdentifier"] != fileGroupIdentifier || psl["folder"] != folder)
            {
                throw new Exception("The search index file belongs to a different archive store and/or user archive.");
            }
        }
        else
        {
            var psl = new RecoveryProperties();
            psl["fileGroupIdentifier"] = fileGroupIdentifier;
            psl["folder"] = folder;
            fsdir.WriteAllText(IdentifierPropertySetName, psl.Serialize());
        }
    }

    public override void ChangeOwningFolder(string folder)
    {
        var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);

        try
        {
            using (fsdir.XLock.Acquire(true, DefaultTimeout, false, false, "ChangeOwningFolder"))
            {
                // Only a ContainerDirectory that already holds the property file is rewritten;
                // otherwise the call changes nothing.
                if (fsdir is ContainerDirectory containerDirectory && containerDirectory.FileExists(IdentifierPropertySetName))
                {
                    var psl = RecoveryProperties.Deserialize(containerDirectory.ReadAllText(IdentifierPropertySetName));
                    psl["folder"] = folder;
                    containerDirectory.WriteAllText(IdentifierPropertySetName, psl.Serialize());
                }
            }
        }
        finally
        {
            ActiveDirectories.Release(fsdir);
        }
    }

    protected override IndexDirectory InternalOpenDirectory(int key)
    {
        // The key argument plays no part here; the directory name is built from the file group id
        // and the search index id.
        var fsname = "ArchiveStore" + _fileGroup.FileGroupID.ToString(CultureInfo.InvariantCulture) + ".SearchIndex" + searchIndexID.ToString(CultureInfo.InvariantCulture);
        var directory = new ContainerDirectory(this, _fullPath, fsname);

        try
        {
            InternalCheckIndexIdentifier(directory, _fileGroup.Identity, Folder);
            return directory;
        }
        catch
        {
            // The directory is disposed before the exception is rethrown, so no open directory is
            // left behind when the identity check fails.
            DisposeHelper.DisposeAndNull(ref directory);
            throw;
        }
    }

    // this method allows to check if the search index is valid and
    // to retrieve actual index identifier and folder, if the caller wants to check it for deterministic reasons
    public static bool TryRetrieveIdentifierAndFolder(string path, out string identifier, out string folder)
    {
        // Returns false, with both outputs set to null, when the container has no property file.
        using (var directory = new ContainerDirectory(null, path, null))
        {
            if (directory.FileExists(IdentifierPropertySetName))
            {
                var psl = RecoveryProperties.Deserialize(directory.ReadAllText(IdentifierPropertySetName));
                identifier = psl["fileGroupIdentifier"];
                folder = psl["folder"];
                return true;
            }
            identifier = null;
            folder = null;
            return false;
        }
    }

    private IndexReader CreateReader(IndexDirectory fsdir)
    {
        lock (createReaderLock)
        {
            // Disposing the writer commits its buffered changes, and DirectoryReader.Open reads
            // the latest commit. Without this step a search would miss recent writes.
            fsdir.CloseActiveWriter();
            return DirectoryReader.Open(fsdir);
        }
    }

    private IndexWriter EnsureActiveWriter(IndexDirectory fsdir)
    {
        if (fsdir.ActiveWriter != null)
        {
            return fsdir.ActiveWriter;
        }

        // APPEND mode expects the index made by Create. The writer stays on the directory for
        // later writes until something calls CloseActiveWriter, and it flushes after every 100
        // buffered documents.
        var activeWriter = new IndexWriter(fsdir, new IndexWriterConfig(LuceneVersion.LUCENE_48, Analyzer) { OpenMode = OpenMode.APPEND,
            UseCompoundFile = false,
            MergePolicy = new LogByteSizeMergePolicy { MergeFactor = 10, NoCFSRatio = 0.0 },
            MaxBufferedDocs = 100 });
        fsdir.ActiveWriter = activeWriter;
        return activeWriter;
    }

    public override void PubWrite_Compact()
    {
        var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);

        try
        {
            using (fsdir.XLock.Acquire(true, DefaultTimeout, false, false, "PubWrite_Compact"))
            {
                // Compacting runs with no writer open on the directory.
                fsdir.CloseActiveWriter();
                using (ProgressReporter.Indent())
                {
                    // Compact returns false when it skips the work because the index is at least
                    // 95 percent used.
                    if (fsdir.Compact(95))
                    {
                        ProgressReporter.WriteLine("Search index compacted successfully.");
                    }
                    else
                    {
                        ProgressReporter.WriteLine("Skipped compacting (fill grade >= 95%)");
                    }
                }
            }
        }
        finally
        {
            ActiveDirectories.Release(fsdir);
        }
    }

    public override void PubWrite_MessageDelete(long mid)
    {
        var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);

        try
        {
            using (fsdir.XLock.Acquire(true, DefaultTimeout, false, false, "PubWrite_MessageDelete"))
            {
                var writer = EnsureActiveWriter(fsdir);
                luceneOp.MessageDelete(writer, mid);
            }
        }
        finally
        {
            ActiveDirectories.Release(fsdir);
        }
    }

    public override bool PubWrite_Flush()
    {
        // No factory is passed, so only a directory that is already pooled gets flushed. A null
        // result means there is nothing to flush, and the method returns true.
        var fsdir = ActiveDirectories.Acquire(this, -1, null);
        if (fsdir != null)
        {
            IDisposable xlock;
            try
            {
                xlock = fsdir.XLock.Acquire(true, DefaultTimeout, false, false, "PubWrite_Flush");
            }
            catch (TimeoutException)
            {
                // On a lock timeout the directory is released and false reports that the flush did
                // not happen.
                ActiveDirectories.Release(fsdir);
                return false;
            }
            using (xlock)
            {
                try
                {
                    fsdir.CloseActiveWriter();
                }
                finally
                {
                    ActiveDirectories.Release(fsdir);
                }
            }
        }
        return true;
    }

    public override void PubWrite_MessageWrite(MessageIndexInfo messageIndexInfo, MessageArchiveInfo archiveInfo)
    {
        var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);
        try
        {
            using (fsdir.XLock.Acquire(true, DefaultTimeout, false, false, "PubWrite_MessageWrite"))
            {
                var writer = EnsureActiveWriter(fsdir);
                // Message writes go through the same cached writer as deletes. The changes become
                // searchable only once that writer is closed by a flush, a read, compaction or
                // maintenance.
                luceneOp.MessageWrite(writer, messageIndexInfo, archiveInfo);
            }
        }
        finally
        {
            ActiveDirectories.Release(fsdir);
        }
    }

    public override void PubRead_MessageSearch(MessageSearchCriteria criteria, SearchResult2 result, bool idsOnly, bool archiveDateRequired, bool isAdminOrRetententionPolicy, int gid, long? mid = null)
    {
        try
        {
            var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);
            try
            {
                // Reads take the XLock with false where writes pass true, and each search opens
                // and disposes its own reader.
                using (fsdir.XLock.Acquire(false, DefaultTimeout, false, false, "PubRead_MessageSearch"))
                {
                    var reader = CreateReader(fsdir);
                    try
                    {
                        var searcher = new IndexSearcher(reader);
                        try
                        {
                            luceneOp.MessageSearch(searcher, criteria, result, idsOnly, archiveDateRequired, isAdminOrRetententionPolicy, gid, mid);
                        }
                        finally
                        {
                        }
                    }
                    finally
                    {
                        reader.Dispose();
                    }
                }
            }
            finally
            {
                ActiveDirectories.Release(fsdir);
            }
        }
        catch (ServerAbortException)
        {
            throw;
        }
        catch (UserErrorException e)
        {
            Logger.Exception("SearchIndex.PubRead_MessageSearch", e);
            throw;
        }
        catch (Exception e)
        {
            Logger.Exception("SearchIndex.PubRead_MessageSearch", e);
            throw SearchIndexException.Create(SR.SearchIndexPubReadSearchError, e);
        }
    }

    public override bool PubRead_VerifyMessage(long mid)
    {
        try
        {
            var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);
            try
            {
                using (fsdir.XLock.Acquire(false, DefaultTimeout, false, false, "PubRead_VerifyMessage"))
                {
                    var reader = CreateReader(fsdir);
                    try
                    {
                        var searcher = new IndexSearcher(reader);
                        try
                        {
                            return luceneOp.MessageVerify(searcher, mid);
                        }
                        finally
                        {
                        }
                    }
                    finally
                    {
                        reader.Dispose();
                    }
                }
            }
            finally
            {
                ActiveDirectories.Release(fsdir);
            }
        }
        catch (ServerAbortException)
        {
            throw;
        }
        catch (Exception e)
        {
            // Unlike the search, this method wraps user errors as well; only server aborts pass
            // through unchanged.
            Logger.Exception("SearchIndex.PubRead_MessageVerify", e);
            throw SearchIndexException.Create(SR.SearchIndexPubReadVerifyError, e);
        }
    }

    /// <summary>
    /// Every message in the slice is counted in processedMessageInfos, whether or not it is found.
    /// Only documents that exist and still lack an archive date are returned for updating.
    /// </summary>
    private Dictionary<MessageInfo, Document> GetDocuments(IndexReader reader, IEnumerable<MessageInfo> messageInfosSlice, out int processedMessageInfos)
    {
        var docs = new Dictionary<MessageInfo, Document>();
        processedMessageInfos = 0;

        foreach (var messageInfo in messageInfosSlice)
        {
            processedMessageInfos++;
            Document doc;
            DateTime? archiveDate;
            doc = luceneOp.GetDocForMessage(reader, messageInfo, out archiveDate);
            if (doc != null && archiveDate == null)
            {
                docs[messageInfo] = doc;
            }
        }
        return docs;
    }

    private bool AddArchiveDates(IndexWriter writer, Dictionary<MessageInfo, Document> documents)
    {
        var modified = false;
        foreach (var kvp in documents)
        {
            // The compound |= still evaluates each call, so every document is updated even after
            // an earlier one has reported a change.
            modified |= luceneOp.MessageAddArchiveDate(writer, kvp.Key, kvp.Value);
        }
        return modified;
    }

    /// <summary>
    /// Throws on a null list and returns false for an empty one. Otherwise it returns whether any
    /// document gained an archive date.
    /// </summary>
    public override bool PubWrite_AddArchivingDate(List<MessageInfo> messageInfos)
    {
        if (messageInfos == null)
        {
            throw new ArgumentNullException("messageInfos");
        }
        if (messageInfos.Count == 0)
        {
            return false;
        }

        try
        {
            var modified = false;

            var fsdir = ActiveDirectories.Acquire(this, -1, InternalOpenDirectory);
            try
            {
                // Works in batches of 10000. Each batch is read under the non-exclusive lock and
                // written under the exclusive one, so the lock is released between reading and
                // writing.
                var numberOfMessageInfos = 10000;
                var skip = 0;

                int partialProcessedMessageInfoCount;
                do
                {
                    ProgressReporter.SafeToCancel();

                    Dictionary<MessageInfo, Document> documents;
                    using (fsdir.XLock.Acquire(false, DefaultTimeout, false, false, "PubWrite_AddArchivingDate"))
                    {
                        var messageInfosSlice = messageInfos.Skip(skip).Take(numberOfMessageInfos);
                        var reader = CreateReader(fsdir);
                        try
                        {
                            documents = GetDocuments(reader, messageInfosSlice, out partialProcessedMessageInfoCount);
                        }
                        finally
                        {
                            reader.Dispose();
                        }
                    }

                    // A batch with nothing to change skips the exclusive lock and the writer
                    // entirely.
                    if (documents != null && documents.Count > 0)
                    {
                        using (fsdir.XLock.Acquire(true, DefaultTimeout, false, false, "PubWrite_AddArchivingDate"))
                        {
                            var writer = EnsureActiveWriter(fsdir);
                            modified |= AddArchiveDates(writer, documents);
                        }
                    }

                    ProgressReporter.WriteLine(string.Format("Processed {0} of {1} messages.", skip + partialProcessedMessageInfoCount, messageInfos.Count));
                    skip += numberOfMessageInfos;
                }
                while (partialProcessedMessageInfoCount == numberOfMessageInfos);
            }
            finally
            {
                ActiveDirectories.Release(fsdir);
            }

            return modified;
        }
        catch (ServerAbortException)
        {
            throw;
        }
        catch (Exception e)
        {
            Logger.Exception("SearchIndex.PubWrite_AddArchivingDate", e);
            throw SearchIndexException.Create(SR.SearchIndexPubReadSearchError, e);
        }
    }

    public override void DeleteSearchIndexData(DatabaseTransaction tx)
    {
        // Removes only the index file at FullPath. File.Delete does not throw when the file is
        // already gone, as long as its folder exists.
        File.Delete(FullPath);
    }
}
