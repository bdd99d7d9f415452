/*
 * Writes archived messages into a Lucene index, deletes them and runs searches over it, turning
 * MessageSearchCriteria into one BooleanQuery and then post-filtering the hits. An index can hold
 * two kinds of document for one message id. AddDocument writes the full content document, flagged
 * Indexed. UpdateIndexDocumentToMarkContentsFlagAsIndexed adds a small marker flagged NotIndexed
 * that carries only the archived date. Search, HasContentsIndexed and GetAttachmentDocument keep
 * only Indexed documents, while FillReceivedDateMap and GetAttachmentDocument can read the
 * archived date from either kind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalviRio.Common;
using RalviRio.Common.DataTypes;
using RalviRio.Common.Mail;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace RalviRio.Storage
{
	internal sealed class SearchIndexLuceneOpV2 : SearchIndexLuceneOp
	{
		/// <summary>
		/// Field list passed to TextualQuery.Parse for general search text. IsValidFullTextTerm and
		/// CreateLuceneQuery both use it, so they parse the same text the same way.
		/// </summary>
		private static readonly string[] _DefaultSearchFields = new string[]
		{
			FieldName.SubjectText,
			FieldName.From,
			FieldName.To,
			FieldName.Cc,
			FieldName.Bcc,
			FieldName.BodyText,
			FieldName.IndexedAttachment
		};

		/// <summary>
		/// Builds one Lucene document for a message. Every field except FileNames is stored, so
		/// doc.Get can read it back later. MessageId, Priority and ContentsFlag are untokenized, so
		/// exact TermQuery and Term deletes match the whole value. Null or empty values add no
		/// field at all, because AddField skips them.
		/// </summary>
		public override void AddDocument(IndexWriter indexWriter, MessageIndexInfo mii, MessageArchiveInfo mai)
		{
			Document luceneDocument = new Document();
			AddField(luceneDocument, FieldName.MessageId, mai.MessageId.ToString(), true, Field.Index.UN_TOKENIZED);
			AddField(luceneDocument, FieldName.TimestampUtc, DateTools.ToString(mai.TimestampUtc), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.From, ToString(mii.From), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.To, ToString(mii.To), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.Cc, ToString(mii.Cc), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.Bcc, ToString(mii.Bcc), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.SubjectText, mii.Subject, true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.MessageClass, MessageClass.ToString(mai.MessageClass), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.Priority, mii.Priority.ToString(), true, Field.Index.UN_TOKENIZED);
			AddField(luceneDocument, FieldName.FileNames, ToString(mii.Attachments), false, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.Size, DataConvert.ToString(mai.Size), true, Field.Index.TOKENIZED);
			AddField(luceneDocument, FieldName.ArchivedDateTimeUtc, DateTools.ToString(mai.ArchivedDateTimeUtc), true, Field.Index.TOKENIZED);
			// The Indexed flag is what separates this content document from marker documents that
			// share the same MessageId.
			AddField(luceneDocument, FieldName.ContentsFlag, ContentsFlag.ToString(ContentsFlag.Indexed), true, Field.Index.UN_TOKENIZED); // mark as indexed

			if (mii.Body != null)
			{
				// Body and attachment text are added through the reader overload, which Lucene
				// indexes tokenized but does not store, so doc.Get cannot return them.
				AddField(luceneDocument, FieldName.BodyText, mii.Body);
			}

			if (mii.IndexedAttachments != null)
			{
				foreach (AttachmentIndexInfo attInfo in mii.IndexedAttachments)
				{
					if (attInfo.Body != null)
					{
						// Each attachment body becomes another value of the same field name, so
						// one IndexedAttachment query covers all attachments of the message.
						AddField(luceneDocument, FieldName.IndexedAttachment, attInfo.Body);
					}
				}
			}

			indexWriter.AddDocument(luceneDocument);
		}

		private static string ToString(IEnumerable recipients)
		{
			if (recipients == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (IMailAddress recipient in recipients)
			{
				string s = ToString(recipient);
				if (s != null)
				{
					if (sb.Length > 0)
					{
						sb.Append(", ");
					}
					sb.Append(s);
				}
			}
			return TextHelpers.Cut(sb.ToString());
		}

		/// <summary>
		/// Gives "DisplayName &lt;EmailAddress&gt;" when both are set, only the display name when
		/// the address is null, and otherwise the address alone, which may be null.
		/// </summary>
		private static string ToString(IMailAddress recipient)
		{
			if (recipient.DisplayName != null)
			{
				string s = recipient.DisplayName;
				if (recipient.EmailAddress != null)
				{
					s += " <" + recipient.EmailAddress + ">";
				}
				return s;
			}
			return recipient.EmailAddress;
		}

		/// <summary>
		/// Joins the attachment file names with '|'. For example, {"a.pdf","b.doc"} gives
		/// "a.pdf|b.doc". A null or empty array gives null, so no FileNames field is written.
		/// </summary>
		private static string ToString(string[] strings)
		{
			if (strings == null || strings.Length == 0)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (string s in strings)
			{
				if (sb.Length > 0)
				{
					sb.Append('|');
				}
				sb.Append(s);
			}
			return sb.ToString();
		}

		private void AddField(Document doc, string fieldName, string value, bool storeValue, Field.Index indexMode)
		{
			// Empty values are dropped here, so callers can pass optional header values without
			// checking them first.
			if (value == null || value == string.Empty)
			{
				return;
			}

			Field field = new Field(
				fieldName, value,
				storeValue ? Field.Store.YES : Field.Store.NO,
				indexMode);
			doc.Add(field);
		}

		private void AddField(Document doc, string fieldName, Bytes value)
		{
			// A null or zero-length Bytes adds no field.
			if (value == null || value.Length == 0)
			{
				return;
			}

			Field field = new Field(
				fieldName, value.GetReader());
			doc.Add(field);
		}

		public override void DeleteDocument(IndexReader indexReader, long messageId)
		{
			// The Term matches the untokenized MessageId exactly, so this removes every document
			// for the message, marker documents included.
			indexReader.DeleteDocuments(new Term(FieldName.MessageId, messageId.ToString()));
		}

		public override bool HasContentsIndexed(IndexSearcher indexSearcher, long messageId)
		{
			BooleanQuery query = new BooleanQuery();
			// The MUST clause is required because a BooleanQuery that holds only MUST_NOT clauses
			// matches nothing in Lucene.
			query.Add(new TermQuery(new Term(FieldName.MessageId, messageId.ToString())), BooleanClause.Occur.MUST);
			query.Add(new TermQuery(new Term(FieldName.ContentsFlag, ContentsFlag.ToString(ContentsFlag.NotIndexed))), BooleanClause.Occur.MUST_NOT); // ignore docs marked as !Indexed
			Hits hits = indexSearcher.Search(query);
			int c = hits.Length();
			// Returns true at the first hit that ContentsFlag.IsIndexed accepts, and false when
			// there are no hits or none is accepted.
			for (int i = 0; i < c; i++)
			{
				if (ContentsFlag.IsIndexed(hits.Doc(i)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills map with message id → archived date, taken only from NotIndexed marker documents,
		/// and optionally narrowed to one message. GetSearchResult uses this map as a fallback when
		/// a hit has no archived date of its own.
		/// </summary>
		private void FillReceivedDateMap(IndexSearcher indexSearcher, Dictionary<long, DateTime> map, long? filterMessageId)
		{
			#region query

			BooleanQuery query = new BooleanQuery();
			query.Add(new TermQuery(new Term(FieldName.ContentsFlag, ContentsFlag.ToString(ContentsFlag.NotIndexed))), BooleanClause.Occur.MUST); // just get docs marked as !Indexed
			if (filterMessageId != null)
			{
				query.Add(new TermQuery(new Term(FieldName.MessageId, filterMessageId.Value.ToString())), BooleanClause.Occur.MUST);
			}

			#endregion
			Hits hits = indexSearcher.Search(query);
			int numHits = hits.Length();
			for (int i = 0; i < numHits; i++)
			{
				Document hit = hits.Doc(i);
				try 
				{
					string received;
					if (ContentsFlag.TryGetValue(hit, FieldName.ArchivedDateTimeUtc, out received))
					{
						long messageId;
						if (long.TryParse(hit.Get(FieldName.MessageId), out messageId))
						{
							// If several markers exist for one id, the later hit overwrites the
							// earlier one.
							map[messageId] = DateTools.StringToDate(received);
						}
					}
					else
					{
						DebugLog.LogWhenEnabled("Could not determine 'received' date for message #" + hit.Get(FieldName.MessageId) + ", falling back to DB.");
					}
				}
				catch
				{
					// This catch handles a date string that StringToDate cannot parse. The message
					// is only logged and left out of the map, so the loop goes on.
					DebugLog.LogWhenEnabled("Could not determine 'received' date for message #" + hit.Get(FieldName.MessageId) + ": '" + hit.Get(FieldName.ArchivedDateTimeUtc) + "', falling back to DB.");
				}
			}
		}


		public override void GetSearchResult(IndexSearcher indexSearcher, MessageSearchCriteria criteria, SearchResult searchResult, bool skipCountAndSizeQueries, bool evaluateReceivedDate, int repositoryNumber, long? filterMessageId = null)
		{
			// Any evaluated-date filter needs archived dates, so such a filter forces the date
			// lookup on even if the caller turned it off.
			if (criteria.FilterEvaluatedDateRangeBy != MessageSearchCriteria.DateRangeEnum.None) {
				evaluateReceivedDate = true;
			}

			Dictionary<long, DateTime> receivedUtcDateMap = new Dictionary<long, DateTime>();
			if (evaluateReceivedDate)
			{
				FillReceivedDateMap(indexSearcher, receivedUtcDateMap, filterMessageId);
			}

			try
			{
				List<string> queryHighlightTerms = new List<string>();
				Query luceneQuery = CreateLuceneQuery(criteria, queryHighlightTerms);

				// Adds the message id as a second MUST clause, so only hits for that one message
				// remain.
				if (filterMessageId != null)
				{
					BooleanQuery wrapperQuery = new BooleanQuery();
					wrapperQuery.Add(luceneQuery, BooleanClause.Occur.MUST);
					wrapperQuery.Add(new TermQuery(new Term(FieldName.MessageId, filterMessageId.Value.ToString())), BooleanClause.Occur.MUST);
					luceneQuery = wrapperQuery;
				}

				Hits hits = indexSearcher.Search(luceneQuery);
				int hitCount = hits.Length();
				for (int i = 0; i < hitCount; i++)
				{
					Document doc = hits.Doc(i);

					// Filter hits from the index of invalid Lucene documents.
					if (!ContentsFlag.IsIndexed(doc))
					{
						continue;
					}

					// long.Parse throws when MessageId is missing or not numeric. The exception
					// leaves the method after the finally block clears the map.
					long messageId = long.Parse(doc.Get(FieldName.MessageId));
					DateTime receivedUtc = DateTools.StringToDate(doc.Get(FieldName.TimestampUtc));

					// Checks the TimestampUtc range again in code, beside the index range query. A
					// bound left at default(DateTime) counts as open. For example, with only an
					// end of 2020-01-31, every earlier timestamp passes.
					if (criteria.FilterDateRangeBy == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc)
					{
						if (criteria.StartDateUtc != default(DateTime) && receivedUtc < criteria.StartDateUtc)
						{
							continue;
						}
						if (criteria.EndDateUtc != default(DateTime) && receivedUtc > criteria.EndDateUtc)
						{
							continue;
						}
					}

					DateTime? receivedDateFromDB = null;
					if (evaluateReceivedDate)
					{
						string receivedAsString;
						// Looks for the archived date in order: first in the hit itself, then in
						// the map built from marker documents. If neither has it, the whole search
						// fails rather than returning the hit without a date.
						if (ContentsFlag.TryGetValue(doc, FieldName.ArchivedDateTimeUtc, out receivedAsString))
						{
							receivedDateFromDB = DateTools.StringToDate(receivedAsString);
						}
						else if (receivedUtcDateMap.TryGetValue(messageId, out DateTime valueFromMap))
						{
							receivedDateFromDB = valueFromMap;
						}
						else
						{
							throw new Exception(
								$"Could not lookup received date from database for message #{messageId}.");
						}

						if (criteria.FilterEvaluatedDateRangeBy == MessageSearchCriteria.DateRangeEnum.EvaluatedUtc) {
							if (criteria.EvaluatedStartDateUtc != default(DateTime) && receivedDateFromDB < criteria.EvaluatedStartDateUtc)
							{
								continue;
							}

							if (criteria.EvaluatedEndDateUtc != default(DateTime) && receivedDateFromDB > criteria.EvaluatedEndDateUtc)
							{
								continue;
							}
						}
					}

					// Compares the stored Size value as a number. For example, with StartSize 1000
					// and EndSize 5000, a 7000-byte message is skipped, and with only EndSize set
					// there is no lower bound.
					if (criteria.StartSize.HasValue || criteria.EndSize.HasValue)
					{
						var messageSize = DataConvert.StringToInt64(doc.Get(FieldName.Size));
						if ((criteria.StartSize.HasValue && messageSize < criteria.StartSize.Value)
							|| (criteria.EndSize.HasValue && messageSize > criteria.EndSize.Value))
						{
							continue;
						}
					}

					var searchResultItem = new SearchResultItem();

					searchResultItem.RepositoryNumber = repositoryNumber;
					searchResultItem.MessageId = messageId;

					// Counting callers need only the id and repository number, so reading the
					// stored fields is skipped.
					if (!skipCountAndSizeQueries) // when counting skip getting the other data
					{
						searchResultItem.ReceivedDate = receivedUtc;
						searchResultItem.ArchivedDate = receivedDateFromDB;
						searchResultItem.MessageClass = MessageClass.FromString(doc.Get(FieldName.MessageClass));
						searchResultItem.Subject = doc.Get(FieldName.SubjectText);

						// the address shown depends on the message class: "To" for messages, "From" otherwise
						if (MessageClass.IsEqualOrSubclassOf(searchResultItem.MessageClass, MessageClass.Message))
						{
							searchResultItem.Address = doc.Get(FieldName.To);
						}
						else
						{
							searchResultItem.Address = doc.Get(FieldName.From);
						}
					}
					searchResult.Add(searchResultItem);
				}
			}
			finally
			{
				// The map is cleared on success and when an exception leaves the method.
				receivedUtcDateMap.Clear();
			}


		}

		/// <summary>
		/// Returns false for a null or empty SearchTerm without parsing it. Otherwise it returns
		/// true only if at least one parsed term has a non-null Field.
		/// </summary>
		internal static bool IsValidFullTextTerm(MessageSearchCriteria criteria)
		{
			if (string.IsNullOrEmpty(criteria.SearchTerm))
			{ 
				return false; 
			}

			TextualQuery textualQuery = TextualQuery.Parse(criteria.SearchTerm, _DefaultSearchFields);
			return textualQuery.Terms.Any(x => x.Field != null);
		}

		/// <summary>
		/// Combines every criterion into one top-level BooleanQuery. Included terms become MUST
		/// clauses and excluded terms become MUST_NOT clauses, so all criteria must hold together.
		/// </summary>
		private static Query CreateLuceneQuery(MessageSearchCriteria criteria, List<string> queryHighlightTerms)
		{
			BooleanQuery bq = new BooleanQuery();

			#region Search query

			if (criteria.SearchTerm != null)
			{
				foreach (TextualQueryTerm term in TextualQuery.Parse(criteria.SearchTerm, _DefaultSearchFields).Terms)
				{
					Query luceneQuery = null;
					if (term.Field != null)
					{
						// A term with its own field searches only that field. Terms without a
						// field are searched only when at least one scope flag (subject, e-mail,
						// body, attachments) is set, and are otherwise ignored.
						luceneQuery = CreateLuceneQuery(term);
					}
					else
					{
						if (criteria.Subject || criteria.EMail || criteria.MessageBody || criteria.Attachments || criteria.AttachmentsContent)
						{
							// Returns null only for empty text or an unknown term type, whatever
							// the field is. So this subject probe decides whether the term gives a
							// query for every field.
							if (CreateLuceneQuery(term, FieldName.SubjectText) != null)
							{
								BooleanQuery termQuery = new BooleanQuery();
								// At least one of the chosen fields must match. For example, with
								// EMail and Subject set, "smith" matches From, To, Cc, Bcc or the
								// subject.
								termQuery.SetMinimumNumberShouldMatch(1);

								if (criteria.EMail)
								{
									termQuery.Add(CreateLuceneQuery(term, FieldName.From), BooleanClause.Occur.SHOULD);
									termQuery.Add(CreateLuceneQuery(term, FieldName.To), BooleanClause.Occur.SHOULD);
									termQuery.Add(CreateLuceneQuery(term, FieldName.Cc), BooleanClause.Occur.SHOULD);
									termQuery.Add(CreateLuceneQuery(term, FieldName.Bcc), BooleanClause.Occur.SHOULD);
								}

								if (criteria.Subject)
								{
									termQuery.Add(CreateLuceneQuery(term, FieldName.SubjectText), BooleanClause.Occur.SHOULD);
								}

								if (criteria.Attachments)
								{
									termQuery.Add(CreateLuceneQuery(term, FieldName.FileNames), BooleanClause.Occur.SHOULD);
									queryHighlightTerms.Add(term.Text);
								}

								if (criteria.MessageBody)
								{
									termQuery.Add(CreateLuceneQuery(term, FieldName.BodyText), BooleanClause.Occur.SHOULD);
								}

								if (criteria.AttachmentsContent)
								{
									termQuery.Add(CreateLuceneQuery(term, FieldName.IndexedAttachment), BooleanClause.Occur.SHOULD);
								}

								luceneQuery = termQuery;
							}
						}
					}

					if (luceneQuery != null)
					{
						bq.Add(luceneQuery, term.Exclude ? BooleanClause.Occur.MUST_NOT : BooleanClause.Occur.MUST);
					}
				}
			}

			#endregion
			#region From query

			if (criteria.FromQuery != null)
			{
				foreach (TextualQueryTerm term in TextualQuery.Parse(criteria.FromQuery, new string[] { FieldName.From }).Terms)
				{
					// Every From term searches the From field, even when it names a field of its
					// own.
					Query luceneQuery = CreateLuceneQuery(term, FieldName.From);
					if (luceneQuery != null)
					{
						if (term.Exclude)
						{
							bq.Add(luceneQuery, BooleanClause.Occur.MUST_NOT);
						}
						else
						{
							bq.Add(luceneQuery, BooleanClause.Occur.MUST);
						}
					}
				}
			}

			#endregion
			#region To query

			if (criteria.ToQuery != null)
			{
				foreach (TextualQueryTerm term in TextualQuery.Parse(criteria.ToQuery, new string[] { FieldName.To, FieldName.Cc, FieldName.Bcc }).Terms)
				{
					if (term.Field != null)
					{
						Query luceneQuery = CreateLuceneQuery(term);
						if (luceneQuery != null)
						{
							if (term.Exclude)
							{
								bq.Add(luceneQuery, BooleanClause.Occur.MUST_NOT);
							}
							else
							{
								bq.Add(luceneQuery, BooleanClause.Occur.MUST);
							}
						}
					}
					else
					{
						// Terms without a field search To, Cc and Bcc together, and at least one
						// of the three must match. An excluded term removes messages where it
						// appears in any of them.
						Query luceneQuery = CreateLuceneQuery(term, FieldName.To);
						if (luceneQuery != null)
						{
							BooleanQuery termQuery = new BooleanQuery();
							termQuery.SetMinimumNumberShouldMatch(1);
							termQuery.Add(luceneQuery, BooleanClause.Occur.SHOULD);
							termQuery.Add(CreateLuceneQuery(term, FieldName.Cc), BooleanClause.Occur.SHOULD);
							termQuery.Add(CreateLuceneQuery(term, FieldName.Bcc), BooleanClause.Occur.SHOULD);

							if (term.Exclude)
							{
								bq.Add(termQuery, BooleanClause.Occur.MUST_NOT);
							}
							else
							{
								bq.Add(termQuery, BooleanClause.Occur.MUST);
							}
						}
					}
				}
			}

			#endregion
			#region Date range

			if (criteria.FilterDateRangeBy != MessageSearchCriteria.DateRangeEnum.None)
			{
				// Both ends are inclusive and work on the TimestampUtc strings written by
				// AddDocument. GetSearchResult checks the same range again on each hit.
				ConstantScoreRangeQuery rangeQuery = new ConstantScoreRangeQuery(
					FieldName.TimestampUtc,
					DateTools.GetDateString(criteria.StartDateUtc),
					DateTools.GetDateString(criteria.EndDateUtc),
					true, true);
				bq.Add(rangeQuery, BooleanClause.Occur.MUST);
			}

			#endregion
			#region Has attachments

			if (criteria.HasAttachments.HasValue)
			{
				// Matches documents that carry any FileNames term, which AddDocument writes only
				// when the message has attachments.
				Query termQuery = new ConstantScoreRangeQuery(FieldName.FileNames, null, null, true, true);
				if (criteria.HasAttachments.Value)
				{
					bq.Add(termQuery, BooleanClause.Occur.MUST);
				}
				else
				{
					bq.Add(termQuery, BooleanClause.Occur.MUST_NOT);
				}
			}

			#endregion
			#region Priority

			// The High and Low ranges are open at one end (null). Normal must match
			// PriorityRange._NormalPriority exactly, as an untokenized term.
			if (criteria.Priority != MessageSearchCriteria.PriorityEnum.None)
			{
				Query luceneQuery = null;
				switch (criteria.Priority)
				{
					case MessageSearchCriteria.PriorityEnum.High:
						luceneQuery = new ConstantScoreRangeQuery(FieldName.Priority, null, PriorityRange._NormalPriorityBelowUpperLimit, true, true);
						break;
					case MessageSearchCriteria.PriorityEnum.Normal:
						luceneQuery = new TermQuery(new Term(FieldName.Priority, PriorityRange._NormalPriority));
						break;
					case MessageSearchCriteria.PriorityEnum.Low:
						luceneQuery = new ConstantScoreRangeQuery(FieldName.Priority, PriorityRange._NormalPriorityAboveLowerLimit, null, true, true);
						break;
				}

				if (luceneQuery != null)
				{
					bq.Add(luceneQuery, BooleanClause.Occur.MUST);
				}
			}

			#endregion
			#region Size restriction

			if (criteria.StartSize != null || criteria.EndSize != null)
			{
				bq.Add(DataConvert.CreateSizeRangeQuery(criteria.StartSize, criteria.EndSize), BooleanClause.Occur.MUST);
			}

			#endregion
			#region Exactly-nothing-fallback

			// Runs when no clause can select documents: either there are no clauses at all or
			// every clause is MUST_NOT. For example, "-spam" alone would match nothing, so
			// MatchAllDocs is added and the exclusion is taken from the whole index. Empty
			// criteria then return everything.
			bool isOnlyExclude = true;
			foreach (BooleanClause c in bq.GetClauses())
			{
				if (c.GetOccur() != BooleanClause.Occur.MUST_NOT)
				{
					isOnlyExclude = false;
					break;
				}
			}
			if (isOnlyExclude)
			{
				bq.Add(new MatchAllDocsQuery(), BooleanClause.Occur.MUST);
			}

			#endregion
			return bq;
		}

		/// <summary>
		/// Searches the term's own field. Throws ArgumentNullException when term.Field is null, so
		/// callers check Field first.
		/// </summary>
		private static Query CreateLuceneQuery(TextualQueryTerm term)
		{
			return CreateLuceneQuery(term, term.Field);
		}

		private static Query CreateLuceneQuery(TextualQueryTerm term, string fieldName)
		{
			if (fieldName == null)
			{
				throw new ArgumentNullException(nameof(fieldName));
			}

			// Returns null for empty text, and callers leave out null queries.
			string text = term.Text;
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}

			// Term, prefix, wildcard and phrase queries skip any analyzer, so the text is
			// lowercased here. Matching therefore depends on the indexed tokens being lowercase
			// too.
			text = text.ToLowerInvariant();
			bool containsWildcard = term.Text.Contains("*");

			switch (term.Type)
			{
				case TextualQueryTermType.SingleTerm:
					if (containsWildcard == true)
					{
						return new WildcardQuery(new Term(fieldName, text));
					}
					else
					{
						return new TermQuery(new Term(fieldName, text));
					}
				// "Rep" becomes PrefixQuery "rep". "re*p" already holds a wildcard, so it becomes
				// WildcardQuery "re*p*" instead.
				case TextualQueryTermType.SingleTermStartsWith:
					if (containsWildcard == true)
					{
						return new WildcardQuery(new Term(fieldName, text + "*"));
					}
					else
					{
						return new PrefixQuery(new Term(fieldName, text));
					}
				case TextualQueryTermType.SingleTermEndsWith:
					return new WildcardQuery(new Term(fieldName, "*" + text));
				case TextualQueryTermType.SingleTermContains:
					return new WildcardQuery(new Term(fieldName, "*" + text + "*"));
				// Splits on single spaces and drops empty pieces, so "Quarterly  report" becomes
				// the two-term phrase "quarterly report".
				case TextualQueryTermType.Phrase:
					PhraseQuery phraseQuery = new PhraseQuery();
					string[] elements = text.Split(new char[] { ' ' });
					for (int i = 0; i < elements.Length; i++)
					{
						string el = elements[i].Trim();
						if (el == string.Empty)
							continue;
						phraseQuery.Add(new Term(fieldName, el));
					}
					return phraseQuery;
				default:
					return null;
			}
		}

		/// <summary>
		/// Finds the first Indexed content document for the message. Along the way it takes the
		/// archived date from the first hit, of either kind, whose date it can read. It returns
		/// null when there are no hits and throws when there are hits but none is Indexed.
		/// </summary>
		public override Document GetAttachmentDocument(IndexReader liveIndexReader, MessageAttachmentId id, out DateTime? receivedUtc)
		{
			if (liveIndexReader == null) throw new ArgumentNullException("indexReader");
			if (id == null) throw new ArgumentNullException("id");

			receivedUtc = null;
			Document result = null;
			IndexSearcher indexSearcher = new IndexSearcher(liveIndexReader);
			try
			{
				BooleanQuery bq = new BooleanQuery();
				Term messageIdTerm = new Term(FieldName.MessageId, id.MessageId.ToString());
				bq.Add(new TermQuery(messageIdTerm), BooleanClause.Occur.MUST);

				Hits hits = indexSearcher.Search(bq);
				if (hits == null)
				{
					return null;
				}

				int numHits = hits.Length();
				if (numHits == 0)
				{
					return null;
				}

				Document preliminaryResult = null;
				for (int i = 0; i < numHits; i++)
				{
					Document doc = hits.Doc(i);
					string receivedUtcString;
					// A date that cannot be parsed is skipped, and a later hit may still supply
					// one.
					if (!receivedUtc.HasValue && ContentsFlag.TryGetValue(doc, FieldName.ArchivedDateTimeUtc, out receivedUtcString))
					{
						try
						{
							receivedUtc = DateTools.StringToDate(receivedUtcString);
						}
						catch
						{
							// ignore this entry
						}
					}

					if (ContentsFlag.IsIndexed(doc))
					{
						if (preliminaryResult == null)
						{
							preliminaryResult = doc;
						}
					}
				}
				if (preliminaryResult == null)
				{
					throw new Exception(string.Format("Unable to find index document for message #{0}/{1}.", id.RepositoryNumber, id.MessageId));
				}

				result = preliminaryResult;
			}
			finally
			{
				// The searcher built here is closed on every path, including the early returns and
				// the throw.
				indexSearcher.Close();
			}

			return result;
		}

		/// <summary>
		/// If the given document has no ArchivedDateTimeUtc, adds a separate marker document with
		/// the message id, the NotIndexed flag and the archived date, and returns true. Otherwise
		/// it adds nothing and returns false. The given document is never changed. Search and
		/// HasContentsIndexed ignore the marker, but it supplies dates to FillReceivedDateMap and
		/// GetAttachmentDocument.
		/// </summary>
		public override bool UpdateIndexDocumentToMarkContentsFlagAsIndexed(IndexWriter indexWriter, MessageAttachmentId id, Document document)
		{
			if (indexWriter == null)
				throw new ArgumentNullException("indexWriter");
			if (id == null)
				throw new ArgumentNullException("id");
			if (document == null)
				throw new ArgumentNullException("document");

			// check if the document already has an archived date
			bool result = false;
			if (!ContentsFlag.HasField(document, FieldName.ArchivedDateTimeUtc))
			{
				Document doc = new Document();
				AddField(doc, FieldName.MessageId, id.MessageId.ToString(), true, Field.Index.UN_TOKENIZED);
				AddField(doc, FieldName.ContentsFlag, ContentsFlag.ToString(ContentsFlag.NotIndexed), true, Field.Index.UN_TOKENIZED);
				AddField(doc, FieldName.ArchivedDateTimeUtc, DateTools.ToString(id.ArchivedDateTimeUTC), true, Field.Index.TOKENIZED);
				indexWriter.AddDocument(doc);
				result = true;
			}
			return result;
		}
	}
}
