/*
 * Abstract base for a message search index stored in one folder of a file group, shared by the
 * Storage engine's concrete index types. The constructor records the index's identity and builds
 * one Lucene per-field analyzer, which derived classes reach through the protected Analyzer
 * property. Everything that touches the index itself is left to the derived classes: reading,
 * committing, searching, resetting, closing handles and gap checks. The base Dispose only
 * suppresses finalization, so releasing index resources is up to derived overrides.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRioBackup.Common;

namespace RalviRio.Storage
{
	/// <summary>
	/// This class provides the minimum API calls from the Storage engine to write and read from a search index
	/// </summary>
	public abstract class SearchIndex : IDisposable
	{
		/// <summary>
		/// Protected so derived classes can read it directly; in this class it is set only by the
		/// constructor.
		/// </summary>
		protected int searchIndexID;
		/// <summary>
		/// Folder holding this index's files, exposed read-only through Folder.
		/// </summary>
		private readonly string indexFolder;
		/// <summary>
		/// Also backs Gid, which returns this group's FileGroupID unless a derived class overrides
		/// Gid.
		/// </summary>
		protected FileGroup fileGroup;

		/// <summary>
		/// One wrapper, built once per instance, that chooses an analyzer by field name.
		/// </summary>
		private Lucene.Net.Analysis.Analyzer analyzer;

		/// <summary>
		/// Implementation should create an appropriate reader depending on the type of search index.
		/// </summary>
		/// <param name="dummyArgument">Dummy argument to avoid method ambiguity with another overloaded method.</param>
		/// <returns>An appropriate reader depending on the type of the search index.</returns>
		protected abstract SearchIndexReaderBase GetSearchIndexReader(int dummyArgument);

		/// <summary>
		/// Implementation should close all handles to the search index, but not dispose of this object.
		/// This releases Storage engine resources so that the search index can actually be backed up.
		/// After calling CloseHandles this object should not be used for a while.
		/// </summary>
		public abstract void CloseHandles();

		/// <summary>
		/// Implementation should reset the search index, wiping all search index contents.
		/// This does not have to release the file handles (see CloseHandles).
		/// </summary>
		public abstract void ResetIndex();

		/// <summary>
		/// Implementation should commit changes after at most the number of milliseconds specifed.
		/// If maxMillisecondsSinceLastCommit is 0 then the index can be commited without wait time.
		/// </summary>
		public abstract void Commit(long maxMillisecondsSinceLastCommit);

		/// <summary>
		/// Implementation should return true if there are pending changes ready to commit.
		/// </summary>
		public abstract bool HasPendingChangesToCommit();

		/// <summary>
		/// Implementation should add all specified archived messages to the search index.
		/// </summary>
		public abstract void AddArchivedMessageToIndex(MessageIndexInfo messageIndexInfo, MessageArchiveInfo messageArchiveInfo);

		/// <summary>
		/// Implementation should execute a search.
		/// </summary>
		/// <param name="searchCriteria">The search criteria.</param>
		/// <param name="storage">The storage fetch the messages from.</param>
		/// <param name="prioritizeSpeedOverCompleteness">The search is stopped as soon as minMatches is reached.</param>
		/// <param name="sortResultByArchiveDate">Sort the search results by archive date otherwise use searchrelevance does not sort the search results by dates - this may be much cheaper in large volume scenarios.</param>
		/// <param name="maxMatches">MaxMatches to stop search after.</param>
		/// <param name="modifiedSince">Search for messages whose dates are greater or equal to this date.</param>
		public abstract void Search(MessageSearchCriteria searchCriteria, IMessageStorage storage, bool prioritizeSpeedOverCompleteness, bool sortResultByArchiveDate, int maxMatches, long? modifiedSince = null);

		/// <summary>
		/// Checks whether an archive exists.
		/// </summary>
		/// <param name="archiveId">The id of the archive.</param>
		/// <returns>True if the archive exists, false otherwise.</returns>
		public abstract bool ArchiveExists(long archiveId);

		/// <summary>
		/// Check that all archives exists.
		/// </summary>
		/// <param name="archives">The list of archives to check.</param>
		/// <returns>True if the check completed, false otherwise.</returns>
		public abstract bool ExistsArchives(List<MailArchive> archives);

		/// <summary>
		/// Perform an index leak check.
		/// </summary>
		/// <param name="verificationInfo">The verification information.</param>
		public abstract void IndexCheckForGaps(ApiIndexVerificationInfo verificationInfo);

		/// <summary>
		/// Perform an index leak check.
		/// </summary>
		/// <param name="indexPrefix">An index prefix to avoid name clashes in IndexUnprotect.</param>
		public abstract void IndexCheckForGaps(string indexPrefix);

		public SearchIndex(FileGroup fileGroup, int searchIndexID, string folder)
		{
			this.searchIndexID = searchIndexID;
			this.indexFolder = folder;
			this.fileGroup = fileGroup;

			// Runs before any derived constructor body, so derived classes can rely on Analyzer
			// already being set.
			this.analyzer = GetMessageAnalyzer();
		}

		public FileGroup FileGroup
		{
			get
			{
				return fileGroup;
			}
		}

		#region IDisposable implementation
		public virtual void Dispose()
		{
			System.GC.SuppressFinalize(this);
		}
		#endregion IDisposable implementation

		public int SearchIndexID { get { return this.searchIndexID; } }
		public string Folder { get { return this.indexFolder; } }
		public virtual int Gid { get { return fileGroup.FileGroupID; } }

		protected Lucene.Net.Analysis.Analyzer Analyzer
		{
			get
			{
				return this.analyzer;
			}
			private set
			{
				this.analyzer = value;
			}
		}

		#region Private methods
		/// <summary>
		/// Any field without its own entry below falls back to the RalviRioAnalyzer passed to the
		/// wrapper.
		/// </summary>
		private static Lucene.Net.Analysis.Analyzer GetMessageAnalyzer()
		{
			Lucene.Net.Analysis.PerFieldAnalyzerWrapper analyzer = new Lucene.Net.Analysis.PerFieldAnalyzerWrapper(new RalviRio.Lucene.RalviRioAnalyzer());
			// Sender and recipient address fields use RalviRioKeywordAnalyzer instead of the
			// default analyzer.
			analyzer.AddAnalyzer(Lucene.Net.Documents.FieldNames.FROM_ADDRESS_VALUE.GetStringValue(), new RalviRio.Lucene.RalviRioKeywordAnalyzer());
			analyzer.AddAnalyzer(Lucene.Net.Documents.FieldNames.TO_ADDRESS_VALUE.GetStringValue(), new RalviRio.Lucene.RalviRioKeywordAnalyzer());
			// Both message ID fields, with and without header, use
			// RalviRioExactStringMatchAnalyzer.
			analyzer.AddAnalyzer(Lucene.Net.Documents.FieldNames.MESSAGE_ID_WITH_HEADER.GetStringValue(), new RalviRio.Lucene.RalviRioExactStringMatchAnalyzer());
			analyzer.AddAnalyzer(Lucene.Net.Documents.FieldNames.MESSAGE_ID_WITHOUT_HEADER.GetStringValue(), new RalviRio.Lucene.RalviRioExactStringMatchAnalyzer());
			// The subject full-text field gets its own RalviRioSubjectAnalyzer.
			analyzer.AddAnalyzer(Lucene.Net.Documents.FieldNames.SUBJECT_FT.GetStringValue(), new RalviRio.Lucene.RalviRioSubjectAnalyzer());
			return analyzer;
		}
		#endregion Private methods
	}
}
