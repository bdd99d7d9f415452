/*
 * Stores messages in a Lucene index and searches them. MessageWrite adds one message document per
 * mid. MessageAddArchiveDate may add a second, archive-date document with the same "id" term, and
 * readers tell the two apart by "documenttype" and DocumentExtensions.IsMessageDocument.
 * MessageSearch turns MessageSearchCriteria into a BooleanQuery through ToLuceneQuery. It then
 * filters the hits again on exact date, archive date and size, and fills SearchResult2 with
 * SearchResultItems. BCC matches are limited to outgoing messages unless the caller searches as
 * administrator or retention policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Storage;

sealed class LuceneMessageIndex : MessageOperations
{
    /// <summary>
    /// These are the field names SearchHighlighter.Parse accepts as "field:" prefixes in the
    /// free-text query. Both ToLuceneQuery and QueryContainsFields use them, including when an
    /// OR-list is parsed again.
    /// </summary>
    static readonly string[] queryFields = new string[] { "subject", "from", "to", "cc", "bcc", "bcontent", "acontent" };

    #region Writer

    /// <summary>
    /// Builds one message document. DocSet skips null or empty values, so a message without Cc
    /// simply has no "cc" field rather than an empty one. "id", "priority" and "documenttype" are
    /// not analyzed, so TermQuery and TermRangeQuery compare their whole text. "attachments" is
    /// indexed but not stored, so doc.Get returns null for it.
    /// </summary>
    public override void MessageWrite(global::Lucene.Net.Index.IndexWriter writer, MessageIndexInfo messageIndexInfo, MessageArchiveInfo archiveInfo)
    {
        Document doc = new Document();

        // The mid as text is the key that MessageDelete, MessageVerify, GetDocForMessage and the
        // archive-date documents all match with an exact TermQuery.
        DocSet(doc, "id", archiveInfo.Mid.ToString(), true, global::Lucene.Net.Documents.Field.Index.NOT_ANALYZED);
        DocSet(doc, "date", IndexDateFormat.ToString(archiveInfo.DateUtc), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "from", ToIndexString(messageIndexInfo.From), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "to", ToIndexString(messageIndexInfo.To), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "cc", ToIndexString(messageIndexInfo.Cc), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "bcc", ToIndexString(messageIndexInfo.Bcc), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "subject", messageIndexInfo.Subject, true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "flags", FlagsIndexFormatter.GetIndexString((MessageFlags)archiveInfo.Flags), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "priority", messageIndexInfo.Priority.ToString(), true, global::Lucene.Net.Documents.Field.Index.NOT_ANALYZED);
        DocSet(doc, "attachments", ToAttachmentsIndexString(messageIndexInfo.Attachments), false, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "size", SizeQuery.ToString(archiveInfo.Size), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        DocSet(doc, "archivedate", IndexDateFormat.ToString(archiveInfo.ArcDateUtc), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
        // Marks this as the message document. Archive-date documents written by
        // MessageAddArchiveDate carry SortDateSource.ArchiveDate here instead.
        DocSet(doc, "documenttype", DocumentExtensions.ToIndexString(SortDateSource.Message), true, global::Lucene.Net.Documents.Field.Index.NOT_ANALYZED);

        if (messageIndexInfo.Body != null)
        {
            // The message body goes through the two-argument DocSet, which hands Lucene the
            // content as a reader from value.OpenRead() rather than as a stored string.
            DocSet(doc, "bcontent", messageIndexInfo.Body);
        }

        if (messageIndexInfo.IndexedAttachments != null)
        {
            foreach (IndexedAttachment attachmentInfo in messageIndexInfo.IndexedAttachments)
            {
                if (attachmentInfo.Body != null)
                {
                    // Each attachment with a body adds another "acontent" field under the same
                    // name, so a query on "acontent" matches text from any of the attachments.
                    DocSet(doc, "acontent", attachmentInfo.Body);
                }
            }
        }

        writer.AddDocument(doc);
    }

    /// <summary>
    /// Joins the display texts with "; " and skips addresses that have neither a display name nor
    /// an address. For example, ("Ann", a@x) and (null, b@y) give "Ann [a@x]; b@y" before
    /// normalization. A null list returns null and an empty list returns "", so DocSet leaves the
    /// field out in both cases.
    /// </summary>
    static string ToIndexString(System.Collections.IEnumerable addressList)
    {
        if (addressList == null)
        {
            return null;
        }

        StringBuilder builder = new StringBuilder();

        foreach (object address in addressList)
        {
            // Every element must implement IMailAddress, because the cast throws otherwise.
            string displayText = ToIndexString((RalviRio.Common.Mail.IMailAddress)address);
            if (displayText != null)
            {
                if (builder.Length > 0)
                {
                    builder.Append("; ");
                }
                builder.Append(displayText);
            }
        }

        return StringNormalizer.Normalize(builder.ToString());
    }

    /// <summary>
    /// Gives "DisplayName [EmailAddress]", just the display name when there is no address, or just
    /// the address (possibly null) when there is no display name.
    /// </summary>
    static string ToIndexString(RalviRio.Common.Mail.IMailAddress address)
    {
        if (address.DisplayName != null)
        {
            string displayText = address.DisplayName;
            if (address.EmailAddress != null)
            {
                displayText += " [" + address.EmailAddress + ']';
            }
            return displayText;
        }

        return address.EmailAddress;
    }

    /// <summary>
    /// Joins the attachment names with '|', so ["a.pdf", "b.doc"] gives "a.pdf|b.doc". A null or
    /// empty array returns null, so the field is omitted.
    /// </summary>
    static string ToAttachmentsIndexString(string[] attachments)
    {
        if (attachments == null || attachments.Length == 0)
        {
            return null;
        }

        StringBuilder builder = new StringBuilder();

        foreach (string attachment in attachments)
        {
            if (builder.Length > 0)
            {
                builder.Append('|');
            }
            builder.Append(attachment);
        }

        return builder.ToString();
    }

    /// <summary>
    /// A null or empty value adds no field at all.
    /// </summary>
    private void DocSet(Document doc, string name, string value, bool stored, global::Lucene.Net.Documents.Field.Index indexed)
    {
        if (value == null || value == string.Empty)
        {
            return;
        }

        global::Lucene.Net.Documents.Field.Store store;
        if (stored)
        {
            store = global::Lucene.Net.Documents.Field.Store.YES;
        }
        else
        {
            store = global::Lucene.Net.Documents.Field.Store.NO;
        }

        Field field = new Field(name, value, store, indexed);
        doc.Add(field);
    }

    /// <summary>
    /// A null or zero-length body adds no field.
    /// </summary>
    private void DocSet(Document doc, string name, BinaryContent value)
    {
        if (value == null || value.Length == 0)
        {
            return;
        }

        Field field = new Field(name, value.OpenRead());
        doc.Add(field);
    }

    #endregion

    #region Delete

    public override void MessageDelete(IndexWriter writer, long mid)
    {
        // Deletes every document with this id term, which covers the message document and any
        // archive-date document for the same mid.
        writer.DeleteDocuments(new Term("id", mid.ToString()));
    }

    #endregion

    #region Verify

    /// <summary>
    /// Returns true only if a document with this id that is not an archive-date document also
    /// passes IsMessageDocument. A mid that has only an archive-date document therefore counts as
    /// missing.
    /// </summary>
    public override bool MessageVerify(IndexSearcher searcher, long mid)
    {
        BooleanQuery query = new BooleanQuery();

        query.Add(new TermQuery(new Term("id", mid.ToString())), Occur.MUST);

        query.Add(new TermQuery(new Term("documenttype", DocumentExtensions.ToIndexString(SortDateSource.ArchiveDate))), 
            Occur.MUST_NOT);

        // Asks for as many hits as the index has documents so that none are cut off. Math.Max
        // keeps the count at least 1 when MaxDoc is 0 on an empty index.
        ScoreDoc[] hits = searcher.Search(query, Math.Max(1, searcher.IndexReader.MaxDoc)).ScoreDocs;

        int length = hits.Length;
        for (int i = 0; i < length; i++)
        {
            Document doc = searcher.Doc(hits[i].Doc);

            if (DocumentExtensions.IsMessageDocument(doc))
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Search

    /// <summary>
    /// Fills result with mid → archive date, taken from the separate archive-date documents,
    /// optionally for a single mid. If several documents share a mid, the last one read wins.
    /// Unparsable ids are skipped silently. A missing or unparsable archive date is logged and
    /// skipped, so the whole call does not fail.
    /// </summary>
    void GetArchiveDateDocuments(IndexSearcher searcher, Dictionary<long, DateTime> result, long? mid)
    {
        BooleanQuery query = new BooleanQuery();

        query.Add(new TermQuery(new Term("documenttype", DocumentExtensions.ToIndexString(SortDateSource.ArchiveDate))), Occur.MUST);
        if (mid.HasValue)
        {
            query.Add(new TermQuery(new Term("id", mid.Value.ToString())), Occur.MUST);
        }

        ScoreDoc[] hits = searcher.Search(query, Math.Max(1, searcher.IndexReader.MaxDoc)).ScoreDocs;
        int numHits = hits.Length;
        for (int i = 0; i < numHits; i++)
        {
            Document doc = searcher.Doc(hits[i].Doc);
            try
            {
                string archiveDateString;

                if (DocumentExtensions.TryGet(doc, "archivedate", out archiveDateString))
                {
                    long temp;
                    if (long.TryParse(doc.Get("id"), out temp))
                    {
                        result[temp] = IndexDateFormat.FromString(archiveDateString);
                    }
                }
                else
                {
                    Logger.Error("Failed to get archive date for Mid " + doc.Get("id") + ".");
                }
            }
            catch
            {
                Logger.Error("Failed to get archive date for Mid " + doc.Get("id") + " with archive date " + doc.Get("archivedate") + ".");
            }
        }
    }

    /// <summary>
    /// Runs the Lucene query and then checks each message hit again in code. The exact date range,
    /// archive-date range and size bounds decide whether the hit is kept. Each kept hit becomes a
    /// SearchResultItem with the given gid. When idsOnly is true, the item carries only Gid and
    /// Mid.
    /// </summary>
    public override void MessageSearch(IndexSearcher searcher, MessageSearchCriteria criteria,
        SearchResult2 result, bool idsOnly, bool archiveDateRequired, bool isAdminOrRetententionPolicy, int gid, long? mid = default(long?))
    {
        // Any archive-date restriction needs archive dates, whatever the caller passed.
        if (criteria.ArchiveDateRange != MessageSearchCriteria.DateRangeEnum.All)
        {
            archiveDateRequired = true;
        }

        Dictionary<long, DateTime> archiveDateDocuments = new Dictionary<long, DateTime>();
        if (archiveDateRequired)
        {
            // Archive dates are read up front as a fallback for message documents that lack their
            // own "archivedate" field.
            GetArchiveDateDocuments(searcher, archiveDateDocuments, mid);
        }

        try
        {
            List<string> attachmentTermsText = new List<string>();
            Query query = ToLuceneQuery(criteria, attachmentTermsText, isAdminOrRetententionPolicy);

            // With a mid, the criteria query must match together with that exact id.
            if (mid != null)
            {
                BooleanQuery midQuery = new BooleanQuery();
                midQuery.Add(query, Occur.MUST);
                midQuery.Add(new TermQuery(new Term("id", mid.Value.ToString())), Occur.MUST);
                query = midQuery;
            }

            ScoreDoc[] hits = searcher.Search(query, Math.Max(1, searcher.IndexReader.MaxDoc)).ScoreDocs;
            int numHits = hits.Length;
            for (int i = 0; i < numHits; i++)
            {
                Document doc = searcher.Doc(hits[i].Doc);

                // Archive-date documents share the id and can be hit too, for example through the
                // MatchAllDocsQuery added for exclude-only queries, so they are skipped here.
                if (DocumentExtensions.IsMessageDocument(doc))
                {
                    long docMid = long.Parse(doc.Get("id"));
                    DateTime docDate = IndexDateFormat.FromString(doc.Get("date"));

                    // A bound equal to default(DateTime) leaves that side of the range open.
                    if (criteria.DateRange == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                    {
                        if (criteria.DateRangeFrom != new DateTime() && docDate < criteria.DateRangeFrom)
                        {
                            continue;
                        }
                        if (criteria.DateRangeTo != new DateTime() && docDate > criteria.DateRangeTo)
                        {
                            continue;
                        }
                    }

                    DateTime? docArchiveDate = null;
                    if (archiveDateRequired)
                    {
                        string docArchiveDateString;
                        if (DocumentExtensions.TryGet(doc, "archivedate", out docArchiveDateString))
                        {
                            docArchiveDate = IndexDateFormat.FromString(docArchiveDateString);
                        }
                        else
                        {
                            DateTime archiveDate;
                            if (archiveDateDocuments.TryGetValue(docMid, out archiveDate))
                            {
                                docArchiveDate = archiveDate;
                            }
                            else
                            {
                                // A message with no archive date, neither in its own fields nor in
                                // the prefetched map, stops the whole search with this exception.
                                throw new Exception(string.Format("ArchiveDate not available for message {0}.", docMid));
                            }
                        }

                        if (criteria.ArchiveDateRange == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
                        {
                            // docArchiveDate is nullable, but by this point it always has a value,
                            // so the lifted comparisons act as plain DateTime comparisons.
                            if (criteria.ArchiveDateRangeFrom != new DateTime() && docArchiveDate < criteria.ArchiveDateRangeFrom)
                            {
                                continue;
                            }
                            if (criteria.ArchiveDateRangeTo != new DateTime() && docArchiveDate > criteria.ArchiveDateRangeTo)
                            {
                                continue;
                            }
                        }
                    }

                    if (criteria.SizeMin.HasValue || criteria.SizeMax.HasValue)
                    {
                        // The exact byte size is checked here against the inclusive SizeMin and
                        // SizeMax, on top of SizeQuery.ToQuery in the Lucene query.
                        long size = SizeQuery.FromString(doc.Get("size"));
                        if (criteria.SizeMin.HasValue && size < criteria.SizeMin.Value || criteria.SizeMax.HasValue && size > criteria.SizeMax.Value)
                        {
                            continue;
                        }
                    }

                    SearchResultItem item = new SearchResultItem();

                    item.Gid = gid;
                    item.Mid = docMid;

                    if (!idsOnly)
                    {
                        item.Date = docDate;
                        item.ArcDate = docArchiveDate;
                        item.Flags = FlagsIndexFormatter.ParseIndexString(doc.Get("flags"));
                        item.Subject = doc.Get("subject");

                        // Outgoing messages show their "to" text and all others show "from".
                        if (FlagsIndexFormatter.Includes(item.Flags, MessageFlags.Outgoing))
                        {
                            item.FromOrTo = doc.Get("to");
                        }
                        else
                        {
                            item.FromOrTo = doc.Get("from");
                        }
                    }

                    result.Add(item);
                }
            }
        }
        finally
        {
            archiveDateDocuments.Clear();
        }
    }

    /// <summary>
    /// Reports whether the free-text query names a field, either directly ("subject:x") or inside
    /// an OR-list, which is parsed again to look. A null or empty query returns false.
    /// </summary>
    internal static bool QueryContainsFields(MessageSearchCriteria criteria)
    {
        if (string.IsNullOrEmpty(criteria.Query))
        {
            return false;
        }

        SearchHighlighter textq = SearchHighlighter.Parse(criteria.Query, queryFields, false);

        // Direct fields.
        if (textq.Terms.Any(t => t.Field != null))
        {
            return true;
        }

        // Fields inside OR-list.
        if (textq.Terms.Where(t => t.Type == TextualQueryTermType.OrList).Any(t => SearchHighlighter.Parse(t.Text, queryFields, true).Terms.Any(it => it.Field != null)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Every criterion becomes a MUST or MUST_NOT clause on one root query, so all of the given
    /// criteria must hold together. attachmentTermText collects the raw text of terms that are
    /// searched against attachment names.
    /// </summary>
    internal static Query ToLuceneQuery(MessageSearchCriteria criteria, List<string> attachmentTermText, bool isAdminOrRetententionPolicy)
    {
        BooleanQuery luceneRoot = new BooleanQuery();

        if (criteria.Query != null)
        {
            SearchHighlighter textq = SearchHighlighter.Parse(criteria.Query, queryFields, false);

            UpdateQueryFromTextualQuery(criteria, attachmentTermText, isAdminOrRetententionPolicy, false, luceneRoot, textq);
        }

        if (criteria.From != null)
        {
            // Sender terms may not use OR-lists, which throw UserErrorException. Each term is
            // searched in "from", whatever field it names.
            SearchHighlighter fromTextq = SearchHighlighter.Parse(criteria.From, new string[] { "from" }, false);
            foreach (TextualQueryTerm term in fromTextq.Terms)
            {
                if (term.Type == TextualQueryTermType.OrList)
                {
                    throw new UserErrorException(SR.SearchWithOrListDisallowed);
                }

                Query query = ToLuceneQuery(term, "from");
                if (query != null)
                {
                    if (term.Exclude)
                    {
                        luceneRoot.Add(query, Occur.MUST_NOT);
                    }
                    else
                    {
                        luceneRoot.Add(query, Occur.MUST);
                    }
                }
            }
        }

        if (criteria.To != null)
        {
            SearchHighlighter fromTextq = SearchHighlighter.Parse(criteria.To, new string[] { "to", "cc", "bcc" }, false);
            foreach (TextualQueryTerm term in fromTextq.Terms)
            {
                if (term.Type == TextualQueryTermType.OrList)
                {
                    throw new UserErrorException(SR.SearchWithOrListDisallowed);
                }

                // A recipient term with a field (to, cc or bcc) searches only that field. A term
                // without one must match at least one of to, cc and the filtered bcc, and a term
                // with Exclude removes messages where any of them matches.
                if (term.Field != null)
                {
                    // User specified field ...

                    Query query = ToLuceneQuery(term);
                    if (query != null)
                    {
                        if (term.Field == "bcc")
                        {
                            query = ToBccQuery(query, isAdminOrRetententionPolicy);
                        }

                        if (term.Exclude)
                        {
                            luceneRoot.Add(query, Occur.MUST_NOT);
                        }
                        else
                        {
                            luceneRoot.Add(query, Occur.MUST);
                        }
                    }
                }
                else
                {
                    // No user specified field ...

                    Query queryTo = ToLuceneQuery(term, "to");
                    if (queryTo != null)
                    {
                        BooleanQuery recipientQuery = new BooleanQuery();
                        recipientQuery.MinimumNumberShouldMatch = 1;
                        recipientQuery.Add(queryTo, Occur.SHOULD);
                        // queryTo is non-null, so the term has text and a known type, which makes
                        // the cc and bcc queries non-null as well.
                        recipientQuery.Add(ToLuceneQuery(term, "cc"), Occur.SHOULD);
                        recipientQuery.Add(ToBccQuery(ToLuceneQuery(term, "bcc"), isAdminOrRetententionPolicy), 
                            Occur.SHOULD);

                        if (term.Exclude)
                        {
                            luceneRoot.Add(recipientQuery, Occur.MUST_NOT);
                        }
                        else
                        {
                            luceneRoot.Add(recipientQuery, Occur.MUST);
                        }
                    }
                }
            }
        }

        if (criteria.DateRange != MessageSearchCriteria.DateRangeEnum.All)
        {
            TermRangeQuery query = TermRangeQuery.NewStringRange("date", IndexDateFormat.ToQueryText(criteria.DateRangeFrom), IndexDateFormat.ToQueryText(criteria.DateRangeTo), true, true);

            luceneRoot.Add(query, Occur.MUST);
        }

        if (criteria.HasAttachments.HasValue)
        {
            // Messages with attachments carry the "hasattachments" term in their "flags" field.
            // True requires it and false forbids it.
            TermQuery query = new TermQuery(new Term("flags", "hasattachments"));

            if (criteria.HasAttachments.Value)
            {
                luceneRoot.Add(query, Occur.MUST);
            }
            else
            {
                luceneRoot.Add(query, Occur.MUST_NOT);
            }
        }

        if (criteria.Priority != MessageSearchCriteria.PriorityEnum.All)
        {
            Query query = null;
            switch (criteria.Priority)
            {
                // Priority is compared as text. High is "2" or below, Normal is exactly "3", and
                // Low is "4" or above. A null bound leaves that side of the range open.
                case MessageSearchCriteria.PriorityEnum.High: query = TermRangeQuery.NewStringRange("priority", null, "2", true, true); break;
                case MessageSearchCriteria.PriorityEnum.Normal: query = new TermQuery(new Term("priority", "3")); break;
                case MessageSearchCriteria.PriorityEnum.Low: query = TermRangeQuery.NewStringRange("priority", "4", null, true, true); break;
            }
            if (query != null)
            {
                luceneRoot.Add(query, Occur.MUST);
            }
        }

        if (criteria.SizeMin.HasValue || criteria.SizeMax.HasValue)
        {
            luceneRoot.Add(SizeQuery.ToQuery(criteria.SizeMin, criteria.SizeMax), Occur.MUST);
        }

        // A root with no clauses at all also counts as exclude-only, so empty criteria match every
        // document, and MessageSearch then filters out the non-message ones.
        bool onlyExcludeClauses = true;
        foreach (var clause in luceneRoot.Clauses)
        {
            if (clause.Occur != Occur.MUST_NOT)
            {
                onlyExcludeClauses = false;
                break;
            }
        }
        if (onlyExcludeClauses)
        {
            // If there are no MUST or SHOULD clauses we add a MUST clause for all documents. Otherwise
            // the MUST_NOT clause(s) would not produce any results.
            luceneRoot.Add(new MatchAllDocsQuery(), Occur.MUST);
        }

        return luceneRoot;
    }

    static Query ToLuceneQuery(TextualQueryTerm term)
    {
        return ToLuceneQuery(term, term.Field);
    }

    /// <summary>
    /// Lowercases the text and picks the query type. For example, "Foo" as SingleTermContains on
    /// "subject" gives WildcardQuery subject:*foo*. A '?' turns SingleTerm and SingleTermStartsWith
    /// into wildcard queries. A phrase is split on spaces and empty parts are dropped. Empty text
    /// and any other term type, such as OrList, return null.
    /// </summary>
    static Query ToLuceneQuery(TextualQueryTerm term, string field)
    {
        if (field == null)
        {
            throw new ArgumentNullException("field");
        }

        string text = term.Text;
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        text = text.ToLowerInvariant();
        bool isWildcard = (-1 != term.Text.IndexOf("?"));

        switch (term.Type)
        {
            case TextualQueryTermType.SingleTerm:
                if (isWildcard)
                {
                    return new WildcardQuery(new Term(field, text));
                }

                return new TermQuery(new Term(field, text));

            case TextualQueryTermType.SingleTermStartsWith:
                if (isWildcard)
                {
                    return new WildcardQuery(new Term(field, text + '*'));
                }

                return new PrefixQuery(new Term(field, text));

            case TextualQueryTermType.SingleTermEndsWith:
                return new WildcardQuery(new Term(field, '*' + text));

            case TextualQueryTermType.SingleTermContains:
                return new WildcardQuery(new Term(field, '*' + text + '*'));

            case TextualQueryTermType.Phrase:
                PhraseQuery phraseQuery = new PhraseQuery();
                foreach (string part in text.Split(' '))
                {
                    string value = part.Trim();
                    if (value != string.Empty)
                    {
                        phraseQuery.Add(new Term(field, value));
                    }
                }

                return phraseQuery;
        }

        return null;
    }

    /// <summary>
    /// Adds one clause per term to result. An OR-list is parsed again and filled recursively with
    /// withinOrList set, so its terms become SHOULD clauses and their Exclude is not consulted. A
    /// term without a field expands to the fields that the criteria's Query* flags select. If none
    /// of those flags is set, such terms add nothing.
    /// </summary>
    static void UpdateQueryFromTextualQuery(MessageSearchCriteria criteria, List<string> attachmentTermText, bool isAdminOrRetententionPolicy, bool withinOrList, BooleanQuery result, SearchHighlighter textq)
    {
        foreach (TextualQueryTerm term in textq.Terms)
        {
            Query query = null;

            if (term.Type == TextualQueryTermType.OrList)
            {
                BooleanQuery resultOr = new BooleanQuery();
                SearchHighlighter textqOr = SearchHighlighter.Parse(term.Text, queryFields, true);
                UpdateQueryFromTextualQuery(criteria, attachmentTermText, isAdminOrRetententionPolicy, true, resultOr, textqOr);
                query = resultOr;
            }
            else if (term.Field != null)
            {
                query = ToLuceneQuery(term);

                if (term.Field == "bcc")
                {
                    query = ToBccQuery(query, isAdminOrRetententionPolicy);
                }
            }
            else
            {
                if (criteria.QuerySubject || criteria.QueryFromToCcBcc || criteria.QueryMessageBody || criteria.QueryAttachments || criteria.QueryAttachmentContents)
                {
                    // This checks only that the term yields a query at all, meaning it has
                    // non-empty text and a known type, before the same term is built for each
                    // selected field.
                    if (ToLuceneQuery(term, "subject") != null)
                    {
                        BooleanQuery querySpecial = new BooleanQuery();
                        querySpecial.MinimumNumberShouldMatch = 1;

                        if (criteria.QueryFromToCcBcc)
                        {
                            querySpecial.Add(ToLuceneQuery(term, "from"), Occur.SHOULD);
                            querySpecial.Add(ToLuceneQuery(term, "to"), Occur.SHOULD);
                            querySpecial.Add(ToLuceneQuery(term, "cc"), Occur.SHOULD);
                            querySpecial.Add(ToBccQuery(ToLuceneQuery(term, "bcc"), isAdminOrRetententionPolicy), Occur.SHOULD);
                        }

                        if (criteria.QuerySubject)
                        {
                            querySpecial.Add(ToLuceneQuery(term, "subject"), Occur.SHOULD);
                        }

                        if (criteria.QueryAttachments)
                        {
                            querySpecial.Add(ToLuceneQuery(term, "attachments"), Occur.SHOULD);
                            // Records the original, not lowercased, term text for each term
                            // searched against attachment names.
                            attachmentTermText.Add(term.Text);
                        }

                        if (criteria.QueryMessageBody)
                        {
                            querySpecial.Add(ToLuceneQuery(term, "bcontent"), Occur.SHOULD);
                        }

                        if (criteria.QueryAttachmentContents)
                        {
                            querySpecial.Add(ToLuceneQuery(term, "acontent"), Occur.SHOULD);
                        }

                        query = querySpecial;
                    }
                }
            }

            if (query != null)
            {
                if (withinOrList)
                {
                    result.Add(query, Occur.SHOULD);
                }
                else
                {
                    result.Add(query, term.Exclude ? Occur.MUST_NOT : Occur.MUST);
                }
            }
        }
    }

    static Query ToBccQuery(Query query, bool isAdminOrRetententionPolicy)
    {
        // If the search is not performed as part of administration or a retention policy the search must be restricted 
        // to outgoing messages so that non-admin users can't spy on other users' BCC fields.
        if (isAdminOrRetententionPolicy)
        {
            return query;
        }

        // The result requires both the original bcc match and the "outgoing" term in "flags".
        BooleanQuery filterQuery = new BooleanQuery();
        filterQuery.Add(query, Occur.MUST);
        filterQuery.Add(new TermQuery(new Term("flags", "outgoing")), Occur.MUST);

        return filterQuery;
    }

    #endregion

    /// <summary>
    /// Finds the documents for messageInfo.Mid. It returns the first one that IsMessageDocument
    /// accepts, or null when nothing matches. archiveDate is set from the first document whose
    /// "archivedate" parses, which may be the archive-date document. A parse failure is ignored and
    /// later documents are still tried. It throws when only non-message documents exist for the
    /// mid.
    /// </summary>
    public override Document GetDocForMessage(IndexReader reader, MessageInfo messageInfo, out DateTime? archiveDate)
    {
        if (reader == null)
        {
            throw new ArgumentNullException("reader");
        }
        if (messageInfo == null)
        {
            throw new ArgumentNullException("messageInfo");
        }

        archiveDate = null;

        IndexSearcher searcher = new IndexSearcher(reader);

        try
        {
            // "select * from indexdata where mid=MID"
            BooleanQuery query = new BooleanQuery();

            Term midTerm = new Term("id", messageInfo.Mid.ToString());
            query.Add(new TermQuery(midTerm), Occur.MUST);

            ScoreDoc[] hits = searcher.Search(query, Math.Max(1, searcher.IndexReader.MaxDoc)).ScoreDocs;
            if (hits == null)
            {
                return null;
            }
            int hitCount = hits.Length;
            if (hitCount == 0)
            {
                return null;
            }

            Document messageDoc = null;

            for (int i = 0; i < hitCount; i++)
            {
                Document doc = searcher.Doc(hits[i].Doc);

                string archiveDateIndexString;
                if (!archiveDate.HasValue && DocumentExtensions.TryGet(doc, "archivedate", out archiveDateIndexString))
                {
                    try
                    {
                        archiveDate = IndexDateFormat.FromString(archiveDateIndexString);
                    }
                    catch
                    {
                    }
                }

                if (DocumentExtensions.IsMessageDocument(doc) && messageDoc == null)
                {
                    messageDoc = doc;
                }
            }

            if (messageDoc == null)
            {
                throw new Exception(string.Format("Index contains only non-message documents (gid: {0}, mid: {1}).", messageInfo.Gid, messageInfo.Mid));
            }

            return messageDoc;
        }
        finally
        {
        }
    }

    /// <summary>
    /// Adds a separate archive-date document, with id, documenttype ArchiveDate and
    /// messageInfo.ArcDate, only when the given doc has no "archivedate" field. Returns true only
    /// when it added one. Calling it again with a doc that already has the field adds nothing.
    /// </summary>
    public override bool MessageAddArchiveDate(IndexWriter writer, MessageInfo messageInfo, Document doc)
    {
        if (writer == null)
        {
            throw new ArgumentNullException("writer");
        }
        if (messageInfo == null)
        {
            throw new ArgumentNullException("messageInfo");
        }
        if (doc == null)
        {
            throw new ArgumentNullException("doc");
        }

        if (!DocumentExtensions.FieldExists(doc, "archivedate"))
        {
            Document archiveDateDoc = new Document();
            DocSet(archiveDateDoc, "id", messageInfo.Mid.ToString(), true, global::Lucene.Net.Documents.Field.Index.NOT_ANALYZED);
            DocSet(archiveDateDoc, "documenttype", DocumentExtensions.ToIndexString(SortDateSource.ArchiveDate), true, global::Lucene.Net.Documents.Field.Index.NOT_ANALYZED);
            DocSet(archiveDateDoc, "archivedate", IndexDateFormat.ToString(messageInfo.ArcDate), true, global::Lucene.Net.Documents.Field.Index.ANALYZED);
            writer.AddDocument(archiveDateDoc);
            return true;
        }
        return false;
    }
}
