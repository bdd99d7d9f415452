/*
 * Abstract set of Lucene operations on messages, chosen per index version by LuceneSearchIndex.
 * Writes and deletes go through an IndexWriter, and searches and verification through an
 * IndexSearcher. Archive-date backfill reads a document through an IndexReader before rewriting
 * it.
 */
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using RalviRio.Common.Types;
using System;

/// <summary>
///   A class to abstract lucene method calls
/// </summary>
internal abstract class MessageOperations
{
  public abstract void MessageWrite
  (
    IndexWriter writer,
    MessageIndexInfo messageIndexInfo,
    MessageArchiveInfo archiveInfo
  );

  public abstract void MessageDelete(IndexWriter writer, long mid);

  public abstract bool MessageVerify(IndexSearcher searcher, long mid);

  public abstract void MessageSearch
  (
    IndexSearcher searcher,
    MessageSearchCriteria criteria,
    SearchResult2 result,
    bool idsOnly,
    bool archiveDateRequired,
    bool isAdminOrRetententionPolicy,
    int gid,
    long? mid
  );

  public abstract Document GetDocForMessage(IndexReader reader, MessageInfo messageInfo, out DateTime? archiveDate);
  /// <summary>
  /// Returns whether the document was changed; callers combine the results with OR.
  /// </summary>
  public abstract bool MessageAddArchiveDate(IndexWriter writer, MessageInfo messageInfo, Document doc);
}
