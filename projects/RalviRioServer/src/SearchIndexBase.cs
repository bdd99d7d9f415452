/*
 * Common state and contract for one search index of a file group: its id, its owning folder, its
 * file group, and a per-field analyzer built once in the constructor. Subclasses implement the
 * read and write operations and the way an IndexDirectory is opened. Gid defaults to the file
 * group id.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Miscellaneous;
using RalviRio.Common.Types;
using RalviRio.Storage;
using System;
using System.Collections.Generic;

/// <summary>
///   Base calss for search index handling
/// </summary>
internal abstract class SearchIndexBase : IDisposable
{
    /// <summary>
    /// Timeout passed to every XLock acquisition in LuceneSearchIndex.
    /// </summary>
    protected const int DefaultTimeout = 30000;
    protected int searchIndexID;
    private string folder;
    protected FileGroup2 _fileGroup;

    /// <summary>
    /// Given to every IndexWriter that EnsureActiveWriter creates for this index.
    /// </summary>
    protected Analyzer Analyzer { get; private set; }

    protected abstract IndexDirectory InternalOpenDirectory(int key);

    public abstract void PubWrite_Compact();

    public abstract void PubWrite_MessageDelete(long mid);

    public abstract bool PubWrite_Flush();

    public abstract void PubWrite_MessageWrite(MessageIndexInfo messageIndexInfo, MessageArchiveInfo archiveInfo);

    public abstract void PubRead_MessageSearch(MessageSearchCriteria criteria, SearchResult2 result, bool idsOnly, bool archiveDateRequired, bool isAdminOrRetententionPolicy, int gid, long? mid = null);

    public abstract bool PubRead_VerifyMessage(long mid);

    public abstract bool PubWrite_AddArchivingDate(List<MessageInfo> messageInfos);

    public abstract void DeleteSearchIndexData(DatabaseTransaction tx);

    public abstract void ChangeOwningFolder(string folder);

    public SearchIndexBase(FileGroup2 fileGroup, int searchIndexID, string folder)
    {
        this.searchIndexID = searchIndexID;
        this.folder = folder;
        this._fileGroup = fileGroup;

        Analyzer = CreateAnalyzer();
    }

    public FileGroup2 FileGroup
    {
        get { return _fileGroup; }
    }

    /// <summary>
    /// Only suppresses finalization; subclasses do their own cleanup before calling it.
    /// </summary>
    public virtual void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    public int SearchIndexID
    {
        get
        {
            return searchIndexID;
        }
    }

    public string Folder
    {
        get
        {
            return folder;
        }
    }

    public virtual int Gid
    {
        get
        {
            return _fileGroup.FileGroupID;
        }
    }

    /// <summary>
    /// Attachment and file name fields go through FileNameTokenizer, and both date fields are
    /// reduced to year and month. The size field uses its own analyzer, and every other field falls
    /// back to SearchAnalyzer.
    /// </summary>
    private static Analyzer CreateAnalyzer()
    {
        var fieldAnalyzers = new Dictionary<string, Analyzer>();
        fieldAnalyzers.Add("attachments", new AttachmentNameAnalyzer());
        fieldAnalyzers.Add("filename", new AttachmentNameAnalyzer());
        fieldAnalyzers.Add("date", new IndexDateFormat.DateAnalyzer());
        fieldAnalyzers.Add("archivedate", new IndexDateFormat.DateAnalyzer());
        fieldAnalyzers.Add("size", new SizeQuery.SizeAnalyzer());
        return new PerFieldAnalyzerWrapper(new SearchAnalyzer(), fieldAnalyzers);
    }
}
