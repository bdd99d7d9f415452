/*
 * Operations used for any index version other than 2. Every method throws NotSupportedException,
 * so the index object can be built but each read or write on it fails. LuceneSearchIndex wraps
 * these throws from searches, verification and archive-date backfill in a SearchIndexException,
 * while writes and deletes let them propagate unchanged.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using RalviRio;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;
using System;

internal sealed class UnsupportedMessageOperations : MessageOperations
{
    public override void MessageWrite
    (
      IndexWriter writer,
      MessageIndexInfo messageIndexInfo,
      MessageArchiveInfo archiveInfo
    )
    {
      throw new NotSupportedException();
    }

    public override void MessageDelete(IndexWriter writer, long mid)
    {
      throw new NotSupportedException();
    }

    public override bool MessageVerify(IndexSearcher searcher, long mid)
    {
      throw new NotSupportedException();
    }

    public override void MessageSearch
    (
      IndexSearcher searcher,
      MessageSearchCriteria criteria,
      SearchResult2 result,
      bool idsOnly,
      bool archiveDateRequired,
      bool isAdminOrRetententionPolicy,
      int gid,
      long? mid = null)
    {
      // The throw happens only after LuceneSearchIndex has opened a reader and a searcher for the
      // call.
      throw new NotSupportedException();
    }

    public override Document GetDocForMessage(IndexReader reader, MessageInfo messageInfo, out DateTime? archiveDate)
    {
      throw new NotSupportedException();
    }

    public override bool MessageAddArchiveDate(IndexWriter writer, MessageInfo messageInfo, Document doc)
    {
      throw new NotSupportedException();
    }
}
