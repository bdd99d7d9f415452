using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Mime;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Storage;

/// <summary>
/// The base class for all file group implementations.
/// Provides all message archiving and management capabilities.
/// </summary>
internal abstract class FileGroup2 : IDisposable
{
	/// <summary>
	/// Registry shared by every file group, keyed by the type identifier passed to Register. Each
	/// entry holds the single IArchiveStorage instance created at registration, and that same
	/// instance serves every later Create, GetFileGroup, Recover, CheckConnectivity and
	/// ListOfKnownDatabases call for that type. A properties.Type that was never registered makes
	/// those methods throw InvalidOperationException.
	/// </summary>
	private static Dictionary<string, IArchiveStorage> groupTypes = new Dictionary<string, IArchiveStorage>();

	private IInstanceInfo _host;
	private int _fileGroupID;
	private string _name;
	private string _databasePath;
	private string _contentPath;
	private string _indexPath;
	private bool _isCurrent;
	private bool _isReadOnly;
	/// <summary>
	/// Stays null after construction; it is protected so that derived classes can assign it, and it
	/// is exposed through EncryptionKey.
	/// </summary>
	protected string _fileGroupEncryptionKey;
	/// <summary>
	/// Exposed through Identity; like the key, the constructor does not assign it.
	/// </summary>
	protected string _fileGroupIdentity;
	private bool _disposed;

	/// <summary>
	/// Blob store for MIME headers and bodies. Every stored item is addressed by a container number
	/// and an entry position, which the MimeEntity rows keep in HeaderContainer/HeaderEntry and
	/// ContentContainer/ContentEntry. Dispose(bool) disposes it and sets it to null.
	/// </summary>
	protected IContainerStore _contentStorage;
	/// <summary>
	/// Maps folder paths to numeric folder IDs and back. FolderManagerInitialize creates or
	/// re-initialises it, and it has to exist before any folder or message method runs, because
	/// those methods dereference it without a null check.
	/// </summary>
	protected FileGroupFolderManager _folderManager;
	/// <summary>
	/// Holds the open search indexes, one per root folder, reachable by root folder name or by
	/// search index ID through its indexer. Enumeration, OpenAll, CloseAll and Add are done inside
	/// lock (_searchIndexesLock).
	/// </summary>
	protected FileGroupSearchIndexManager _searchIndexManager;
	/// <summary>
	/// When true, content lives in an external database: InternalCompactContent then compacts with
	/// no keep map, and RecreateRecoveryRecords refuses to run.
	/// </summary>
	protected bool _useDatabaseForContent;
	
	/// <summary>
	/// Declared volatile so that LockFreeGetServiceStatus can read the upgrade flag without taking
	/// any lock; it is written through the NeedsUpgrade setter.
	/// </summary>
	private volatile bool _lockFreeUpgradeNeeded;
	/// <summary>
	/// SearchIndexSetNeedsRebuild sets this to true before it touches the database. IndexList
	/// recomputes it from the SearchIndex rows, and that is the only place here that can set it
	/// back to false.
	/// </summary>
	protected volatile bool _lockFreeIxRebuildRequired;
	protected RecoveryRecordStore _recoveryRecordStore;

	/// <summary>
	/// Cached Mail row count. Every access goes through Interlocked (Read, Exchange, Add,
	/// Decrement), so 64-bit updates from concurrent archive and delete calls are not torn.
	/// MessageArchive adds the number of jobs after commit, and MessageDelete subtracts one when
	/// the derived delete asks for it.
	/// </summary>
	private long _statisticsNumberOfMessages;

	/// <summary>
	/// Monitor object that guards the search index manager and SearchIndex table updates. The C#
	/// lock is re-entrant, so methods already holding it (IndexRebuild_CreateNew_Exclusive,
	/// IndexList) can call OpenSearchIndexes, SearchIndexNeeded and SearchIndexSetNeedsRebuild,
	/// which take it again on the same thread.
	/// </summary>
	protected object _searchIndexesLock;

	/// <summary>
	/// Content smaller than this is stored uncompressed. The same value also sets the length of the
	/// per-container BitArray that InternalCompactContent requests from GetKeepEntries, so every
	/// entry position recorded in the database must stay below 1024 for content compaction to work.
	/// </summary>
	private const int CompressMinSize = 1024; // = 1 kB
	/// <summary>
	/// Content larger than 100 MB (104,857,600 bytes) is also stored uncompressed.
	/// </summary>
	private const int CompressMaxSize = 100 * 1024 * 1024; // = 100 MB

	public FileGroup2(IInstanceInfo host, int fileGroupID, string name, string databasePath, string contentPath, string indexPath, bool isCurrent, bool isReadOnly)
	{
		// The constructor only records identity, paths and mode flags. Content storage, folder
		// manager, search index manager and recovery record store are left for derived classes to
		// set up.
		_host = host;
		_fileGroupID = fileGroupID;
		_name = name;
		_databasePath = databasePath;
		_contentPath = contentPath;
		_indexPath = indexPath;
		_isCurrent = isCurrent;
		_isReadOnly = isReadOnly;
		_searchIndexesLock = new object();
		_disposed = false;
	}

	/// <summary>
	/// Registers a new file group type and an implementation.
	/// </summary>
	/// <param name="groupTypeIdentifier">A unique string with the name of the file group type.</param>
	public static void Register<T>(string groupTypeIdentifier) where T : class, IArchiveStorage, new()
	{
		// An empty string is rejected with ArgumentNullException, just like null.
		if (string.IsNullOrEmpty(groupTypeIdentifier))
		{
			throw new ArgumentNullException(nameof(groupTypeIdentifier));
		}

		// Registration is idempotent per type. A second call with the same identifier and the same
		// T returns without creating another instance, while the same identifier with a different
		// T throws. For example, Register<A>("x") twice keeps the first A instance, and a later
		// Register<B>("x") fails.
		if (groupTypes.ContainsKey(groupTypeIdentifier))
		{
			// allow multiple calls but enforce the same type
			if (!(groupTypes[groupTypeIdentifier] is T))
			{
				throw new InvalidOperationException("File group already registered with different information.");
			}

			return;
		}

		groupTypes.Add(groupTypeIdentifier, new T());
	}

	/// <summary>
	/// Create a new instance of the file system.
	/// </summary>
	/// <param name="host">The RalviRio host object.</param>
	/// <param name="basePath">Path where the new file group should be created.
	/// Path must already exist.</param>
	/// <param name="properties">Information about the file system to be created.</param>
	internal static void Create(IInstanceInfo host, string basePath, FileGroupProperties properties)
	{
		// Every failure, including the argument checks, is logged and rethrown as a plain
		// Exception. Its message embeds the formatted original and its InnerException is the
		// original, so callers see one exception type whatever the cause.
		try
		{
			Logger.Info("Creating file group ...");

			if (host == null)
			{
				throw new ArgumentNullException(nameof(host));
			}

			if (string.IsNullOrEmpty(basePath))
			{
				throw new ArgumentNullException(nameof(basePath));
			}

			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}

			var type = properties.Type;

			if (!groupTypes.ContainsKey(type))
			{
				throw new InvalidOperationException("Unknown/unregistered file group " + type);
			}

			// The implementation receives the result of CloneWithResolvedPathesTo(basePath) rather
			// than the caller's properties object.
			groupTypes[type].Create(host, properties.CloneWithResolvedPathesTo(basePath));

			Logger.Info("File group created successfully.");
		}
		catch (Exception ex)
		{
			Logger.Exception("FileGroup.Create", ex);
			ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);

			throw new Exception(SR.FileGroupCreateFailed(ExceptionFormatter.Format(ex)), ex);
		}
	}

	/// <summary>
	/// Open and return a file group.
	/// </summary>
	/// <param name="host">The RalviRio host object.</param>
	/// <param name="fileGroupID">File group ID number.</param>
	/// <param name="name">File group name.</param>
	/// <param name="isCurrent">Is the file group defined as the current one.</param>
	/// <param name="isReadOnly">Should the file group be opened as read-only.</param>
	/// <param name="properties">Information about the file group to be opened.</param>
	/// <returns>Returns an initialized file group object.</returns>
	internal static FileGroup2 GetFileGroup(IInstanceInfo host, int fileGroupID, string name, bool isCurrent, bool isReadOnly, FileGroupProperties properties)
	{
		// Uses the same log-and-wrap pattern as Create. The wrapping message also carries the file
		// group name, so the name is reported even when the failure happened inside the
		// implementation.
		try
		{
			if (host == null)
			{
				throw new ArgumentNullException(nameof(host));
			}

			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}

			Logger.Info("Opening file group $ as '$' (IsCurrent=$, IsReadOnly=$)...", fileGroupID, name, isCurrent, isReadOnly);

			var type = properties.Type;

			if (!groupTypes.ContainsKey(type))
			{
				throw new InvalidOperationException("Unknown/unregistered file group " + type);
			}

			// The returned object is whatever FileGroup2 subclass the registered implementation
			// builds; this method adds only validation, logging and wrapping.
			var result = groupTypes[type].Get(host, fileGroupID, name, isCurrent, isReadOnly,
				properties);

			Logger.Info("File group has been opened successfully.");

			return result;
		}
		catch (Exception ex)
		{
			Logger.Exception("FileGroup.GetFileGroup", ex);
			ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);

			throw new Exception(SR.FileGroupOpenFailed(name, ExceptionFormatter.Format(ex)), ex);
		}
	}

	/// <summary>
	/// Check if an existing archive is reachable/accessible at all (i.e. host name, port number,
	/// and/or logon credentials are OK).
	/// Will do nothing if successful and throw an exception if not.
	/// </summary>
	internal static void CheckConnectivity(FileGroupProperties properties)
	{
		// Unlike Create and GetFileGroup, a null argument or an unknown type throws directly
		// without logging or wrapping. A failed connectivity check is logged and rethrown
		// unchanged, so the caller gets the implementation's own exception.
		if (properties == null)
		{
			throw new ArgumentNullException(nameof(properties));
		}

		var type = properties.Type;

		if (!groupTypes.ContainsKey(type))
		{
			throw new InvalidOperationException("Unknown/unregistered file group " + type);
		}

		var groupType = groupTypes[type];

		try
		{
			groupType.CheckConnectivity(properties);
			Logger.Info("File group connectivity check successful.");
		}
		catch (Exception)
		{
			Logger.Info("File group connectivity check unsuccessful.");
			throw;
		}
	}

	/// <summary>
	/// Return all file group name references known by the database.
	/// </summary>
	internal static string[] ListOfKnownDatabases(FileGroupProperties properties)
	{
		// Pure delegation after the same type lookup; the result comes entirely from the
		// registered implementation.
		if (properties == null)
		{
			throw new ArgumentNullException(nameof(properties));
		}

		var type = properties.Type;

		if (!groupTypes.ContainsKey(type))
		{
			throw new InvalidOperationException("Unknown/unregistered file group " + type);
		}

		var groupType = groupTypes[type];
		return groupType.ListOfKnownDatabases(properties);
	}

	/// <summary>
	/// Recover database from the content and index.
	/// </summary>
	/// <param name="host">The RalviRio host object.</param>
	/// <param name="basePath">Path where the recovered file group should be created.
	/// Path must already exist.</param>
	/// <param name="properties">The properties of the file group to be recovered.</param>
	/// <param name="encryptionKey">Encryption key 'un crypted' but Base64 encoded.</param>
	internal static void Recover(IInstanceInfo host, string basePath, FileGroupProperties properties, string encryptionKey, RecoveryProperties recoveryProperties, bool recoverDeletedMessages, out List<string> filesWithError, out List<long> mailsWithError, out long recoveredMailsCount, out List<string> archivesWithoutIndex)
	{
		// Every out value is produced by the registered implementation's Recover. If anything
		// throws, the method leaves through the wrapping catch instead of returning, so the out
		// values must not be read after a failure.
		try
		{
			if (host == null)
			{
				throw new ArgumentNullException(nameof(host));
			}

			if (string.IsNullOrEmpty(basePath))
			{
				throw new ArgumentNullException(nameof(basePath));
			}

			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}

			var type = properties.Type;

			if (!groupTypes.ContainsKey(type))
			{
				throw new InvalidOperationException("Unknown/unregistered file group " + type);
			}

			groupTypes[type].Recover(host, properties.CloneWithResolvedPathesTo(basePath), encryptionKey, recoveryProperties, recoverDeletedMessages, out filesWithError, out mailsWithError, out recoveredMailsCount, out archivesWithoutIndex);
		}
		catch (Exception ex)
		{
			Logger.Exception("FileGroup.Recover", ex);
			ExceptionFormatter.PreserveStackTraceBeforeRethrow(ex);

			throw new Exception(SR.FileGroupRecoverFailed(ExceptionFormatter.Format(ex)), ex);
		}
	}

	public long StatisticsNumberOfMessages
	{
		// Interlocked.Read makes the 64-bit read atomic even where plain long reads could be
		// split.
		get { return Interlocked.Read(ref _statisticsNumberOfMessages); }
		protected set { Interlocked.Exchange(ref _statisticsNumberOfMessages, value); }
	}

	public void RefreshStatistics(bool writeImmediately)
	{
		// Recounts the Mail rows first, then optionally persists the fresh count through the
		// derived WriteStatistics.
		this.RefreshStatistics();

		if (writeImmediately)
		{
			this.WriteStatistics();
		}
	}

	protected void RefreshStatistics()
	{
		// Counts Mail rows in a read transaction and stores the result through the Interlocked
		// setter, replacing any running total kept by MessageArchive and MessageDelete.
		Logger.Info("Refreshing statistics of file group $...", this.FileGroupID);

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT COUNT(*) FROM Mail";

			StatisticsNumberOfMessages = Convert.ToInt32(command.ExecuteScalar());

			tx.Commit();
		}

		Logger.Info("Statistics refreshed successfully.");
	}

	protected void InitializeStatistics()
	{
		// If a persisted count exists, it is used as the starting value and InvalidateStatistics
		// is called on the derived class. Otherwise the count is taken from the database. Dispose
		// later writes the running value back through WriteStatistics.
		var stat = this.GetStatistics();

		if (stat.HasValue)
		{
			StatisticsNumberOfMessages = stat.Value;
			InvalidateStatistics();
		}
		else
		{
			this.RefreshStatistics();
		}
	}

	/// <summary>
	/// Together with InvalidateStatistics and WriteStatistics, this is the derived class's
	/// persistence for the cached message count; null means no stored value, which makes
	/// InitializeStatistics count the rows instead.
	/// </summary>
	protected abstract long? GetStatistics();

	protected abstract void InvalidateStatistics();

	protected abstract void WriteStatistics();

	public abstract long GetStatisticsSize();

	public abstract void GetStatisticsSizeEx(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes);

	public abstract bool WriteRecoveryRecords { get; protected set; }

	public abstract long FolderManager_InsertFolder(DatabaseTransaction tx, string folder);

	public abstract long FolderManager_InsertFolderCmb(DatabaseTransaction tx, long fromFolderID, long toFolderID, int folderCount, byte[] folders);

	protected abstract SearchIndexBase CreateSearchIndex(string folder, int? createWithSearchIndexID);

	/// <summary>
	/// The write flag selects a read-only or writable transaction. Callers in this class dispose
	/// the transaction via using, and most commit even read-only ones before disposing.
	/// </summary>
	public abstract DatabaseTransaction CreateTransaction(bool write);

	protected abstract bool IsSufficientSpaceAvailable(long neededSpace);

	protected abstract bool GetMimeEntityDataByHash(DatabaseTransaction tx, string hash, out long container, out int entry, out bool isDecoded);

	protected abstract long InternalWriteMailAndMimeEntity(DatabaseTransaction tx, long folderID, string messageID, string headerHash, DateTime dateUtc, DateTime arcDateUtc, MessageFlags messageFlags, long messageSize, EmailValidator mainMimeEntity, string displaySubject, string displayFromOrTo);

	protected abstract void InternalWriteMimeEntity(DatabaseTransaction tx, long mid, long? parentMimeEntityID, EmailValidator mimeEntity, int mimeEntityPosition);

	protected abstract bool MessageDelete(DatabaseTransaction tx, long mid);

	public abstract List<MessageInfo> MessageListForGetRequiredAction(string messageID, long? mid);

	protected abstract void MessageList(long folderID, bool complete, MessageInfoList result);

	protected abstract void MessageListImap(long folderID, List<ImapMessage> result);

	public abstract void MessageRetrieve(long mid, bool includeMimeEntity, MimeDetailLevel includeMimeEntityLevel, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity);

	protected abstract DbDataReader GetRecoveryRecordsForMids_PrepareMailReader(DbCommand command, long firstMid, long lastMid);

	protected abstract DbDataReader GetRecoveryRecordsForMids_PrepareMimeEntityReader(DbCommand command, long firstMid, long lastMid);

	protected abstract IEnumerable<MidFolderPair> InternalGetFolderIDsForMids(long[] midList);

	public abstract void InternalCompactDatabase(ProgressCallback2 callback);

	protected abstract List<SearchResultItem> MessageSearchViaDatabase(DatabaseTransaction tx, string folderIDs, DateTime? dateRangeFrom, DateTime? dateRangeTo, DateTime? archiveDateRangeFrom, DateTime? archiveDateRangeTo, long? sizeMin, long? sizeMax, SearchResult2 result, bool idsOnly);

	protected abstract void InternalCompatibilityCompleteDisplayFields(List<SearchResultItem> list);

	public abstract IEnumerable<string> CreateCommaLists(List<long> ids);

	public abstract FolderStatistics FolderStatList();

	public abstract void Upgrade();

	public abstract string GetGlobalProperty(string name);

	public abstract void SetGlobalProperty(string name, string value);

	public abstract bool HealthCheck(ProgressCallback2 callback);

	public abstract void RepairDatabase(ProgressCallback2 callback);

	// LOW-LEVEL STORAGE MANAGEMENT

	/// <summary>
	/// Close the database. In-memory data will be flushed if required.
	/// </summary>
	public void Dispose()
	{
		// Logs around Dispose(true) and suppresses finalization, so Dispose(bool) runs its cleanup
		// once from this path.
		Logger.Info("Closing file group $...", this._fileGroupID);

		this.Dispose(true);

		Logger.Info("File group closed successfully.");
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Close content store and database. In-memory data will be flushed if required.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		// Teardown order: close the open search indexes, dispose the content store and the index
		// manager, then persist the statistics. A WriteStatistics failure is only logged, so
		// _disposed is still set and a second Dispose call does nothing.
		if (!_disposed)
		{
			this.CloseSearchIndexes();
			DisposeHelper.DisposeAndNull(ref _contentStorage);
			DisposeHelper.SafeDisposeAndNull(ref _searchIndexManager);

			try
			{
				this.WriteStatistics();
			}
			catch (Exception ex)
			{
				Logger.Exception("FileGroup.Dispose:WriteStatistics", ex);
			}

			_disposed = true;
		}
	}

	public IInstanceInfo Host { get { return _host; } }
	public int FileGroupID { get { return _fileGroupID; } }
	public string EncryptionKey { get { return _fileGroupEncryptionKey; } }
	public string Name { get { return _name; } }
	public string DatabasePath { get { return _databasePath; } }
	public string IndexPath { get { return _indexPath; } }
	public string ContentPath { get { return _contentPath; } }
	public bool IsCurrent { get { return _isCurrent; } }
	public bool IsReadOnly { get { return _isReadOnly; } }

	public bool NeedsUpgrade
	{
		// Backed by the volatile field so LockFreeGetServiceStatus can read it without a lock.
		get { return _lockFreeUpgradeNeeded; }
		protected set { _lockFreeUpgradeNeeded = value; }
	}

	/// <summary>
	/// Identifier (in UUID format) that identifies this archive storage uniquely. Useful for
	/// Diagnostics, logging, profiling, and error behavior monitoring.
	/// </summary>
	public string Identity { get { return _fileGroupIdentity; } }

	internal protected void FolderManagerInitialize()
	{
		// The first call creates the manager; later calls re-initialise the same instance, so any
		// reference already held to it stays in use.
		if (_folderManager == null)
		{
			_folderManager = new FileGroupFolderManager(this);
		}
		else
		{
			_folderManager.ReInit();
		}
	}

	/// <summary>
	/// Create a new archive folder.
	/// </summary>
	public void FolderCreate(string folder)
	{
		// Delegates to GetOrCreateFolder and discards the returned folder ID.
		_folderManager.GetOrCreateFolder(folder);
	}

	/// <summary>
	/// Delete an archive folder.
	/// </summary>
	public void FolderDelete(string folder, FolderDeleteOptions options)
	{
		_folderManager.DeleteFolder(folder, options);
	}

	/// <summary>
	/// Return the folder list.
	/// </summary>
	public IEnumerable<string> FolderList()
	{
		// Gathers every batch that FolderList hands to the callback into one list, so the caller
		// gets the whole folder list at once.
		var result = new List<string>();

		// ReSharper disable AccessToModifiedClosure
		FolderList(folderEnum => result.AddRange(folderEnum));
		// ReSharper restore AccessToModifiedClosure

		return result;
	}

	/// <summary>
	/// Return the folder list.
	/// </summary>
	public void FolderList(Action<IEnumerable<string>> callback)
	{
		// The folder manager decides how the folder names are split into the batches passed to the
		// callback.
		_folderManager.FolderList(callback);
	}

	/// <summary>
	/// Checks if the specified folder exists
	/// </summary>
	public bool FolderExists(string folder)
	{
		// Converting to a path and back normalizes the folder string before lookup, so two
		// spellings that parse to the same path give the same answer. The folder counts as
		// existing when the folder manager knows at least one folder for that normalized path.
		var normalizedPath = FolderPath.FromPath(FolderPath.ToPath(folder));
		var knownFolders = _folderManager.GetKnownFoldersByFolder(normalizedPath);
		return knownFolders.Count > 0;
	}

	/// <summary>
	/// Return the name of the root folder of the supplied folder.
	/// </summary>
	/// <param name="folder">Folder or subfolder.</param>
	/// <returns>Root folder.</returns>
	protected static string FolderGetUserFolderByFolder(string folder)
	{
		// Returns the first path segment re-encoded with EncodePart; this root segment is the key
		// under which search indexes are kept. An empty or null folder throws, and so does
		// FolderPath.ToPath if it yields no segment.
		if (string.IsNullOrEmpty(folder))
		{
			throw new ArgumentNullException(nameof(folder));
		}

		return FolderPath.EncodePart(FolderPath.ToPath(folder)[0]);
	}

	/// <summary>
	/// Move an archive folder to another location. Supports also renames.
	/// Child folders and messages there inside are recursively moved also.
	/// If required, affected messages and indexes are physically moved/updated accordingly.
	/// </summary>
	public void FolderMove(string fromFolder, string toFolder, ProgressContext progressContext, bool hasExclusiveLock)
	{
		// Moving a folder onto its own normalized form returns at once, as does moving an unknown
		// source. Moving a folder into itself is rejected: with from "a" and to "a/b", StartsWith
		// holds and a BadRequest ServerException is thrown.
		if (string.IsNullOrEmpty(fromFolder))
		{
			throw new ArgumentNullException(nameof(fromFolder));
		}

		if (string.IsNullOrEmpty(toFolder))
		{
			throw new ArgumentNullException(nameof(toFolder));
		}
		ProgressReporter.WriteLine($"Archive store #{_fileGroupID}: {fromFolder} -> {toFolder}");

		var fromPath = FolderPath.ToPath(fromFolder);
		var toPath = FolderPath.ToPath(toFolder);
		var normalizedFromFolder = FolderPath.FromPath(fromPath);
		var normalizedToFolder = FolderPath.FromPath(toPath);

		if (normalizedFromFolder == normalizedToFolder)
		{
			return;
		}

		if (FolderPath.StartsWith(normalizedToFolder, normalizedFromFolder))
		{
			throw new ServerException("A folder cannot be moved into one of its subfolders.",
				ApiErrorCode.BadRequest);
		}

		var knownFolders = _folderManager.GetKnownFoldersByFolder(normalizedFromFolder);

		if (knownFolders.Count == 0)
		{
			return;
		}

		// Optimized Folder Move: Rename the root folder in SearchIndex for better performance in 1-level-folder renames
		var optimizeRootFolderRename = hasExclusiveLock &&
			(fromPath.Length == 1 && toPath.Length == 1 && this.SearchIndexNeeded(normalizedToFolder, false, null) == null);

		// The fast path is taken only with an exclusive lock, when both paths have exactly one
		// segment and no search index exists yet for the target root. In that case messages are
		// not reindexed one by one; the existing index is renamed to the target instead.
		InternalFolderMove(normalizedFromFolder, knownFolders, normalizedToFolder, optimizeRootFolderRename, progressContext);
	}

	private void InternalFolderMove(string from, Dictionary<string, long> fromFolders, string to, bool optimizeRootFolderRename, ProgressContext progressContext)
	{
		// Processes every known folder under the source, keyed by normalized path with its folder
		// ID as the value. For each folder it creates the target folder, moves the Mail rows in
		// their own committed transaction, rewrites their recovery records and, where needed,
		// reindexes them. The source folders are removed at the end.
		int cntUpdateRecovery = 0;
		foreach (var kvp in fromFolders)
		{
			var fromFolder = kvp.Key;
			var fromFolderID = kvp.Value;
			// Builds the target path by swapping the source prefix. With from "a" and to "c", the
			// subfolder "a/x/y" gives Substring(2) = "x/y" and the target "c/x/y", while "a"
			// itself maps straight to "c".
			var toFolder = fromFolder == from
				? to
				: to + "/" + fromFolder.Substring(from.Length + 1);

			// query list of messages
			var toFolderID = _folderManager.GetOrCreateFolder(toFolder);
			// The message IDs are read before the UPDATE, so they are exactly the messages that
			// this folder ID loses. Subfolders are handled by their own loop iteration.
			var messageIDsToReindex = GetAListOfAllMessagesInFolder(fromFolderID);

			// commit changes to the database
			using (var tx = CreateTransaction(true))
			{
				// Each folder gets its own committed transaction, so a failure part-way leaves
				// earlier folders already moved in the database.
				Logger.Info($"Archive store #{_fileGroupID}: {fromFolder} -> {toFolder} Updating FolderId in Mails");

				using (var command = tx.CreateCommand())
				{
					command.CommandText = "UPDATE Mail SET FolderId = @toFolderId WHERE FolderId = @fromFolderId";
					tx.AddParameterWithValue(command, "@toFolderId", toFolderID);
					tx.AddParameterWithValue(command, "@fromFolderId", fromFolderID);
					command.ExecuteNonQuery();
				}

				tx.Commit();

				Logger.Info("Finished Updating FolderId in Mails");
			}

			// Counts folders finished so far; the reindex step uses cntUpdateRecovery - 1 as its
			// child progress slot and the outer progress uses the new value.
			cntUpdateRecovery++;

			Logger.Info($"Updating {(messageIDsToReindex == null ? 0 : messageIDsToReindex.Count)} Recovery Records");

			// Recovery records hold the folder path, so each moved message's record is rewritten
			// from the updated database row.
			InternalRewriteRecoveryRecords(messageIDsToReindex);

			Logger.Info("Finished Updating Recovery Records");

			// Search indexes are kept per root segment, and MessageSearchViaIndex reads folders
			// back from the database. A move inside the same root therefore needs no index change,
			// while a move to another root needs the messages removed from the old index and added
			// to the new one.
			if (!optimizeRootFolderRename && FolderGetUserFolderByFolder(fromFolder) != FolderGetUserFolderByFolder(toFolder))
			{
				if (messageIDsToReindex != null && messageIDsToReindex.Count > 0)
				{
					Logger.Info($"Archive store #{_fileGroupID}: {fromFolder} -> {toFolder} Reindexing {messageIDsToReindex.Count} Messages");

					InternalFolderMove_Reindex(
						fromFolder,
						messageIDsToReindex,
						progressContext.GetChildContext(cntUpdateRecovery - 1, fromFolders.Count));

					Logger.Info($"Finished Reindexing Messages");
				}
			}

			ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(cntUpdateRecovery, fromFolders.Count));
		}

		// The rename happens once, after every Mail row has been moved, and takes the root's index
		// with all its entries to the new name.
		if (optimizeRootFolderRename)
		{
			Logger.Info($"Archive store #{_fileGroupID}: {from} -> {to} Moving Index");
			InternalFolderMove_MoveIndex(from, to);
		}

		Logger.Info($"Archive store #{_fileGroupID}: {from} -> {to} Delete Source Folders");
		// SkipNonEmptyFolders leaves any source folder that still has content; after the loop the
		// moved folders should be empty.
		_folderManager.DeleteFolder(from, FolderDeleteOptions.SkipNonEmptyFolders);
	}

	private void InternalFolderMove_MoveIndex(string from, string to)
	{
		// Change SearchIndex.Folder references and Rename Search Index Directory
		var index = SearchIndexNeeded(from, false);
		// SearchIndexNeeded reduces "from" to its root segment. With no index for that root there
		// is nothing to rename and the method does nothing.
		if (index != null)
		{
			int searchIndexID;

			try
			{
				// If the index cannot change its owning folder, it is marked for rebuild and the
				// rename of the database row still goes ahead.
				index.ChangeOwningFolder(to);
			}
			catch (Exception ex)
			{
				Logger.Error($"SearchIndex {_fileGroupID}:{index.SearchIndexID}:{index.Folder} is set to needsRebuild.");
				Logger.Exception("SearchIndex.ChangeOwningFolder", ex);
				SearchIndexSetNeedsRebuild(index.SearchIndexID, true);
			}

			// Search Index ID
			searchIndexID = index.SearchIndexID;

			// All indexes are closed before the SearchIndex row is renamed. The finally block
			// reopens them from the database rows, so the renamed index comes back under its new
			// name, and reopening happens even if the UPDATE throws.
			this.CloseSearchIndexes();

			try
			{
				using (var tx = CreateTransaction(true))
				using (var command = tx.CreateCommand())
				{
					// Renames only the row of this index ID; its files stay tied to the ID and not
					// to the folder name.
					command.CommandText = "UPDATE SearchIndex SET Name = @toName WHERE SearchIndexId = @SearchIndexId";
					tx.AddParameterWithValue(command, "@SearchIndexId", searchIndexID);
					tx.AddParameterWithValue(command, "@toName", to);
					command.ExecuteNonQuery();

					tx.Commit();
				}
			}
			finally
			{
				// Reopen indexes
				OpenSearchIndexes();
			}
		}
	}
	private void InternalFolderMove_Reindex(string fromFolder, List<long> messageIDsToReindex, ProgressContext progressContext)
	{
		// The old root's index is looked up without creation; when it is null, messages are only
		// added to their new index. For each message a failed removal marks the old index for
		// rebuild, and a failed add is logged and skipped, so one bad message does not stop the
		// move.
		var index = SearchIndexNeeded(fromFolder, false);

		for (var idx = 0; idx < messageIDsToReindex.Count; idx++)
		{
			var mid = messageIDsToReindex[idx];
			// Gives the progress system a cancellation point between messages.
			ProgressReporter.SafeToCancel();

			if (index != null)
			{
				try
				{
					index.PubWrite_MessageDelete(mid);
				}
				catch (Exception ex)
				{
					Logger.Error($"SearchIndex {_fileGroupID}:{index.SearchIndexID}:{index.Folder} is set to needsRebuild.");
					Logger.Exception("SearchIndex.PubWrite_MessageDelete", ex);
					this.SearchIndexSetNeedsRebuild(index.SearchIndexID, true);
				}
			}

			try
			{
				// InternalReindexMessage reads the message's folder again from the database, so
				// after the committed UPDATE it writes into the index of the new root.
				this.InternalReindexMessage(mid, deleteThenAdd: false);
			}
			catch (Exception ex)
			{
				Logger.Exception("FileGroup.FolderMove:InternalReindexMessage", ex);
			}

			ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(idx, messageIDsToReindex.Count));
		}
	}

	private List<long> GetAListOfAllMessagesInFolder(long folderId)
	{
		// Reads only messages whose FolderID equals this one ID; messages in subfolders are not
		// included.
		List<long> messageIDsToReindex;

		using (var tx = CreateTransaction(false))
		{
			var folderIds = new List<long> { folderId };
			messageIDsToReindex = GetMessageListByFolderIds(tx, folderIds);
			tx.Commit();
		}

		return messageIDsToReindex;
	}

	protected void OpenSearchIndexes()
	{
		// The folder list comes from the SearchIndex rows via IndexList without file sizes.
		// IndexList takes the same lock again, which works because the lock is re-entrant.
		lock (_searchIndexesLock)
		{
			Logger.Info("Opening search indexes...");

			var folders = this.IndexList(includeFileInfo: false);
			_searchIndexManager.OpenAll(folders);
		}
	}

	private void CloseSearchIndexes()
	{
		lock (_searchIndexesLock)
		{
			_searchIndexManager.CloseAll();
		}
	}

	/// <summary>
	/// Return the search index.
	/// </summary>
	protected SearchIndexBase SearchIndexNeeded(string folder, bool create, int? createWithSearchIndexID = null)
	{
		// The lookup and the optional creation happen under one lock, so two threads asking for
		// the same root cannot both create an index. For example, "alice/Inbox" with create false
		// and no index for "alice" returns null, and with create true a new index for the root is
		// created, optionally with a given ID, and registered.
		lock (_searchIndexesLock)
		{
			string userFolder = FolderGetUserFolderByFolder(folder);

			SearchIndexBase result = _searchIndexManager[userFolder];

			if (result != null)
			{
				return result;
			}

			if (!create)
			{
				return null;
			}

			result = this.CreateSearchIndex(userFolder, createWithSearchIndexID);
			_searchIndexManager.Add(result);

			return result;
		}
	}

	public void SearchIndexSetNeedsRebuild(int? searchIndexID, bool needsRebuild)
	{
		// The lock-free flag is only ever raised here, never cleared, and it is raised before the
		// database update, so it holds even if that update fails.
		if (needsRebuild)
		{
			_lockFreeIxRebuildRequired = true;
		}

		try
		{
			lock (_searchIndexesLock)
			{
				using (var tx = CreateTransaction(true))
				using (var command = tx.CreateCommand())
				{
					// A null ID updates every SearchIndex row, so SearchIndexSetNeedsRebuild(null,
					// false) clears the stored flag of all indexes.
					if (searchIndexID != null)
					{
						command.CommandText =
							"UPDATE SearchIndex SET NeedsRebuild = @NeedsRebuild WHERE SearchIndexID = @SearchIndexID";
						tx.AddParameterWithValue(command, "@SearchIndexID", searchIndexID.Value);
						tx.AddParameterWithValue(command, "@NeedsRebuild", needsRebuild ? 1 : 0);
					}
					else
					{
						command.CommandText = "UPDATE SearchIndex SET NeedsRebuild = @NeedsRebuild";
						tx.AddParameterWithValue(command, "@NeedsRebuild", needsRebuild ? 1 : 0);
					}
					command.ExecuteNonQuery();

					tx.Commit();
				}
			}
		}
		catch (Exception ex)
		{
			// Database errors are logged and swallowed. This method is called from many catch
			// blocks, and there a second exception would hide the first.
			Logger.ExceptionInContext("FileGroup", ex, "SearchIndexSetNeedsRebuild", 764);
		}
	}

	/// <summary>
	/// Archive a message. Archive might be interrupted in the middle of achiving messages using a MessageCancelledException.
	/// </summary>
	public ArchivedMessageResult[] MessageArchive(Stream mimeStream, ArchiveJob[] jobs, DateTime? arcDateUtc)
	{
		// One parsed MIME message is stored once in the content store and then recorded once per
		// job, so the same content can be archived into several folders with a shared set of
		// blobs. The free-space check uses the stream length before anything is parsed or written.
		var arcDate = arcDateUtc ?? DateTime.UtcNow;

		if (!this.IsSufficientSpaceAvailable(mimeStream.Length))
		{
			throw new IOException(SR.FileGroupMessageArchiveLowDiskSpace);
		}

		var parser = new MimeParser();

		// The MIME tree and its index data are both built before the write transaction starts, and
		// both are disposed when the method returns.
		using (var mime = parser.Parse(mimeStream, true))
		using (var messageIndexInfo = this.InternalBuildMessageIndexInfo(mime))
		{
			using (var tx = this.CreateTransaction(true))
			{
				// Assigns container/entry locations and hashes to every entity in the tree. These
				// locations are what InternalWriteMailAndMimeEntity stores and what the recovery
				// clone below copies.
				this.InternalWriteMimeEntityHeaderAndContent(tx, mime);

				MimeEntityRecord recoveryMimeClone = null;
				// The recovery clone is taken once, after the content locations are assigned, and
				// then reused for every job's recovery record.
				if (this.WriteRecoveryRecords)
				{
					recoveryMimeClone = new MimeEntityRecord(mime);
				}

				var result = new List<ArchivedMessageResult>();
				foreach (var job in jobs)
				{
					string displaySubject, displayFromOrTo;
					// Display fields depend on direction: sent jobs show To addresses, others From
					// or Sender.
					InternalGetDisplayFieldValues(mime, job.IsSent, out displaySubject, out displayFromOrTo);

					var flags = MessageFlags.None;

					if (job.IsSent)
						flags |= MessageFlags.Outgoing;

					if ((messageIndexInfo.Attachments != null) && (messageIndexInfo.Attachments.Length > 0))
						flags |= MessageFlags.HasAttachments;

					if (job.HeaderHashMapi)
						flags |= MessageFlags.HeaderHashMapi;

					// A job's folder is created on demand, so archiving into a new folder needs no
					// prior FolderCreate.
					long folderID = _folderManager.GetOrCreateFolder(job.Folder);
					// The new MailID is stored back into the job, because the recovery record, the
					// result and the index entry below all need it.
					job.__Mid = this.InternalWriteMailAndMimeEntity(
						tx, folderID, job.MessageID, job.HeaderHash, job.DateUtc, arcDate,
						flags, mimeStream.Length, mime, displaySubject, displayFromOrTo);

					if (this.WriteRecoveryRecords)
					{
						_recoveryRecordStore.WriteEntry(new ArchivedMessageRecord(
							recoveryMimeClone, job.__Mid, arcDate, job.DateUtc, job.Folder, job.MessageID, job.HeaderHash,
							mimeStream.Length, displaySubject, displayFromOrTo, flags));
					}

					var archivedMessage = new ArchivedMessageResult();
					archivedMessage.Gid = _fileGroupID;
					archivedMessage.Mid = job.__Mid;
					result.Add(archivedMessage);
				}

				// well, tell the database about the new messages, now
				tx.Commit();
				// The counter is raised only after a successful commit, by the number of jobs;
				// with three jobs it grows by three.
				Interlocked.Add(ref _statisticsNumberOfMessages, result.Count);

				// since we've already updated the database, the messages are now technically
				// archived, so lets set them in the index, too
				foreach (var job in jobs)
				{
					// create is true, so the first message archived into a new root folder creates
					// that root's search index.
					var searchIndex = this.SearchIndexNeeded(job.Folder, true);

					try
					{
						var archiveInfo = new MessageArchiveInfo();
						archiveInfo.Gid = _fileGroupID;
						archiveInfo.Mid = job.__Mid;
						archiveInfo.Folder = job.Folder;
						archiveInfo.MessageID = job.MessageID;
						archiveInfo.HeaderHash = job.HeaderHash;
						archiveInfo.DateUtc = job.DateUtc;
						archiveInfo.ArcDateUtc = arcDate;
						archiveInfo.Size = mimeStream.Length;
						// The index receives the same three conditions as the database flags,
						// encoded as bits 1 (sent), 2 (has attachments) and 4 (MAPI header hash)
						// in an int.
						archiveInfo.Flags = 0;

						if (job.IsSent)
							archiveInfo.Flags |= 1;

						if ((messageIndexInfo.Attachments != null) && (messageIndexInfo.Attachments.Length > 0))
							archiveInfo.Flags |= 2;

						if (job.HeaderHashMapi)
							archiveInfo.Flags |= 4;

						searchIndex.PubWrite_MessageWrite(messageIndexInfo, archiveInfo);
					}
					catch (Exception ex)
					{
						Logger.Error($"Unable to write message {_fileGroupID}:{job.__Mid} to the search index.");
						Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
						Logger.Exception("SearchIndex.PubWrite_MessageWrite", ex);
						// A failed index write leaves the committed message in place and marks
						// only this index for rebuild, so the caller still gets a result for the
						// job.
						this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
					}
				}

				// The results come in job order, one per job, each carrying this file group's ID
				// and the new MailID.
				return result.ToArray();
			}
		}
	}

	protected MimeEntityInfo InternalCreateRecoveryMimeEntity(EmailValidator mimeEntity)
	{
		// Builds the recovery description bottom-up: children are converted first, then the entity
		// itself. HeaderContainer and HeaderEntry are read with .Value, so the entity must already
		// have its header stored. An entity without content gets a null decoded flag.
		MimeEntityInfo[] childEntities = null;

		if ((mimeEntity.ChildEntities != null) && mimeEntity.ChildEntities.Count > 0)
		{
			childEntities = new MimeEntityInfo[mimeEntity.ChildEntities.Count];

			for (var i = 0; i < mimeEntity.ChildEntities.Count; i++)
			{
				childEntities[i] = InternalCreateRecoveryMimeEntity(mimeEntity.ChildEntities[i]);
			}
		}

		long rrHeaderContainer = mimeEntity.HeaderContainer.Value;
		var rrHeaderEntry = mimeEntity.HeaderEntry.Value;
		var rrHeaderHash = ByteArrayUtility.FromString(mimeEntity.HeaderHash);
		var rrContentContainer = mimeEntity.ContentContainer;
		var rrContentEntry = mimeEntity.ContentEntry;
		var rrContentHash = ByteArrayUtility.FromString(mimeEntity.ContentHash);
		bool? rrContentIsDecoded = rrContentContainer != null ? mimeEntity.ContentIsDecoded : null;

		return new MimeEntityInfo(rrHeaderContainer, rrHeaderEntry, rrHeaderHash, rrContentContainer, rrContentEntry, rrContentHash, rrContentIsDecoded, childEntities);
	}

	private MessageIndexInfo InternalBuildMessageIndexInfo(EmailValidator mimeEntity)
	{
		// The attachment setting is a space-separated list with empty parts dropped; for example
		// "a  b" gives two entries. The PDF flag counts as false when the property is absent.
		var v = _host.Properties["system.archiving.indexAttachments"] ?? "";
		var indexAttachments = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		var indexPDFAttachments = _host.Properties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false;

		// A parsable message is indexed directly from the parsed tree. Otherwise it is serialized
		// into memory and parsed again with MakeParsableForDisplayOrIndex before indexing.
		if (MsgConverter.IsParsableForDisplayOrIndex(mimeEntity))
		{
			var indexData = new MessageReferenceImpl(mimeEntity);

			return MessageIndexInfo.Create(indexData, indexAttachments, indexPDFAttachments);
		}

		using (var parsableForIndex = new MSMemoryStream())
		{
			// We rely on the fact that always Base64 or 7Bit encoding is used when serializing a MimeEntity into a temporary file.
			// So, we can disable qp encoding as we don't need it and it might result in poor index quality of Bengali messages.
			new MimeBuilder().Build(parsableForIndex, mimeEntity, true, null);

			using (EmailValidator parsable = MsgConverter.MakeParsableForDisplayOrIndex(parsableForIndex))
			{
				var indexData = new MessageReferenceImpl(parsable);

				return MessageIndexInfo.Create(indexData, indexAttachments, indexPDFAttachments);
			}
		}
	}

	private void InternalWriteMimeEntityHeaderAndContent(DatabaseTransaction tx, EmailValidator mimeEntity)
	{
		// Store Header
		mimeEntity.HeaderEntry = null;
		// Locations are cleared first so the Guard check below passes only when this call has
		// assigned a location, not when old values from an earlier store are still present. The
		// method recurses depth-first, parents before children.
		mimeEntity.HeaderContainer = null;

		using (var headerStream = new MSMemoryStream(mimeEntity.HeaderString.Length))
		{
			// The StreamWriter is flushed but not disposed, because disposing it would also close
			// headerStream, which is still needed for the write and the hash.
			var sw = new StreamWriter(headerStream, Encodings.Encoding);
			sw.Write(mimeEntity.HeaderString);
			sw.Flush();
			headerStream.Seek(0, SeekOrigin.Begin);

			long container;
			int entryPosition;
			// Headers are always stored as a new entry with compression requested; the
			// single-instance check below applies only to body content.
			_contentStorage.WriteEntry(headerStream, compress: true, container: out container, entry: out entryPosition);
			mimeEntity.HeaderContainer = container;
			mimeEntity.HeaderEntry = entryPosition;

			headerStream.Seek(0, SeekOrigin.Begin);
			// The hash covers exactly the encoded bytes that were stored, so
			// InternalReadHeaderStringFromContentFS can verify them after reading.
			mimeEntity.HeaderHash = StreamHelper.ComputeHash(headerStream);
		}

		// Content
		mimeEntity.ContentContainer = null;
		mimeEntity.ContentEntry = null;

		if (null != mimeEntity.Data)
		{
			// Single-instance storage looks content up by ContentHash, so every entity with data
			// must already carry a hash when it arrives here.
			Guard.Check(mimeEntity.ContentHash != null, @"FileGroup.InternalWriteMimeEntityContent:CHNN");

			// Apply single instance store
			if (!InternalWriteMimeEntityContentApplySingleInstance(tx, mimeEntity))
			{
				// Store Content
				bool compress = InternalShouldCompressMimeEntity(mimeEntity);

				// The data stream is rewound because parsing or hashing may have left its position
				// at the end.
				mimeEntity.Data.Seek(0, SeekOrigin.Begin);

				long container;
				int entryPosition;
				_contentStorage.WriteEntry(mimeEntity.Data, compress: compress, container: out container, entry: out entryPosition);
				mimeEntity.ContentContainer = container;
				mimeEntity.ContentEntry = entryPosition;
			}

			// At this point the entity points either at reused content or at the entry just
			// written.
			Guard.Check(mimeEntity.ContentContainer != null && mimeEntity.ContentEntry != null, @"FileGroup.InternalWriteMimeEntityContent:CCHV");
		}

		foreach (var child in mimeEntity.ChildEntities)
		{
			this.InternalWriteMimeEntityHeaderAndContent(tx, child);
		}
	}

	private bool InternalShouldCompressMimeEntity(EmailValidator mimeEntity)
	{
		// The size check runs first and needs data. For example, a 500-byte body or a 200 MB body
		// is never compressed, whatever its file name.
		if (mimeEntity.Data != null)
		{
			if ((mimeEntity.Data.Length < CompressMinSize) || (mimeEntity.Data.Length > CompressMaxSize))
			{
				return false;
			}
		}

		string dataFileName = null;
		try
		{
			// Any exception from reading the file name or its extension is ignored and leaves
			// dataFileName null, which means compress.
			var fileName = mimeEntity.FileName;

			if (fileName != null)
			{
				// The extension is lower-cased, so "Report.ZIP" matches ".zip".
				string claimedExtension = FileNameHelper.SafeGetExtension(fileName).ToLowerInvariant();

				dataFileName = claimedExtension;
			}
		}
		catch
		{
			// nothing
		}

		// Content without a usable file name, such as a plain text body, is compressed when it is
		// within the size bounds.
		if (dataFileName == null)
		{
			return true;
		}

		// The listed extensions are mostly archives, images and zip-based office formats. For
		// example, a 4 KB "photo.jpg" is stored uncompressed and a 4 KB "notes.txt" compressed.
		switch (dataFileName)
		{
			case ".7z":
			case ".bz":
			case ".gz":
			case ".arc":
			case ".odc":
			case ".otc":
			case ".arj":
			case ".bz2":
			case ".hqx":
			case ".lha":
			case ".lzh":
			case ".oth":
			case ".rar":
			case ".tgz":
			case ".zip":
			case ".odp":
			case ".otp":
			case ".gif":
			case ".odf":
			case ".otf":
			case ".jpg":
			case ".png":
			case ".odg":
			case ".otg":
			case ".odt":
			case ".ott":
			case ".odb":
			case ".ods":
			case ".ots":
			case ".odi":
			case ".oti":
			case ".odm":
			case ".z":
			case ".jpeg":
			case ".docx":
			case ".pptx":
			case ".xlsx":
				return false;

			default:
				return true;
		}
	}

	private bool InternalWriteMimeEntityContentApplySingleInstance(DatabaseTransaction tx, EmailValidator mimeEntity)
	{
		// Reuses an existing content entry only after three checks: the hash lookup hits, the
		// stored decoded flag matches, and the stored entry re-hashes to the same value. Any
		// failed check returns false, and the caller then writes a fresh copy instead of sharing.
		long cnt;
		int ent;
		bool hit = this.GetMimeEntityDataByHash(tx, mimeEntity.ContentHash, out cnt, out ent, out var contentIsDecoded);

		if (!hit)
		{
			return false;
		}

		// The same hash may belong to content stored in the other form (decoded or not), and that
		// entry cannot be shared.
		if (contentIsDecoded != mimeEntity.ContentIsDecoded)
		{
			return false;
		}

		try
		{
			if (this._contentStorage.ComputeEntryHash(cnt, ent) != mimeEntity.ContentHash)
			{
				Logger.Error("The hash of existing content data does not match the hash of new content data.");

				return false;
			}
		}
		catch (Exception ex)
		{
			Logger.Exception("MessageWriteApplySingleInstance", ex);
			Logger.Error("An error occurred while calculating the hash of the existing content data.");

			return false;
		}

		// On success the entity points at the existing entry, and no new blob is written.
		mimeEntity.ContentContainer = cnt;
		mimeEntity.ContentEntry = ent;

		return true;
	}

	public void MessageMove(long mid, string folder)
	{
		// The folder change is committed first, then the recovery record is rewritten from the new
		// row, and the index is touched only when the root segment changes. An unknown mid throws
		// ResourceNotFound before anything is written.
		string oldFolder, oldFolderUserPart, newFolderUserPart;

		// Move Folder-ID in Database

		using (var tx = CreateTransaction(true))
		{
			// The old folder is read inside the same write transaction that changes it, so it
			// reflects the value just before the UPDATE.
			oldFolder = _folderManager[this.MessageGetFolderID(tx, mid)];

			using (var command = tx.CreateCommand())
			{
				command.CommandText = "UPDATE Mail SET FolderID = @FolderID WHERE MailID = @MailID";
				tx.AddParameterWithValue(command, "@MailID", mid);
				tx.AddParameterWithValue(command, "@FolderID", _folderManager.GetOrCreateFolder(folder));
				command.ExecuteNonQuery();
			}

			tx.Commit();
		}

		// Runs after the commit, so the recovery record carries the new folder.
		this.InternalRewriteRecoveryRecord(mid);

		// Reindex if search index changes

		oldFolderUserPart = FolderGetUserFolderByFolder(oldFolder);
		// The comparison uses root segments. "alice/Inbox" to "alice/Archive" keeps the same
		// index, while "alice/Inbox" to "bob/Inbox" removes the message from alice's index and
		// adds it to bob's.
		newFolderUserPart = FolderGetUserFolderByFolder(folder);

		if (oldFolderUserPart != newFolderUserPart)
		{
			var index = this.SearchIndexNeeded(oldFolderUserPart, false);

			if (index != null)
			{
				try
				{
					index.PubWrite_MessageDelete(mid);
				}
				catch (Exception ex)
				{
					Logger.Error($"SearchIndex {_fileGroupID}:{index.SearchIndexID}:{index.Folder} is set to needsRebuild.");
					Logger.Exception("SearchIndex.PubWrite_MessageDelete", ex);
					this.SearchIndexSetNeedsRebuild(index.SearchIndexID, true);
				}
			}

			this.InternalReindexMessage(mid, deleteThenAdd: false);
		}
	}

	public void MessageSetSent(long mid, bool sent)
	{
		// Only bit 1 of the flags changes. For example, flags 6 with sent true become 7, and flags
		// 7 with sent false become 6. The display fields are recomputed because sent messages show
		// To and received ones From.
		MessageArchiveInfo archiveInfo;
		EmailValidator mime;

		MessageRetrieve(mid, true, MimeDetailLevel.None, out archiveInfo, out mime);

		try
		{
			int flags;

			if (sent)
			{
				flags = archiveInfo.Flags | 1;
			}
			else
			{
				flags = archiveInfo.Flags & ~1;
			}

			string displaySubject, displayFromOrTo;
			InternalGetDisplayFieldValues(mime, sent, out displaySubject, out displayFromOrTo);

			// MessageUpdate commits its own transaction before the recovery record and the index
			// are updated.
			this.MessageUpdate(flags, displaySubject, displayFromOrTo, mid);

			if (this.WriteRecoveryRecords)
			{
				_recoveryRecordStore.WriteEntry(new ArchivedMessageRecord(
					mime, mid, archiveInfo.ArcDateUtc, archiveInfo.DateUtc, archiveInfo.Folder, archiveInfo.MessageID, archiveInfo.HeaderHash, archiveInfo.Size, displaySubject,
					displayFromOrTo, (MessageFlags)flags));
			}
		}
		finally
		{
			// The MIME tree is disposed before reindexing; InternalReindexMessage loads its own
			// copy.
			DisposeHelper.DisposeAndNull(ref mime);
		}

		// deleteThenAdd replaces the existing index entry instead of adding a second one with the
		// new flags.
		this.InternalReindexMessage(mid, deleteThenAdd: true);
	}

	protected void MessageUpdate(int flags, string subject, string fromOrTo, long mid)
	{
		// Rewrites the flags and both display fields of one Mail row in its own committed
		// transaction; the other columns are left as they are.
		using (var tx = this.CreateTransaction(true))
		using (var command = tx.CreateCommand())
		{
			command.CommandText =
				"UPDATE Mail SET Flags = @Flags, DisplaySubject = @DisplaySubject, DisplayFromOrTo = @DisplayFromOrTo WHERE MailID = @MailID";
			tx.AddParameterWithValue(command, "@Flags", flags);
			tx.AddParameterWithValue(command, "@DisplaySubject", subject);
			tx.AddParameterWithValue(command, "@DisplayFromOrTo", fromOrTo);
			tx.AddParameterWithValue(command, "@MailID", mid);
			command.ExecuteNonQuery();
			tx.Commit();
		}
	}

	public void MessageImportFinished(string folder)
	{
		// Flush SearchIndexes
		if (!string.IsNullOrEmpty(folder))
		{
			// flush just a single specific search index
			var index = this.SearchIndexNeeded(folder, false);
			// With a folder, only its root's index is flushed, and a root without an index is
			// skipped. With no folder, every open index is flushed under the lock. In both cases a
			// flush failure marks that index for rebuild instead of throwing.
			if (index != null)
			{
				try
				{
					index.PubWrite_Flush();
				}
				catch (Exception ex)
				{
					Logger.Error($"SearchIndex {_fileGroupID}:{index.SearchIndexID}:{index.Folder} is set to needsRebuild.");
					Logger.Exception("SearchIndex.PubWrite_Flush", ex);
					this.SearchIndexSetNeedsRebuild(index.SearchIndexID, true);
				}
			}
		}
		else
		{
			// flush all search indexes within the scope of a lock
			lock (_searchIndexesLock)
			{
				// The loop holds _searchIndexesLock, and SearchIndexSetNeedsRebuild takes it
				// again, which the re-entrant lock allows.
				foreach (var ix in _searchIndexManager)
				{
					try
					{
						ix.PubWrite_Flush();
					}
					catch (Exception ex)
					{
						Logger.Error($"SearchIndex {_fileGroupID}:{ix.SearchIndexID}:{ix.Folder} is set to needsRebuild.");
						Logger.Exception("SearchIndex.PubWrite_Flush", ex);
						this.SearchIndexSetNeedsRebuild(ix.SearchIndexID, true);
					}
				}
			}
		}
	}

	public void MessageDelete(long mid)
	{
		// The folder ID is read in a separate read transaction before the row is deleted, because
		// the index lookup needs the folder and the row is gone afterwards. An unknown mid throws
		// ResourceNotFound here.
		bool decreaseStatisticsNumberOfMessages;
		long folderID;
		SearchIndexBase index;

		using (var tx = this.CreateTransaction(false))
		{
			folderID = this.MessageGetFolderID(tx, mid);
			tx.Commit();
		}

		// create is true, so if the root has no index yet one is created, and the removal below
		// always has a target.
		index = this.SearchIndexNeeded(_folderManager[folderID], true);

		using (var tx = this.CreateTransaction(true))
		{
			// The derived delete reports whether the cached message count should drop; the
			// decrement happens at the end.
			decreaseStatisticsNumberOfMessages = MessageDelete(tx, mid);

			tx.Commit();
		}

		// The recovery record is deleted after the commit, so it disappears only once the database
		// row is gone.
		this.InternalRewriteRecoveryRecord(mid, delete: true);

		try
		{
			index.PubWrite_MessageDelete(mid);
		}
		catch (Exception ex)
		{
			Logger.Error($"SearchIndex {_fileGroupID}:{index.SearchIndexID}:{index.Folder} is set to needsRebuild.");
			Logger.Exception("SearchIndex.PubWrite_MessageDelete", ex);
			this.SearchIndexSetNeedsRebuild(index.SearchIndexID, true);
		}

		if (decreaseStatisticsNumberOfMessages)
		{
			Interlocked.Decrement(ref _statisticsNumberOfMessages);
		}
	}

	public string MessageGetFolder(long mid, bool throwOnError)
	{
		// With throwOnError false, an unknown mid gives folder ID -1, and the result is whatever
		// the folder manager returns for -1.
		long folderId = -1;

		using (var tx = this.CreateTransaction(false))
		{
			folderId = this.MessageGetFolderID(tx, mid, throwOnError /* exception if not found is desired */);
			tx.Commit();
		}

		return _folderManager[folderId];
	}

	private long MessageGetFolderID(DatabaseTransaction tx, long mid, bool throwOnError = true)
	{
		// Only a boxed long counts as a folder ID. Any other result, including null for a missing
		// row, gives -1, or throws ResourceNotFound when throwOnError is set.
		long folderId = -1;
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT FolderID FROM Mail WHERE MailID = @MailID";

			tx.AddParameterWithValue(command, "@MailID", mid);

			var folderIdObj = command.ExecuteScalar();

			if (folderIdObj is long)
			{
				return (long)folderIdObj;
			}

			if (throwOnError)
			{
				throw new ServerException("Message not found.", ApiErrorCode.ResourceNotFound);
			}
		}

		return folderId;
	}

	public void MessageList(string folder, bool complete, MessageInfoList result)
	{
		// An empty folder is an argument error, but an unknown folder simply leaves result
		// unchanged.
		if (string.IsNullOrEmpty(folder))
		{
			throw new ArgumentOutOfRangeException(nameof(folder));
		}

		long folderID;
		if (_folderManager.TryGetFolder(folder, out folderID))
		{
			MessageList(folderID, complete, result);
		}
	}

	public void MessageListImap(string folder, List<ImapMessage> result)
	{
		// Same rules as MessageList: an empty folder throws and an unknown folder adds nothing.
		if (string.IsNullOrEmpty(folder))
		{
			throw new ArgumentOutOfRangeException(nameof(folder));
		}

		long folderID;
		if (_folderManager.TryGetFolder(folder, out folderID))
		{
			MessageListImap(folderID, result);
		}
	}

	protected IEnumerable<ArchivedMessageRecord> GetRecoveryRecordsForMids(long firstMid, long lastMid)
	{
		// Loads recovery records for a MailID range in two passes over one read transaction: Mail
		// rows first, then the MimeEntity rows, which are grouped by MailID and rebuilt into
		// trees. The result is sorted by mid, and a range with no Mail rows gives an empty list.
		var records = new Dictionary<long, ArchivedMessageRecord>();

		using (var tx = this.CreateTransaction(false))
		{
			// The derived class prepares the Mail query for firstMid..lastMid; each row becomes a
			// record keyed by MailID, so a duplicate MailID would throw in Add.
			using (var command = tx.CreateCommand())
			using (var reader = GetRecoveryRecordsForMids_PrepareMailReader(command, firstMid, lastMid))
			{
				while (reader.Read())
				{
					var record = new ArchivedMessageRecord();
					record.Mid = reader.GetInt64(reader.GetOrdinal("MailID"));
					record.Folder = _folderManager[reader.GetInt64(reader.GetOrdinal("FolderID"))];
					record.MessageID = reader["MessageID"] as string;
					record.HeaderHash = reader["HeaderHash"] as string;
					record.DateUtc = (DateTime)reader["Date"];
					record.ArchiveDateUtc = (DateTime)reader["ArcDate"];
					record.Size = (long)reader["Size"];
					record.Flags = (MessageFlags)(int)reader["Flags"];
					record.DisplaySubject = (string)reader["DisplaySubject"];
					record.DisplayFromOrTo = (string)reader["DisplayFromOrTo"];
					records.Add(record.Mid, record);
				}
			}

			if (records.Count == 0)
			{
				return new List<ArchivedMessageRecord>();
			}

			// The MIME query is narrowed to the highest mid actually found. For example, with
			// range 0..999 and mails 5 and 17, the second query covers 0..17.
			var maxMid = records.Max(x => x.Key);
			MimeEntityList allMimeEntities = null;
			Dictionary<long, long> parentMimeEntityIDs = null;

			using (var command = tx.CreateCommand())
			using (var reader = GetRecoveryRecordsForMids_PrepareMimeEntityReader(command, firstMid, maxMid))
			{
				// Zero marks that no group is open yet. The grouping below works only if the
				// derived reader returns rows ordered, or at least grouped, by MailID.
				long currentMid = 0;
				EmailValidator rootMimeEntity = null;

				while (reader.Read())
				{
					long mid = reader.GetInt64(reader.GetOrdinal("MailID"));

					// A new MailID ends the previous group, whose entities are turned into a tree
					// and attached to their record before fresh collections are started.
					if (mid != currentMid)
					{
						if (currentMid > 0)
						{
							GetRecoveryRecordsForMids_AddMimeData2RecoveryRecord(records, allMimeEntities, parentMimeEntityIDs, currentMid, rootMimeEntity);
						}

						currentMid = mid;
						rootMimeEntity = null;
						allMimeEntities = new MimeEntityList();
						parentMimeEntityIDs = new Dictionary<long, long>();
					}

					var mimeEntity = new EmailValidator();
					allMimeEntities.Add(mimeEntity);
					mimeEntity.MimeEntityID = (long)reader["MimeEntityID"];

					// Non-root entities are recorded as child-to-parent pairs for arranging; the
					// entity with no parent becomes the group's root.
					if (reader["ParentMimeEntityID"] != DBNull.Value)
					{
						parentMimeEntityIDs.Add(mimeEntity.MimeEntityID.Value, (long)reader["ParentMimeEntityID"]);
					}
					else
					{
						rootMimeEntity = mimeEntity;
					}

					mimeEntity.__Position = (int)reader["Position"];
					mimeEntity.HeaderContainer = (long)reader["HeaderContainer"];
					mimeEntity.HeaderEntry = (int)reader["HeaderEntry"];
					mimeEntity.HeaderHash = (string)reader["HeaderHash"];
					// A fixed placeholder is stored instead of header text; only the container,
					// entry and hash of the header are read here.
					mimeEntity.HeaderString = "Don't use";

					if (reader["ContentContainer"] != DBNull.Value)
					{
						mimeEntity.ContentContainer = (long)reader["ContentContainer"];
						mimeEntity.ContentEntry = (int)reader["ContentEntry"];
						// The decoded flag is stored as a short, 1 meaning decoded.
						mimeEntity.ContentIsDecoded = (short)reader["ContentIsDecoded"] == 1;

						if (reader["ContentHash"] != DBNull.Value)
						{
							mimeEntity.ContentHash = (string)reader["ContentHash"];
						}
					}
				}

				// The last group has no following MailID change, so it is attached here.
				if (currentMid > 0)
				{
					GetRecoveryRecordsForMids_AddMimeData2RecoveryRecord(records, allMimeEntities, parentMimeEntityIDs, currentMid, rootMimeEntity);
				}
			}

			// Every Mail row in the range must have received a MIME tree; any record left without
			// one fails the whole range.
			if (records.Any(x => x.Value.MimeEntity == null))
			{
				throw new Exception(SR.DBStorageMailNotFound);
			}

			tx.Commit();
		}

		return records.Values.OrderBy(x => x.Mid).ToList();
	}

	private void GetRecoveryRecordsForMids_AddMimeData2RecoveryRecord(Dictionary<long, ArchivedMessageRecord> recoveryRecords, MimeEntityList allMimeEntities, Dictionary<long, long> parentMimeEntityIDs, long mid, EmailValidator rootMimeEntity)
	{
		// Throws when a group has no root entity, or when its MailID has no Mail record from the
		// first pass.
		if (rootMimeEntity == null)
		{
			throw new Exception(SR.DBStorageMailNotFound);
		}

		this.MessageReadArrangeMimeEntities(rootMimeEntity, allMimeEntities, parentMimeEntityIDs);

		ArchivedMessageRecord record;
		if (!recoveryRecords.TryGetValue(mid, out record))
		{
			throw new Exception(SR.DBStorageMailNotFound);
		}

		record.MimeEntity = new MimeEntityRecord(rootMimeEntity);
	}

	protected string InternalReadHeaderStringFromContentFS(long headerContainer, int headerEntry, string headerHash)
	{
		// Reads the stored header bytes, checks them against the hash computed at write time, and
		// decodes them with the same Encodings.Encoding used for writing. A mismatch throws
		// instead of returning damaged text.
		using (var data = new MSMemoryStream())
		{
			_contentStorage.ReadEntry(headerContainer, headerEntry, data);
			data.Seek(0, SeekOrigin.Begin);

			if (StreamHelper.ComputeHash(data) != headerHash)
			{
				throw new Exception("Header hash verification failed.");
			}

			data.Seek(0, SeekOrigin.Begin);

			using (var reader = new StreamReader(data, Encodings.Encoding))
			{
				return reader.ReadToEnd();
			}
		}
	}

	protected void InternalCompleteMimeEntityHeaderStringFromContentFS(EmailValidator mimeEntity)
	{
		// Failure does not throw: the entity gets the HeaderNotAvailable error flag and a
		// placeholder header text, which VerifyMimeEntity later reports.
		try
		{
			mimeEntity.HeaderString = this.InternalReadHeaderStringFromContentFS(mimeEntity.HeaderContainer.Value, mimeEntity.HeaderEntry.Value, mimeEntity.HeaderHash);
		}
		catch (Exception ex)
		{
			Logger.Exception("FileGroup.InternalCompleteMimeEntityHeaderStringFromContentFS", ex);
			mimeEntity.Errors = mimeEntity.Errors | MimeEntityErrors.HeaderNotAvailable;
			mimeEntity.HeaderString = "Error: Header not available";
		}
	}

	protected void InternalRetrieveMimeEntityData(EmailValidator mimeEntity)
	{
		// Does nothing when data is already loaded or when the entity has no content location, for
		// example a part without a body.
		if (mimeEntity.Data != null)
		{
			return;
		}

		if (!mimeEntity.ContentContainer.HasValue || !mimeEntity.ContentEntry.HasValue)
		{
			return;
		}

		try
		{
			var data = new MSMemoryStream();
			_contentStorage.ReadEntry(mimeEntity.ContentContainer.Value, mimeEntity.ContentEntry.Value, data);
			mimeEntity.Data = data;

			string hash = StreamHelper.ComputeHash(mimeEntity.Data);

			// Verification is skipped when no ContentHash is known for the entity.
			if (mimeEntity.ContentHash != null && hash != mimeEntity.ContentHash)
			{
				throw new Exception("Content hash verification failed.");
			}
		}
		catch
		{
			// Any failure, a read error or a hash mismatch, sets DataNotAvailable and drops the
			// partly read stream, so callers see either verified data or none.
			mimeEntity.Errors |= MimeEntityErrors.DataNotAvailable;

			if (mimeEntity.Data != null)
			{
				mimeEntity.Data.Dispose();
				mimeEntity.Data = null;
			}
		}
	}

	public RalviRio.Core.MSMemoryStream MessageRetrieveMimeEntityData(long mid, long eid)
	{
		// The entity must belong to the given mail, or a "MailID does not match" exception is
		// thrown. Missing rows and entities without content also throw. Once the location is
		// known, read or hash failures return null instead, and the caller owns any stream that is
		// returned.
		long cnt;
		int ent;
		string contentHash;

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT MailID, ContentContainer, ContentEntry, ContentHash FROM MimeEntity WHERE MimeEntityID = @MimeEntityID";
			tx.AddParameterWithValue(command, "@MimeEntityID", eid);

			using (var reader = command.ExecuteReader())
			{
				if (!reader.Read())
				{
					throw new Exception("Mime entity not found.");
				}

				if (reader.GetInt64(0) != mid)
				{
					throw new Exception("MailID does not match.");
				}

				if (reader.IsDBNull(1) || reader.IsDBNull(2))
				{
					throw new Exception("The MIME entity does not contain any data.");
				}

				cnt = reader.GetInt64(1);
				ent = reader.GetInt32(2);
				contentHash = (!reader.IsDBNull(3))
					? reader.GetString(3)
					: null;
			}

			tx.Commit();
		}

		var data = new MSMemoryStream();

		try
		{
			_contentStorage.ReadEntry(cnt, ent, data);

			string hash = StreamHelper.ComputeHash(data);

			if (contentHash != null && hash != contentHash)
			{
				throw new Exception("Content hash verification failed.");
			}

			return data;
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref data);

			return null;
		}
	}

	public long MessageRetrieveMimeEntityDataLength(long mid, long eid)
	{
		// Uses the same validation as MessageRetrieveMimeEntityData, but asks the content store
		// only for the stored entry length, without reading or verifying the data.
		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			long cnt;
			int ent;

			command.CommandText = "SELECT MailID, ContentContainer, ContentEntry FROM MimeEntity WHERE MimeEntityID = @MimeEntityID";
			tx.AddParameterWithValue(command, "@MimeEntityID", eid);

			using (var reader = command.ExecuteReader())
			{
				if (!reader.Read())
				{
					throw new Exception("Mime entity not found.");
				}

				if (reader.GetInt64(0) != mid)
				{
					throw new Exception("MailID does not match.");
				}

				if (reader.IsDBNull(1) || reader.IsDBNull(2))
				{
					throw new Exception("The MIME entity does not contain any data.");
				}

				cnt = reader.GetInt64(1);
				ent = reader.GetInt32(2);
			}

			tx.Commit();

			return _contentStorage.ReadEntryLength(cnt, ent);
		}
	}

	protected void MessageReadArrangeMimeEntities(EmailValidator storedMimeEntity, MimeEntityList allMimeEntities, Dictionary<long, long> parentMimeEntityIDs)
	{
		// Moves every entity whose parent is storedMimeEntity into its child list, then recurses
		// into each child. For example, with entities 2 and 3 under root 1 and 4 under 2, the pass
		// for 1 takes 3 and 2 and leaves 4, and the pass for 2 takes 4. Scanning backwards keeps
		// RemoveAt from skipping items, and removed entities are not scanned again deeper down.
		for (int i = allMimeEntities.Count - 1; i >= 0; i--)
		{
			var e = allMimeEntities[i];

			if (parentMimeEntityIDs.ContainsKey(e.MimeEntityID.Value))
			{
				if (parentMimeEntityIDs[e.MimeEntityID.Value] == storedMimeEntity.MimeEntityID.Value)
				{
					storedMimeEntity.ChildEntities.Add(e);
					allMimeEntities.RemoveAt(i);
				}
			}
		}

		// After collection, the children are sorted by the child list's default ordering.
		storedMimeEntity.ChildEntities.Sort();

		foreach (var child in storedMimeEntity.ChildEntities)
		{
			this.MessageReadArrangeMimeEntities(child, allMimeEntities, parentMimeEntityIDs);
		}
	}

	public string MessageRetrieveHeaders(long mid, out MessageFlags flags)
	{
		// Reads the root entity (no parent) of the mail. The header text comes from the
		// HeaderString column when it is set; otherwise it is read from the content store with
		// hash verification. A mail without a root entity throws DBStorageMailNotFound.
		string headerString;

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT ME.HeaderString, ME.HeaderContainer, ME.HeaderEntry, ME.HeaderHash, M.FLAGS\r\n    FROM MimeEntity ME\r\n           INNER JOIN Mail M on M.MAILID = ME.MAILID\r\n   WHERE ME.MailID = @MailID \r\n     AND ME.ParentMimeEntityID IS NULL";

			tx.AddParameterWithValue(command, "@MailID", mid);

			using (var reader = command.ExecuteReader())
			{
				if (!reader.Read())
				{
					throw new Exception(SR.DBStorageMailNotFound);
				}

				flags = (MessageFlags)reader.GetInt32(4);

				if (!reader.IsDBNull(0))
				{
					// header string is available
					headerString = reader.GetString(0);
				}
				else
				{
					long hCnt = reader.GetInt64(1);
					int hEnt = reader.GetInt32(2);
					string hHsh = reader.GetString(3);

					// header string is not stored directly in the database, but only as a backup file in the content folder
					headerString = this.InternalReadHeaderStringFromContentFS(hCnt, hEnt, hHsh);
				}
			}

			tx.Commit();
		}

		return headerString;
	}

	protected void CheckRecordAffected(int recordsAffected)
	{
		// Insert helpers pass the affected row count; anything other than exactly one row throws.
		if (recordsAffected != 1)
		{
			throw new Exception("INSERT recordsAffected != 1");
		}
	}

	public MSMemoryStream MessageRetrieveAttachment(long mid, long eid)
	{
		// Despite their names, headerContainer and headerEntry receive the content location from
		// GetAttachmentByMailIdAndMimeEntityId. An entity with no content returns an empty stream,
		// and a hash mismatch throws.
		string headerString;
		long? headerContainer;
		int? headerEntry;
		string contentHash;
		bool? contentIsDecoded;

		using (DatabaseTransaction tx = this.CreateTransaction(false))
		{
			var v = GetAttachmentByMailIdAndMimeEntityId(tx, mid, eid, out headerString, out headerContainer, out headerEntry, out contentHash, out contentIsDecoded);

			tx.Commit();

			if (!v)
			{
				return new MSMemoryStream();
			}
		}

		var rawStream = new MSMemoryStream();
		_contentStorage.ReadEntry(headerContainer.Value, headerEntry.Value, rawStream);

		string downloadedContentHash = StreamHelper.ComputeHash(rawStream);

		if (contentHash != null && downloadedContentHash != contentHash)
		{
			throw new Exception("Data not available.");
		}

		// Content stored in decoded form is returned as read. Otherwise it is decoded with the
		// entity's header into a new stream.
		if (contentIsDecoded.Value)
		{
			return rawStream;
		}

		using (var mimeEntity = new EmailValidator())
		{
			mimeEntity.HeaderString = headerString;
			mimeEntity.ContentIsDecoded = contentIsDecoded.Value;
			mimeEntity.Data = rawStream;

			var result = new MSMemoryStream();
			mimeEntity.GetDecodedData(result);

			return result;
		}
	}

	private bool GetAttachmentByMailIdAndMimeEntityId(DatabaseTransaction tx, long mid, long eid, out string headerString, out long? container, out int? entry, out string contentHash, out bool? isDecoded)
	{
		// Throws when no row matches both mail and entity. The header text is always resolved
		// first, so the out value is set even when the method returns false for an entity without
		// content.
		contentHash = null;
		container = null;
		entry = null;
		isDecoded = null;

		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT HeaderString, HeaderContainer, HeaderEntry, HeaderHash, ContentContainer, ContentEntry, ContentIsDecoded, ContentHash FROM MimeEntity WHERE MailID = @MailID AND MimeEntityID = @MimeEntityID";
			tx.AddParameterWithValue(command, "@MailID", mid);
			tx.AddParameterWithValue(command, "@MimeEntityID", eid);
			using (var reader = command.ExecuteReader())
			{
				if (!reader.Read())
				{
					throw new Exception("Attachment not found.");
				}

				if (!reader.IsDBNull(0))
				{
					// header string is available
					headerString = reader.GetString(0);
				}
				else
				{
					long hhCnt = reader.GetInt64(1);
					int hhEnt = reader.GetInt32(2);
					string hhHsh = reader.GetString(3);

					// header string is not stored directly in the database, but only as a backup file in the content folder
					headerString = this.InternalReadHeaderStringFromContentFS(hhCnt, hhEnt, hhHsh);
				}

				if (reader.IsDBNull(4))
				{
					// empty mime: happens with a lot of spam messages that have a Content-Type attachment header but have no real content.
					return false;
				}

				container = reader.GetInt64(4);
				entry = reader.GetInt32(5);
				// The decoded flag is stored as a short, 1 meaning decoded.
				isDecoded = (reader.GetInt16(6) == 1);

				if (!reader.IsDBNull(7))
				{
					contentHash = reader.GetString(7);
				}

				return true;
			}
		}
	}

	public void MessageSearchViaIndex(MessageSearchCriteria criteria, SearchResult2 result, bool idsOnly, int progressStart, int progressEnd, bool isAdmin)
	{
		// Result may already hold hits from other file groups; countToStart marks where this
		// group's hits begin, and only that slice is post-processed. Hits come from the search
		// indexes, their folders are then read from the database, and hits without a folder or
		// outside the requested folder are dropped.
		var countToStart = result.Count;

		var searchIndexes = new List<SearchIndexBase>();

		// ReSharper disable once InconsistentlySynchronizedField
		lock (_searchIndexesLock)
		{
			// determine which folders need to be searched
			string userFolder = !string.IsNullOrEmpty(criteria.Folder)
				? FolderGetUserFolderByFolder(criteria.Folder)
				: string.Empty;

			// The indexes to search are collected under the lock, then searched outside it. With
			// no folder in the criteria, every index matches; otherwise only the index of the
			// criteria's root.
			foreach (var searchIndex in _searchIndexManager)
			{
				if ((searchIndex.Folder == userFolder) || string.IsNullOrEmpty(userFolder))
				{
					searchIndexes.Add(searchIndex);
				}
			}
		}

		int folderCount = searchIndexes.Count;
		for (var i = 0; i < folderCount; i++)
		{
			var memory = searchIndexes[i];

			try
			{
				// An index error marks the index for rebuild when the exception asks for it.
				// SearchTooComplex is turned into a UserErrorException, and anything else is
				// rethrown.
				memory.PubRead_MessageSearch(criteria, result, idsOnly, archiveDateRequired: false, isAdminOrRetententionPolicy: isAdmin, gid: _fileGroupID);
			}
			catch (SearchIndexException e)
			{
				if (e.NeedsRebuild)
				{
					Logger.Error($"SearchIndex {_fileGroupID}:{memory.SearchIndexID}:{memory.Folder} is set to needsRebuild.");
					Logger.Exception("SearchIndex.PubRead_MessageSearch", e);
					this.SearchIndexSetNeedsRebuild(memory.SearchIndexID, true);
				}

				if (e.SearchTooComplex)
				{
					throw new UserErrorException(e.Message, ApiErrorCode.SearchTooComplex, e.InnerException);
				}

				throw;
			}
		}

		// The number of hits this file group added to result.
		int countOfFoundMessagesInSearchIndex = result.Count - countToStart;

		var messageIds = new long[countOfFoundMessagesInSearchIndex];
		// ReSharper disable once ForCanBeConvertedToForeach
		for (var j = 0; j < countOfFoundMessagesInSearchIndex; j++)
		{
			messageIds[j] = result[countToStart + j].Mid;
		}

		// The hit slice is sorted by mid so the binary search below can find each mid's result
		// entry.
		var comparer = new MidComparer();

		var searchResultItem = new SearchResultItem();

		// Mids need to be sorted for Binary Search
		result.Sort(countToStart, countOfFoundMessagesInSearchIndex, comparer);

		// Folder IDs come from the Mail table, so a folder change after indexing is reflected here
		// without reindexing.
		foreach (var folderIdStruct in InternalGetFolderIDsForMids(messageIds))
		{
			searchResultItem.Mid = folderIdStruct.Mid;

			var index = result.BinarySearch(countToStart, countOfFoundMessagesInSearchIndex, searchResultItem, comparer);

			if (index >= 0)
			{
				result[index].Folder = _folderManager[folderIdStruct.FolderID];
			}
		}

		// Runs backwards so RemoveAt does not skip entries. A hit with no folder, for example one
		// whose Mail row no longer exists, is removed.
		for (int i = result.Count - 1; i >= countToStart; i--)
		{
			if (string.IsNullOrEmpty(result[i].Folder))
			{
				// sanity check: didn't get a folder, so remove from results
				result.RemoveAt(i);
			}
			else
			{
				if (!string.IsNullOrEmpty(criteria.Folder))
				{
					// With recursion, hits whose folder starts with the requested folder are kept;
					// for example, a search on "alice" keeps "alice/Inbox". Without recursion,
					// only exact matches are kept.
					if (criteria.FolderRecurse)
					{
						// possibly remove it because it is not a subfolder
						if (!FolderPath.StartsWith(result[i].Folder, criteria.Folder))
						{
							result.RemoveAt(i);
						}
					}
					else
					{
						if (result[i].Folder != criteria.Folder)
						{
							// remove it because it is not the specified folder
							result.RemoveAt(i);
						}
					}
				}
			}
		}
	}

	// Optimized for MessageId-only lists
	protected struct MidFolderPair
	{
		/// <summary>
		/// Pairs a MailID with its FolderID as returned by InternalGetFolderIDsForMids.
		/// </summary>
		public long Mid;
		public long FolderID;

		public MidFolderPair(long mid, long folderID)
		{
			Mid = mid;
			FolderID = folderID;
		}
	}

	/// <summary>
	/// Orders search hits by mid ascending; used for the sort and the binary search in
	/// MessageSearchViaIndex.
	/// </summary>
	private class MidComparer : IComparer<SearchResultItem>
	{
		public int Compare(SearchResultItem x, SearchResultItem y)
		{
			return x.Mid.CompareTo(y.Mid);
		}
	}


	/// <summary>
	/// Orders search hits by mid ascending.
	/// </summary>
	protected class MidOrderComparer : IComparer<SearchResultItem>
	{
		public int Compare(SearchResultItem x, SearchResultItem y)
		{
			return x.Mid.CompareTo(y.Mid);
		}
	}

	/// <summary>
	/// Detail level passed to MessageRetrieve together with includeMimeEntity.
	/// </summary>
	public enum MimeDetailLevel
	{
		None = 0,
		Body = 1,
		All = 2
	}

	public void IndexRebuild_CreateNew_Exclusive(string folder)
	{
		// The whole rebuild holds _searchIndexesLock. The folder is looked up as given, not
		// reduced to its root, and an unknown folder returns. All indexes are closed so files can
		// be deleted, the old index's data and SearchIndex row are removed in one commit, the rest
		// are reopened, and a new empty index is created with the old ID.
		lock (_searchIndexesLock)
		{
			// delete existing index. Index MUST be closed before!
			ProgressReporter.WriteLine("Deleting the old index...");

			int? searchIndexID = null;
			using (var tx = CreateTransaction(true))
			{
				var searchIndex = _searchIndexManager[folder];
				if (searchIndex == null)
				{
					return;
				}

				searchIndexID = searchIndex.SearchIndexID;

				// close and dispose all of them to be able to physically delete the index, and later create a new one
				_searchIndexManager.CloseAll();

				// delete files and in-memory from the database
				searchIndex.DeleteSearchIndexData(tx);
				// Removes every SearchIndex row with this folder as its Name.
				this.DeleteSearchIndexByFolder(tx, folder);

				tx.Commit();
			}

			this.OpenSearchIndexes();

			// create a new/empty index
			ProgressReporter.WriteLine("Creating a new index...");

			this.SearchIndexNeeded(folder, true, searchIndexID);
		}
	}

	private void DeleteSearchIndexByFolder(DatabaseTransaction tx, string folder)
	{
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "DELETE FROM SearchIndex WHERE Name = @Folder";
			tx.AddParameterWithValue(command, "@Folder", folder);
			command.ExecuteNonQuery();
		}
	}

	public void IndexRebuild_Fill(Guid terminalID, string folder, ProgressContext progressContext)
	{
		// Refills an index for a root folder only; a subfolder throws ArgumentException. Messages
		// of every folder under the root are indexed up to four at a time. Messages that time out
		// are retried one by one at the end, after which the index is compacted. Cancellation or a
		// failed compaction marks the index for rebuild and rethrows.
		ProgressReporter.WriteLine("Initializing index rebuild...");

		var v = _host.Properties["system.archiving.indexAttachments"] ?? "";
		var indexAttachments = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		ProgressReporter.WriteLine("Rebuilding index...");

		var searchIndex = this.SearchIndexNeeded(folder, false);

		try
		{
			if (FolderGetUserFolderByFolder(folder) != folder)
			{
				throw new ArgumentException("Only root level folders can be reindexed", folder);
			}

			// Collects the IDs of every folder under the root, so messages in subfolders are also
			// reindexed.
			var folderIds = _folderManager.GetKnownFolderIDsByFolder(folder);
			List<long> messageList;

			using (var tx = CreateTransaction(false))
			{
				messageList = this.GetMessageListByFolderIds(tx, folderIds);
				tx.Commit();
			}

			int total = messageList.Count;

			ProgressReporter.WriteLine(total.ToString(CultureInfo.CurrentCulture) + " messages are about to be added to the index.");
			ProgressReporter.WriteLine("Indexing...");

			int maxDegreeOfParallelism = 4;
			int messageCounter = 0;
			var timedOutMessages = new List<long>();

			CultureHelper.ForEach(messageList, maxDegreeOfParallelism,
				mid =>
				{
					// Each worker attaches to the caller's terminal so progress and cancellation
					// reach the requesting session from worker threads, and it detaches in
					// finally.
					ProgressReporter.Attach(terminalID);
					ProgressReporter.SafeToCancel();

					try
					{
						// throwTimeOutException true lets a timeout escape, so the message can be
						// queued for the retry pass below instead of being marked as a rebuild
						// failure.
						this.InternalReindexMessage(indexAttachments, searchIndex, mid, deleteThenAdd: false, throwTimeOutException: true);
						Interlocked.Increment(ref messageCounter);
					}
					catch (TimeoutException)
					{
						// Several workers may add at once, so the shared list is locked.
						lock (timedOutMessages)
						{
							timedOutMessages.Add(mid);
						}
						Logger.Warn($"Fast Indexing of message {searchIndex.FileGroup.FileGroupID}:{mid} failed, added into memory-based retry queue to attempt again later.");
					}
					finally
					{
						ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(messageCounter, messageList.Count));
						ProgressReporter.Detach(false);
					}
				}
			);

			// The retry pass runs sequentially and passes false, so a second timeout inside the
			// index write marks the index for rebuild instead of throwing. messageCounter is
			// raised after each call, whatever its result.
			if (timedOutMessages.Count != 0)
			{
				foreach (var timedOutMessageId in timedOutMessages)
				{
					ProgressReporter.SafeToCancel();

					try
					{
						this.InternalReindexMessage(indexAttachments, searchIndex, timedOutMessageId, deleteThenAdd: false, throwTimeOutException: false); // now retry, but allow giving up
						messageCounter++;
					}
					finally
					{
						ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(messageCounter, messageList.Count));
					}
				}
			}

			ProgressReporter.SetPercentProgress(100);

			ProgressReporter.WriteLine(messageCounter.ToString(CultureInfo.CurrentCulture) + " messages indexed. Optimizing...");

			try
			{
				// Compaction after a full refill; a failure here marks the index for rebuild and
				// is rethrown.
				searchIndex.PubWrite_Compact();
			}
			catch (Exception ex)
			{
				Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
				Logger.Exception("SearchIndex.PubWrite_Compact", ex);
				this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
				throw;
			}
		}
		catch (ServerCancelledException e)
		{
			Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
			Logger.ExceptionInContext("FileGroup", e, "IndexRebuild_Fill", 2212);
			this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
			throw;
		}
	}

	protected List<long> GetMessageListByFolderIds(DatabaseTransaction tx, List<long> folderIds)
	{
		// Folder IDs are turned into comma-separated chunks by the derived CreateCommaLists, and
		// each chunk becomes one IN query whose MailIDs are appended in reader order.
		var ids = new List<long>();

		foreach (var folderIdList in this.CreateCommaLists(folderIds))
		{
			using (var command = tx.CreateCommand())
			{
				command.CommandText = "SELECT MailID FROM Mail WHERE FolderID IN (" + folderIdList + ")";

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						ids.Add(reader.GetInt64(0));
					}
				}
			}
		}

		return ids;
	}

	private bool InternalReindexMessage(long mid, bool deleteThenAdd)
	{
		// Finds the message's current root index, creating it if needed, and delegates. A mid with
		// no Mail row returns false before any index work.
		var v = this._host.Properties["system.archiving.indexAttachments"] ?? "";
		var indexAttachments = v.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

		long folderID;

		using (var tx = CreateTransaction(false))
		{
			folderID = this.MessageGetFolderID(tx, mid, throwOnError: false);

			if (folderID < 0)
			{
				return false;
			}

			tx.Commit();
		}

		var archive = FolderGetUserFolderByFolder(this._folderManager[folderID]);
		var searchIndex = this.SearchIndexNeeded(archive, true);

		return InternalReindexMessage(indexAttachments, searchIndex, mid, deleteThenAdd, throwTimeOutException: false);
	}

	private bool InternalReindexMessage(string[] indexAttachments, SearchIndexBase searchIndex, long mid, bool deleteThenAdd, bool throwTimeOutException)
	{
		// Returns false for a corrupt message or an unexpected error. Timeouts and cancellation
		// propagate. An index write failure that is not rethrown marks the index for rebuild, and
		// the method still returns true.
		try
		{
			Logger.Info($"Reindexing message {_fileGroupID}:{mid}.");

			MessageArchiveInfo archiveInfo;
			EmailValidator mimeEntity;

			this.MessageRetrieve(mid, true, MimeDetailLevel.All, out archiveInfo, out mimeEntity);

			try
			{
				// read message
				if (mimeEntity.RecursiveHasErrors())
				{
					// Any error flag in the tree, such as a missing header or missing data, skips
					// indexing.
					ProgressReporter.WriteLine("    Corrupt message found. Please check integrity.");
					return false;
				}

				// A message the indexer cannot parse directly is serialized and parsed again. The
				// original tree is disposed first, and the variable then holds the new one, which
				// the finally block disposes.
				if (!MsgConverter.IsParsableForDisplayOrIndex(mimeEntity))
				{
					using (var rawMail = new MSMemoryStream())
					{
						// We rely on the fact that always Base64 or 7Bit encoding is used when serializing a MimeEntity into a temporary file.
						// So, we can disable qp encoding as we don't need it and it might result in poor index quality of Bengali messages.
						new MimeBuilder().Build(rawMail, mimeEntity, true, null);

						DisposeHelper.DisposeAndNull(ref mimeEntity);
						mimeEntity = MsgConverter.MakeParsableForDisplayOrIndex(rawMail);
					}
				}

				bool indexPDFAttachments = this._host.Properties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false;

				using (var indexData = MessageIndexInfo.Create(new MessageReferenceImpl(_fileGroupID, mid, mimeEntity), indexAttachments, indexPDFAttachments))
				{
					try
					{
						// With deleteThenAdd the old entry is removed first, so a changed message
						// does not appear twice in the index.
						if (deleteThenAdd)
						{
							// remove old information from the search index
							searchIndex.PubWrite_MessageDelete(mid);
						}

						// insert new information to the search index
						searchIndex.PubWrite_MessageWrite(indexData, archiveInfo);
					}
					catch (Exception ex)
					{
						// Only the parallel refill asks for timeouts to escape; every other caller
						// gets a rebuild flag instead.
						if (throwTimeOutException && ex is TimeoutException)
						{
							throw;
						}

						Logger.Error($"Unable to write message {_fileGroupID}:{mid} to the search index.");
						Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
						Logger.Exception("SearchIndex.PubWrite_MessageWrite", ex);
						this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
					}
				}
			}
			finally
			{
				DisposeHelper.DisposeAndNull(ref mimeEntity);
			}

			return true;
		}
		catch (ServerCancelledException)
		{
			// Cancellation is passed on unchanged so the surrounding operation stops.
			throw;
		}
		catch (TimeoutException e)
		{
			Logger.Exception("FolderReindex/foreach", e);
			throw;
		}
		catch (Exception ex)
		{
			// Other errors only log and return false, letting bulk reindexing continue with the
			// next message.
			Logger.Exception("FolderReindex/foreach", ex);
			return false;
		}
	}

	public List<long> GetMailIDs(long? beginningMid = null)
	{
		// Returns MailIDs in ascending order, optionally from beginningMid inclusive; with 5 and
		// MailIDs 3, 5, 9 the result is 5, 9.
		var result = new List<long>();

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			var whereClause = beginningMid.HasValue ? " WHERE MailID >= @MailID " : "";

			command.CommandText = $"SELECT MailID FROM Mail {whereClause} ORDER BY MailID";

			if (beginningMid.HasValue)
				tx.AddParameterWithValue(command, "@MailID", beginningMid.Value);

			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add(reader.GetInt64(0));
				}
			}

			tx.Commit();
		}

		return result;
	}

	public void VerifyMessage(long mid, bool includeIndex, Action<string> errorCallback)
	{
		// Loads the full message, which sets error flags on parts whose header or data cannot be
		// read, and reports those through the callback. With includeIndex it also checks the root
		// index, and a missing index or a message missing from it throws instead of using the
		// callback.
		MessageArchiveInfo archiveInfo;
		EmailValidator mimeEntity;

		this.MessageRetrieve(mid, true, MimeDetailLevel.All, out archiveInfo, out mimeEntity);

		try
		{
			this.VerifyMimeEntity(mimeEntity, errorCallback);
		}
		finally
		{
			DisposeHelper.DisposeAndNull(ref mimeEntity);
		}

		if (includeIndex)
		{
			var searchIndex = this.SearchIndexNeeded(archiveInfo.Folder, false);

			if (searchIndex == null)
			{
				throw new Exception("The search index does not exist.");
			}

			try
			{
				if (!searchIndex.PubRead_VerifyMessage(mid))
				{
					throw new Exception("The message does not exist in the index.");
				}
			}
			catch (SearchIndexException e)
			{
				if (e.NeedsRebuild)
				{
					Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
					Logger.Exception("SearchIndex.PubRead_VerifyMessage", e);
					this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
				}

				throw;
			}
		}
	}

	public void VerifyRecoveryRecords(Action<string> errorCallback)
	{
		// Verification runs only when recovery records are written and both upgrade milestones are
		// recorded as global properties; otherwise it just prints why it skipped.
		if (!WriteRecoveryRecords)
		{
			return;
		}

		if (GetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2") == null)
		{
			ProgressReporter.WriteLine("Recovery records will not be verified, Milestone 2018 RRV2 not reached.");
			return;
		}

		if (GetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK") == null)
		{
			ProgressReporter.WriteLine("Recovery records will not be verified, Milestone 2024 RROK not reached.");
			return;
		}

		// step 1: verify prop-file
		bool errorPropFile = false;

		ProgressReporter.WriteLine("Checking property file rr.prop");

		// Step 1 compares rr.prop with the database. Missing or differing version and identity
		// values are reported through the callback, but verification continues with the ranges.
		var recoveryRecordProperties = _recoveryRecordStore.ReadRecoveryProperties();
		var fileFgDbVersion = recoveryRecordProperties["dbversion"];
		var fileFgIdent = recoveryRecordProperties["fileGroup.identity"];
		var dbFgDbVersion = this.GetGlobalProperty("dbversion");
		var dbFgIdent = this.GetGlobalProperty("fileGroup.identity");

		if (fileFgDbVersion == null)
		{
			errorPropFile = true;
			errorCallback("Database version is missing in the property file rr.prop.");
		}
		else if (fileFgDbVersion != dbFgDbVersion)
		{
			errorPropFile = true;
			errorCallback("Database version of the property file rr.prop (" + fileFgDbVersion + ") differs from the database version of the database (" + dbFgDbVersion + ").");
		}

		if (fileFgIdent == null)
		{
			errorPropFile = true;
			errorCallback("Archive Store Identity is missing in property file rr.prop.");
		}
		else if (fileFgIdent != dbFgIdent)
		{
			errorPropFile = true;
			errorCallback("Archive Store Identity of the property file rr.prop (" + fileFgIdent + ") differs from the Archive Store Identity of the database (" + dbFgIdent + ")");
		}

		if (errorPropFile)
		{
			ProgressReporter.WriteLine("The property file rr.prop seems to be out of sync with your database. Please recreate recovery records for this archive store.");
		}
		else
		{
			ProgressReporter.WriteLine("Property file rr.prop ok.");
		}

		// step 2: verify the ranges
		var maxMid = this.GetMaxMid();

		// Step 2 walks fixed MailID ranges of MidsPerFile starting at 0 up to the highest MailID.
		// For example, if MidsPerFile were 1000 and the highest MailID 2500, the ranges are 0-999,
		// 1000-1999 and 2000-2999. Ranges with no mail are skipped, and an error in one range is
		// reported and does not stop the rest.
		for (var i = (long)0; i <= maxMid; i += RecoveryRecordStore.MidsPerFile)
		{
			ProgressReporter.SafeToCancel();
			var firstMid = i;
			var lastMid = i + RecoveryRecordStore.MidsPerFile - 1;

			ProgressReporter.WriteLine($"Verifying Mid Range {firstMid} - {lastMid}");
			using (ProgressReporter.Indent())
			{
				List<ArchivedMessageRecord> fromTheDatabase = null;
				List<ArchivedMessageRecord> fromRrFiles = null;

				try
				{
					fromTheDatabase = this.GetRecoveryRecordsForMids(firstMid, lastMid).ToList();
				}
				catch (Exception e)
				{
					errorCallback("Can't read Mail Data for Mails from Database." + Environment.NewLine + " - Exception : " + e.Message);
					continue;
				}

				if (fromTheDatabase.Count == 0)
				{
					continue; // skip mid range, no messages were found / nothing left to verify
				}

				// lastMid is narrowed to the highest mid actually present, so the recovery files
				// are read over the same range as the database.
				lastMid = fromTheDatabase.Max(x => x.Mid);

				try
				{
					fromRrFiles = _recoveryRecordStore.ReadAllEntries(firstMid, lastMid, false).ToList();
				}
				catch (Exception e)
				{
					errorCallback("Can't read Mail Data for Mails from recovery files. Please recreate recovery record for this archive store." + Environment.NewLine + " - Exception : " + e.Message);
					continue;
				}

				// Compares record by record, in mid order from the database, using
				// ArchivedMessageRecord's equality.
				if (!fromTheDatabase.SequenceEqual(fromRrFiles))
				{
					errorCallback("Database and Recovery Records are not in sync. Please recreate recovery record for this archive store.");
					continue;
				}

				ProgressReporter.WriteLine("Range ok.");
			}
		}
	}

	private MessageInfoList GetMessageInfos(DatabaseTransaction tx)
	{
		// Lists every Mail row with its folder path, tagged with this file group's ID.
		var result = new MessageInfoList();

		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT MailID, FolderID FROM Mail";

			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					var message = new MessageInfo();
					message.Gid = this.FileGroupID;
					message.Mid = reader.GetInt64(0);
					message.Folder = _folderManager[reader.GetInt64(1)];
					result.Add(message);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Return all container entries that are still referenced by messages, MIME entities and recovery records.
	/// This is used for compaction: all referenced entries must be kept, no one else.
	/// </summary>
	protected Dictionary<long, BitArray> GetKeepEntries(int entryTableSize)
	{
		// Builds, per container, a bit set of the entries still referenced by recovery records
		// (Mail.RRContainer/RREntry) and by MIME content and headers; compaction keeps exactly
		// these entries. For example, rows (7,3), (7,9) and (8,1) give container 7 with bits 3 and
		// 9 set and container 8 with bit 1 set.
		var result = new Dictionary<long, BitArray>();

		long cnt = 0L;
		int ent = 0;
		long hCnt = 0L;
		int hEnt = 0;

		BitArray flags = null;
		long lastCnt = -1L;

		using (var tx = CreateTransaction(false))
		{
			using (var command = tx.CreateCommand())
			{
				command.CommandText = "SELECT RRContainer, RREntry FROM Mail";

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						if (!reader.IsDBNull(0)) // mail has already a recovery info --> can copy entry forward
						{
							cnt = reader.GetInt64(0);
							ent = reader.GetInt32(1);

							// lastCnt caches the current container, so consecutive rows from the
							// same container reuse the bit set already in flags without a
							// dictionary lookup.
							if (lastCnt != cnt)
							{
								if (!result.TryGetValue(cnt, out flags))
								{
									flags = new BitArray(entryTableSize);
									result[cnt] = flags;
								}

								lastCnt = cnt;
							}

							// Every entry position must be below entryTableSize, because BitArray
							// throws for indexes outside its length.
							flags[ent] = true;
						}
					}
				}
			}

			using (var command = tx.CreateCommand())
			{
				command.CommandText = "SELECT ContentContainer, ContentEntry, HeaderContainer, HeaderEntry FROM MimeEntity";

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						if (!reader.IsDBNull(0))  // mail has content data stored --> copy over
						{
							cnt = reader.GetInt64(0);
							ent = reader.GetInt32(1);

							if (lastCnt != cnt)
							{
								if (!result.TryGetValue(cnt, out flags))
								{
									flags = new BitArray(entryTableSize);
									result[cnt] = flags;
								}

								lastCnt = cnt;
							}

							flags[ent] = true;
						}

						if (!reader.IsDBNull(2))  // mail has header data stored --> copy over
						{
							hCnt = reader.GetInt64(2);
							hEnt = reader.GetInt32(3);

							// Header locations share lastCnt and flags with content locations, so
							// switching between the two containers keeps flags pointing at the
							// right bit set.
							if (lastCnt != hCnt)
							{
								if (!result.TryGetValue(hCnt, out flags))
								{
									flags = new BitArray(entryTableSize);
									result[hCnt] = flags;
								}

								lastCnt = hCnt;
							}

							flags[hEnt] = true;
						}
					}
				}
			}

			tx.Commit();
		}

		return result;
	}

	private void VerifyMimeEntity(EmailValidator mimeEntity, Action<string> errorCallback)
	{
		// Walks the whole MIME tree and reports each part whose header or data failed to load,
		// naming the container file as "<container>.dat" and the entry number.
		if (EnumFlags.IsSet(mimeEntity.Errors, MimeEntityErrors.HeaderNotAvailable))
		{
			errorCallback(string.Format("Header for mime entity #{0} is not available. Container: {1}.dat, Entry #{2}.", mimeEntity.MimeEntityID, mimeEntity.HeaderContainer, mimeEntity.HeaderEntry));
		}

		if (EnumFlags.IsSet(mimeEntity.Errors, MimeEntityErrors.DataNotAvailable))
		{
			errorCallback(string.Format("Data for mime entity #{0} is not available. Container: {1}.dat, Entry #{2}.", mimeEntity.MimeEntityID, mimeEntity.ContentContainer, mimeEntity.ContentEntry));
		}

		foreach (var child in mimeEntity.ChildEntities)
		{
			this.VerifyMimeEntity(child, errorCallback);
		}
	}

	/// <summary>
	/// Bit flags for InternalCompact; All is 15, that is 1 | 2 | 4 | 8, meaning content, search
	/// indexes, database and recovery records.
	/// </summary>
	[Flags]
	protected enum CompactOptions
	{
		None = 0,
		Content = 1,
		SearchIndexes = 2,
		Database = 4,
		RecoveryRecords = 8,
		All = 15
	}

	public void Compact(bool databaseOnly)
	{
		// databaseOnly limits compaction to the database; otherwise every part is compacted.
		ProgressReporter.WriteLine("Compacting file group " + this._fileGroupID.ToString(CultureInfo.CurrentCulture) + "...");
		var progressContext = new ProgressContext();

		using (ProgressReporter.Indent())
		{
			InternalCompact(databaseOnly ? CompactOptions.Database : CompactOptions.All, progressContext);
		}

		ProgressReporter.SetPercentProgress(100);
		ProgressReporter.WriteLine("Finished. ");
	}

	private void InternalCompactContent(ProgressContext progressContext)
	{
		// Content kept in a database is compacted by one call with container 0 and no keep map.
		// For file containers, each one is compacted with the bit set of entries still referenced.
		// A container that nothing references gets a null keep map.
		if (_useDatabaseForContent)
		{
			_contentStorage.Compact(0L, null);
		}
		else
		{
			ProgressReporter.WriteLine("Compacting folder 'Content'...");

			using (ProgressReporter.Indent())
			{
				var containers = _contentStorage.GetAllContainers();
				// CompressMinSize (1024) is passed as the bit set length, so each container's keep
				// map covers entry positions 0 to 1023.
				var entryCntAndSize = this.GetKeepEntries(CompressMinSize); // key = container value = range of bits

				var containerCount = containers.Count();
				int containerCounter = 0;

				foreach (var container in containers.Keys)
				{
					ProgressReporter.WriteLine("Compacting container file '" + container.ToString(CultureInfo.CurrentCulture) + ".dat'...");
					using (ProgressReporter.Indent())
					{
						BitArray keep;
						entryCntAndSize.TryGetValue(container, out keep);

						_contentStorage.Compact(container, keep);
					}

					ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(++containerCounter, containerCount));
				}

				ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(1, 1));
			}
		}
	}

	protected void InternalCompact(CompactOptions options, ProgressContext progressContext)
	{
		// Each selected step gets an equal share of the progress. Recovery records count as a step
		// only when they are written. For example, All with recovery records gives four shares:
		// content 0, search indexes 1, the database reports 3 of 4 on completion, and recovery
		// records take share 3.
		int numberOfActions = 0;

		if (EnumFlags.IsSet(options, CompactOptions.Content))
		{
			numberOfActions++;
		}

		if (EnumFlags.IsSet(options, CompactOptions.SearchIndexes))
		{
			numberOfActions++;
		}

		if (EnumFlags.IsSet(options, CompactOptions.Database))
		{
			numberOfActions++;
		}

		if (this.WriteRecoveryRecords && EnumFlags.IsSet(options, CompactOptions.RecoveryRecords))
		{
			numberOfActions++;
		}

		int currentAction = 0;

		if (EnumFlags.IsSet(options, CompactOptions.Content))
		{
			this.InternalCompactContent(progressContext.GetChildContext(currentAction++, numberOfActions));
		}

		if (EnumFlags.IsSet(options, CompactOptions.SearchIndexes))
		{
			ProgressContext searchIndexesProgress = progressContext.GetChildContext(currentAction++, numberOfActions);

			lock (_searchIndexesLock)
			{
				int searchIndexesCount = _searchIndexManager.Count();
				int searchIndexesCounter = 0;

				// A failed index compaction marks that index for rebuild and moves on to the next
				// one.
				foreach (var searchIndex in _searchIndexManager)
				{
					ProgressReporter.WriteLine("Compacting search index " + searchIndex.SearchIndexID.ToString(CultureInfo.CurrentCulture));
					var indent = ProgressReporter.Indent();

					try
					{
						searchIndex.PubWrite_Compact();
					}
					catch (Exception ex)
					{
						Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
						Logger.Exception("SearchIndex.PubWrite_Compact", ex);
						this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
					}
					finally
					{
						indent?.Dispose();
					}

					ProgressReporter.SetPercentProgress(searchIndexesProgress.GetProgressPercentage(++searchIndexesCounter, searchIndexesCount));
				}
			}
		}

		if (EnumFlags.IsSet(options, CompactOptions.Database))
		{
			ProgressReporter.WriteLine("Compacting database...");
			var indent = ProgressReporter.Indent();
			try
			{
				// The database step has no child progress context; progress jumps once the derived
				// compaction returns.
				this.InternalCompactDatabase(ProgressReporter.GetThreadsafeWriteLineCallback());
				currentAction++;
			}
			finally
			{
				indent?.Dispose();
			}

			ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(currentAction, numberOfActions));
		}

		// Unlike the counting above, this check ignores WriteRecoveryRecords;
		// InternalCompactRecoveryRecords returns early by itself when recovery records are off.
		if (EnumFlags.IsSet(options, CompactOptions.RecoveryRecords))
		{
			this.InternalCompactRecoveryRecords(progressContext.GetChildContext(currentAction++, numberOfActions));
		}

		ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(1, 1));
	}

	public void InternalCompactRecoveryRecords(ProgressContext progressContext)
	{
		// Progress, output lines and cancellation checks are driven by the store's compaction
		// callback; each callback reports current out of max and checks for cancellation.
		if (!this.WriteRecoveryRecords)
		{
			return;
		}

		ProgressReporter.WriteLine("Compacting recovery records...");
		var indent = ProgressReporter.Indent();

		using (indent)
		{
			_recoveryRecordStore.Compact((line, current, max, error) =>
			{
				ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(current, max));
				ProgressReporter.WriteLine(line);
				ProgressReporter.SafeToCancel();
			});
		}
	}

	public void MessageSearchViaDatabase(string folder, bool recurse, DateTime? dateRangeFrom, DateTime? dateRangeTo, DateTime? archiveDateRangeFrom, DateTime? archiveDateRangeTo, long? sizeMin, long? sizeMax, SearchResult2 result, bool idsOnly)
	{
		// With recurse, every known folder ID under the folder is searched, sorted. Without it,
		// only that folder is searched, and an unknown folder adds nothing. With no folder, the
		// whole store is searched with an empty ID list. Each comma chunk runs in its own read
		// transaction, and the items the query overload returns get their display fields completed
		// after that transaction ends.
		List<SearchResultItem> records;

		// determine the folders to search in
		List<long> folderIds = null;
		if (!string.IsNullOrEmpty(folder))
		{
			if (recurse)
			{
				folderIds = new List<long>(_folderManager.GetKnownFolderIDsByFolder(folder));
				folderIds.Sort();
			}
			else
			{
				if (!_folderManager.IsKnownFolder(folder))
				{
					return;
				}

				folderIds = new List<long>();
				folderIds.Add(_folderManager[folder]);
			}
		}

		if (folderIds != null)
		{
			foreach (var fids in this.CreateCommaLists(folderIds))
			{
				using (var tx = this.CreateTransaction(false))
				{
					records = this.MessageSearchViaDatabase(tx, fids, dateRangeFrom, dateRangeTo, archiveDateRangeFrom, archiveDateRangeTo, sizeMin, sizeMax, result, idsOnly);
					tx.Commit();
				}
				if (records.Count > 0)
					this.InternalCompatibilityCompleteDisplayFields(records);
			}
		}
		else
		{
			using (var tx = this.CreateTransaction(false))
			{
				records = this.MessageSearchViaDatabase(tx, string.Empty, dateRangeFrom, dateRangeTo, archiveDateRangeFrom, archiveDateRangeTo, sizeMin, sizeMax, result, idsOnly);
				tx.Commit();

			}
			if (records.Count > 0)
				this.InternalCompatibilityCompleteDisplayFields(records);
		}
	}

	/// <summary>
	/// Searches messages by their Message-ID. Only available to administrators.
	/// </summary>
	public void MessageSearchByMessageId(string messageId, string folder, bool recurse, SearchResult2 result, bool idsOnly, bool isAdmin)
	{
		// Folder selection matches MessageSearchViaDatabase; the query matches Message-ID exactly,
		// and every matching row is appended to result.
		if (!isAdmin)
		{
			return; // security reasons. Exclude users else we could disclose if a message is in the archive or not
		}

		// determine the folders to search in
		List<long> folderIds = null;
		if (!string.IsNullOrEmpty(folder))
		{
			if (recurse)
			{
				folderIds = new List<long>(_folderManager.GetKnownFolderIDsByFolder(folder));
				folderIds.Sort();
			}
			else
			{
				if (!_folderManager.IsKnownFolder(folder))
				{
					return;
				}

				folderIds = new List<long> { _folderManager[folder] };
			}
		}

		if (folderIds != null)
		{
			foreach (var fids in this.CreateCommaLists(folderIds))
			{
				List<SearchResultItem> records;
				using (var tx = this.CreateTransaction(false))
				{
					records = this.MessageSearchByMessageId(tx, messageId, fids, result, idsOnly);
					tx.Commit();
				}
				if (records.Count > 0)
					this.InternalCompatibilityCompleteDisplayFields(records);
			}
		}
		else
		{
			List<SearchResultItem> records;
			using (var tx = this.CreateTransaction(false))
			{
				records = this.MessageSearchByMessageId(tx, messageId, string.Empty, result, idsOnly);
				tx.Commit();
			}
			if (records.Count > 0)
				this.InternalCompatibilityCompleteDisplayFields(records);
		}
	}

	private List<SearchResultItem> MessageSearchByMessageId(DatabaseTransaction tx, string messageId, string folderIDs, SearchResult2 result, bool idsOnly)
	{
		// One folder ID becomes "= id", several an IN list. Every row goes into result, but only
		// full rows missing a subject or From/To are returned for completion, so with idsOnly the
		// returned list stays empty.
		var records = new List<SearchResultItem>();

		using (var command = tx.CreateCommand())
		{
			if (idsOnly)
			{
				command.CommandText = "SELECT MailID FROM Mail WHERE MESSAGEID = @MessageId";
			}
			else
			{
				command.CommandText = "SELECT MailID, FolderID, \"DATE\", \"ARCDATE\", Flags, DisplaySubject, DisplayFromOrTo FROM Mail WHERE MESSAGEID = @MessageId";
			}

			tx.AddParameterWithValue(command, "@MessageId", messageId);

			if (!string.IsNullOrEmpty(folderIDs))
			{
				if (folderIDs.IndexOf(',') == -1)
				{
					command.CommandText += " AND FolderID = " + folderIDs;
				}
				else
				{
					command.CommandText += " AND FolderID IN (" + folderIDs + ")";
				}
			}

			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					var item = new SearchResultItem();
					item.Gid = this.FileGroupID;
					item.Mid = reader.GetInt64(0);
					if (!idsOnly)
					{
						item.Folder = _folderManager[reader.GetInt64(1)];
						item.Date = reader.GetDateTime(2);
						item.ArcDate = reader.GetDateTime(3);
						item.Flags = (MessageFlags)reader.GetInt32(4);
						item.Subject = reader[5] as string;
						item.FromOrTo = reader[6] as string;

						if (item.Subject == null || item.FromOrTo == null)
							records.Add(item);
					}
					result.Add(item);
				}
			}
		}

		return records;
	}

	public void IndexList(IndexInfoList list)
	{
		// Appends the index list including file sizes and existence.
		list.AddRange(this.IndexList(includeFileInfo: true));
	}

	public IndexInfoList IndexList(bool includeFileInfo = true)
	{
		// Reads every SearchIndex row under the lock, fills in file sizes from the open indexes
		// when asked, and marks indexes for rebuild. It also recomputes the lock-free rebuild
		// flag, which this method alone can clear.
		var result = new IndexInfoList();

		lock (_searchIndexesLock)
		{
			using (var tx = this.CreateTransaction(false))
			using (var command = tx.CreateCommand())
			{
				command.CommandText = "SELECT SearchIndexID, Name, NeedsRebuild, Version FROM SearchIndex";

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var searchIndex = new IndexInfo();
						searchIndex.FileGroupID = this.FileGroupID;
						searchIndex.SearchIndexID = reader.GetInt32(0);
						searchIndex.FolderFullName = reader.GetString(1);
						searchIndex.RebuildRequired = (reader.GetInt16(2) == 1);
						searchIndex.Version = reader.GetInt16(3);
						searchIndex.FileSize = 0;
						searchIndex.FileExists = false;
						// The file name is derived from the index ID, not the folder, so renaming
						// a folder keeps the file.
						searchIndex.FileName = PasswordHasher.CreateIndexName(searchIndex.SearchIndexID) + ".dat";
						result.Add(searchIndex);
					}
				}

				tx.Commit();
			}

			if (includeFileInfo)
			{
				// Sizes are matched by index ID; an index whose file is not open keeps FileExists
				// false and size 0.
				foreach (var size in _searchIndexManager.GetSizes())
				{
					var match = result.Find(
						match2 =>
							match2.SearchIndexID == size.First &&
							match2.FileGroupID == this.FileGroupID);
					if (match != null)
					{
						match.FileSize = size.Second;
						match.FileExists = true;
					}
				}
			}

			// check for needed reindex operations
			var brokenIndexes = new List<IndexInfo>();
			foreach (var index in result)
			{
				if (!index.RebuildRequired)
				{
					// By C# precedence this reads (includeFileInfo && !FileExists) || Version < 2.
					// A missing file therefore counts only when file information was gathered,
					// while any version below 2 always triggers a rebuild, which is also stored in
					// the database.
					if (includeFileInfo && !index.FileExists || index.Version < 2)
					{
						index.RebuildRequired = true;
						Logger.Error($"SearchIndex {_fileGroupID}:{index.SearchIndexID}:{index.FolderFullName} is set to needsRebuild. SearchIndex is too old.");

						SearchIndexSetNeedsRebuild(index.SearchIndexID, true);
					}
				}

				if ( index.RebuildRequired )
				{
					brokenIndexes.Add(index);
				}

			}
			// True exactly when at least one index needs a rebuild after the checks above, so a
			// clean list clears the flag.
			_lockFreeIxRebuildRequired = brokenIndexes.Count > 0;

			// Mark FoldersToIndex
			foreach (var index in result)
			{
				// Recommended covers required rebuilds and any version other than 2. For example,
				// a version 3 index with its file present is not required to rebuild but is
				// recommended.
				index.RebuildRecommended = index.RebuildRequired || !(index.Version == 2);
			}
		}

		return result;
	}

	protected static void InternalGetDisplayFieldValues(EmailValidator mimeEntity, bool isSent, out string displaySubject, out string displayFromOrTo)
	{
		// The subject is cut to 255 characters; a null subject becomes empty.
		displaySubject = mimeEntity.Subject ?? string.Empty;
		if (displaySubject.Length > 255)
		{
			displaySubject = displaySubject.Substring(0, 255);
		}

		AddressList recipients;

		// Sent messages show To. Received messages show From, and Sender only when From is null or
		// empty.
		if (isSent)
		{
			recipients = mimeEntity.To;
		}
		else
		{
			recipients = mimeEntity.From;
			if (recipients == null || recipients.Count == 0)
			{
				recipients = mimeEntity.Sender;
			}
		}

		// At most the first three addresses are used. For example, five From addresses give "A; B;
		// C".
		int recipientCount = (recipients != null)
			? Math.Min(recipients.Count, 3)
			: 0;

		var sb = new StringBuilder();

		for (int i = 0; i < recipientCount; ++i)
		{
			var address = recipients[i];

			// DisplayName = "List, Address Book" <list@example.invalid>
			// Text shown in RalviRio = List, Address Book
			string displayName = StringNormalizer.Normalize(address.DisplayName);

			// Address = "List, Address Book" <list@example.invalid>
			// Text shown in RalviRio = list@example.invalid
			if (displayName == null)
			{
				// The normalized email address replaces a missing display name, and an address
				// with neither is skipped without adding a separator.
				displayName = StringNormalizer.Normalize(address.EmailAddress);
			}

			if (displayName != null)
			{
				if (sb.Length > 0)
					sb.Append("; ");

				sb.Append(displayName);
			}
		}

		displayFromOrTo = sb.ToString();

		// The joined text is also cut to 255 characters.
		if (displayFromOrTo.Length > 255)
		{
			displayFromOrTo = displayFromOrTo.Substring(0, 255);
		}
	}

	// from V7.3 and V7.5
	protected void UpgradeSearchIndex(ProgressContext progressContext)
	{
		// Runs once, guarded by a global property. The property is set after the archive-date pass
		// whether or not anything was reindexed, and search index compaction follows only when
		// that pass reports a reindex.
		int currentStep = 0;
		const int totalSteps = 2;

		// milestone 2018
		if (GetGlobalProperty("dbversion.milestone2018.searchindex") == null)
		{
			var reindexRequired = this.InternalUpgradeSearchIndexAddArcDate(progressContext.GetChildContext(currentStep++, totalSteps));
			SetGlobalProperty("dbversion.milestone2018.searchindex", DateTimeSerializer.Serialize(DateTime.UtcNow));

			if (reindexRequired)
			{
				InternalCompact(CompactOptions.SearchIndexes, progressContext.GetChildContext(currentStep++, totalSteps));
			}
		}
	}

	// from V7.3 and V7.5
	protected bool InternalUpgradeSearchIndexAddArcDate(ProgressContext progressContext)
	{
		// Pairs every folder, subfolders included, with its root's index, skipping folders without
		// an index and indexes already needing rebuild, and processes them in index ID order. For
		// each folder, its messages are listed and their archive dates are added to the index. It
		// returns true when any index reports that it reindexed.
		var folders = this.FolderList();
		var brokenIndexes = this.IndexList(includeFileInfo: true).Where(x => (x.RebuildRequired)).ToList();
		var indexes = folders
			.Select(f => new ValuePair<string, SearchIndexBase>(f, _searchIndexManager[FolderPath.ToPath(f)[0]]))
			.Where(a => a.Second != null && !brokenIndexes.Any(x => (x.SearchIndexID == a.Second.SearchIndexID))) // skip broken indexes
			.OrderBy(a => a.Second.SearchIndexID)
			.Select(a => new IdSearchIndexPair<long, int>(_folderManager[a.First], a.Second.SearchIndexID))
			.ToArray();

		var performedReindex = false;

		int count = 0;
		foreach (var item in indexes)
		{
			ProgressReporter.WriteLine(string.Format("Upgrading search index id {0} for folder id {1}", item.SearchIndexID, item.ID));
			var searchIndex = _searchIndexManager[item.SearchIndexID];
			var messagesToReindex = new MessageInfoList();

			// query list of messages
			this.MessageList(item.ID, false, messagesToReindex);

			// update the old SearchIndex with archivingdate
			performedReindex |= searchIndex.PubWrite_AddArchivingDate(messagesToReindex);

			// The counter is read before it is raised, so with n folders the last report is (n-1)
			// of n.
			ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(count++, indexes.Length));
		}

		return performedReindex;
	}

	protected void UpgradeRecoveryRecordStore(ProgressContext progressContext)
	{
		// If either milestone is missing, all recovery records are recreated, ignoring
		// NeedsUpgrade, and both milestones are then stamped with the same timestamp.
		var globalPropertyRRV2 = this.GetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2");
		var globalPropertyRROK = this.GetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK");

		if (globalPropertyRRV2 == null /*Milestone 2018*/ || globalPropertyRROK == null /*Milestone 2024*/)
		{
			// rewrite recovery records
			this.RecreateRecoveryRecords(progressContext, ignoreNeedsUpgrade: true);

			var serialized = DateTimeSerializer.Serialize(DateTime.UtcNow);

			this.SetGlobalProperty("dbversion.milestone2018.RecoveryRecordsV2", serialized);
			SetGlobalProperty("dbversion.milestone2024.RecoveryRecordsAreOK", serialized);
		}
	}

	/// <summary>
	/// Return true if this is a Firebird file group.
	/// </summary>
	public virtual bool IsFirebirdFileGroup => false;

	// Returns the service status without taking the archive store lock, so it can be queried while maintenance jobs are running.
	public void LockFreeGetServiceStatus(out bool fgUpgradeNeeded, out bool fgWriteProtected, out bool ixRebuildRequired)
	{
		// Reads only volatile flags and the read-only mode fixed at construction, so no lock is
		// needed.
		fgUpgradeNeeded = _lockFreeUpgradeNeeded;
		fgWriteProtected = _isReadOnly;
		ixRebuildRequired = _lockFreeIxRebuildRequired;
	}

	/// <summary>
	/// Test if the given messageId "wins" against all retention policies inside retentionPolicies and can be deleted as a result. 
	/// </summary>
	public bool RetentionPoliciesCanDeleteMessage(RetentionPolicies retentionPolicies, long mid, out RetentionPolicy retentionPolicy)
	{
		// No policies means the message may be deleted, with no deciding policy. Otherwise the
		// message's root index evaluates the policies for this mid alone, which stops at the first
		// decision. A may-delete decision returns true with that policy, a must-keep decision
		// returns false, and no matching policy returns true with null.
		if (retentionPolicies == null || retentionPolicies.Count == 0)
		{
			retentionPolicy = null;
			return true;
		}

		string folder = this.MessageGetFolder(mid, throwOnError: true);
		folder = FolderPath.ToPath(folder)[0];

		var searchIndex = _searchIndexManager[folder];

		if (searchIndex == null)
		{
			throw new ServerException("Search index not found.", ApiErrorCode.SearchIndexNotFound);
		}

		Dictionary<long, RetentionPolicy> mustkeep, maydelete;
		this.RetentionPoliciesProcessPerSearchIndex(retentionPolicies, searchIndex, mid, out mustkeep, out maydelete);

		if (maydelete.Count > 0)
		{
			retentionPolicy = maydelete[mid];
			return true;
		}

		if (mustkeep.Count > 0)
		{
			retentionPolicy = mustkeep[mid];
			return false;
		}

		retentionPolicy = null;
		return true;
	}

	public void RetentionPoliciesProcess(RetentionPolicies retentionPolicies, int searchIndexId, out Dictionary<long, RetentionPolicy> maydelete)
	{
		// Evaluates every matching message of one index. With no single mid, only delete policies
		// fill maydelete, and a missing index throws SearchIndexNotFound.
		var searchIndex = _searchIndexManager[searchIndexId];

		if (searchIndex == null)
		{
			throw new ServerException("Search index not found.", ApiErrorCode.SearchIndexNotFound);
		}

		Dictionary<long, RetentionPolicy> mustkeep;
		this.RetentionPoliciesProcessPerSearchIndex(retentionPolicies, searchIndex, null, out mustkeep, out maydelete);
	}

	public void RetentionPoliciesGetRetentionDetails(RetentionPolicies retentionPolicies, long mid, out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy)
	{
		// Loads only the archive data, without MIME, to find the message's root folder, whose
		// index then evaluates the policies.
		MessageArchiveInfo archiveInfo;
		EmailValidator mimeEntity;

		this.MessageRetrieve(mid, false, MimeDetailLevel.None, out archiveInfo, out mimeEntity);

		var userFolder = FolderPath.FromPath(new[] { FolderPath.ToPath(archiveInfo.Folder)[0] });
		var searchIndex = _searchIndexManager[userFolder];

		if (searchIndex == null)
		{
			throw new ServerException("Search index not found.", ApiErrorCode.SearchIndexNotFound);
		}

		this.RetentionPoliciesGetRetentionDetails(retentionPolicies, searchIndex, mid, archiveInfo, out keepPolicy, out maximumKeepPolicy, out deletePolicy);
	}

	private void RetentionPoliciesGetRetentionDetails(RetentionPolicies retentionPolicies, SearchIndexBase searchIndex, long mid, MessageArchiveInfo archiveInfo, out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy)
	{
		// Works on a deep copy, so the caller's policies are untouched. Each round finds the first
		// deciding policy among those left. The first decider becomes keepPolicy, a delete decider
		// ends the search as deletePolicy, and otherwise the decider and every policy before it
		// are removed before the next round.
		keepPolicy = null;
		deletePolicy = null;
		maximumKeepPolicy = null;

		if (retentionPolicies == null || retentionPolicies.Count == 0)
		{
			return;
		}

		var clonedRetentionPolicies = retentionPolicies.DeepCopy();
		clonedRetentionPolicies.ResetOrder();

		do
		{
			var decideByPolicy = DecidingPolicy(clonedRetentionPolicies);

			if (decideByPolicy == null)
			{
				return;
			}

			// When no delete policy exists, the first decider is the whole answer and the rest are
			// not evaluated.
			if (keepPolicy == null)
			{
				keepPolicy = decideByPolicy;

				if (!clonedRetentionPolicies.Any(p => p.Delete))
				{
					return;
				}
			}

			var messageDate = DateSelector.SelectDate(decideByPolicy.ReferenceDateType, archiveInfo);

			// policyKeepDate is the message date moved back by the policy's period; the maximum
			// keep date uses the current maximum policy, or interval None with period 0 when none
			// is set yet.
			var policyKeepDate = DateCalculator.DateAdd(decideByPolicy.PeriodInterval, -decideByPolicy.Period, messageDate);
			var maximumKeepDate = DateCalculator.DateAdd(maximumKeepPolicy?.PeriodInterval ?? DateInterval.None, -(maximumKeepPolicy?.Period ?? 0), messageDate);

			// A policy whose keep date is on or before the current maximum keep date becomes the
			// new maximum keep policy.
			if (policyKeepDate <= maximumKeepDate)
			{
				maximumKeepPolicy = decideByPolicy;
			}

			if (decideByPolicy.Delete)
			{
				deletePolicy = decideByPolicy;
				return;
			}

			clonedRetentionPolicies.RemoveRange(0, clonedRetentionPolicies.IndexOf(decideByPolicy) + 1);
		} while (clonedRetentionPolicies.Count > 0);

		// Without a delete policy deciding, no maximum keep policy is reported.
		maximumKeepPolicy = null;

		// Evaluates the remaining policies for this single mid and returns the policy that decided
		// it, or null when none matched.
		RetentionPolicy DecidingPolicy(RetentionPolicies policies)
		{
			Dictionary<long, RetentionPolicy> maydelete, mustkeep;
			this.RetentionPoliciesProcessPerSearchIndex(policies, searchIndex, mid, out mustkeep, out maydelete);

			if (maydelete.Count > 0)
			{
				return maydelete[mid];
			}

			if (mustkeep.Count > 0)
			{
				return mustkeep[mid];
			}

			return null;
		}
	}

	private void RetentionPoliciesProcessPerSearchIndex(RetentionPolicies retentionPolicies, SearchIndexBase searchIndex, long? mid, out Dictionary<long, RetentionPolicy> mustkeep, out Dictionary<long, RetentionPolicy> maydelete)
	{
		// store current time
		var now = DateTime.UtcNow;

		// The current time is taken once, so every policy in a run measures against the same
		// moment.
		mustkeep = new Dictionary<long, RetentionPolicy>();
		maydelete = new Dictionary<long, RetentionPolicy>();

		// process all retentionPolicies
		foreach (var policy in retentionPolicies.Where(x => x.Enabled).OrderBy(x => x.Order).ToList())
		{
			// Include and exclude archive names are normalized with FromPath so they compare with
			// the index's folder. A policy with both lists set throws.
			var includeArchives = policy.SearchCriteria?.IncludedArchives?.Select(archive => FolderPath.FromPath(new[] { archive })).ToArray();
			var excludeArchives = policy.SearchCriteria?.ExcludedArchives?.Select(archive => FolderPath.FromPath(new[] { archive })).ToArray();
			if (CollectionHelper.Anything(includeArchives) && CollectionHelper.Anything(excludeArchives))
			{
				// should never occur.
				throw new InvalidOperationException("The retention policy \"" + policy.Name + "\" illegally contains included and excluded archives at the same time.");
			}

			// check if policy applies to the archive provided
			if ((excludeArchives != null) && excludeArchives.Contains(searchIndex.Folder))
			{
				continue; // skip to the next policy
			}

			if ((includeArchives != null) && !includeArchives.Contains(searchIndex.Folder))
			{
				continue; // skip to the next policy
			}

			// load the desired messages according to the search criteria
			var messageSearchCriteria = (policy.SearchCriteria ?? new RetentionSearchCriteria()).ToMessageSearchCriteria();
			// The search runs on this index only. Archive dates are requested and administrator
			// scope is used, and with a mid the search is limited to that message.
			var messageList = new SearchResult2();
			try
			{
				searchIndex.PubRead_MessageSearch(messageSearchCriteria, messageList, idsOnly: false, archiveDateRequired: true, isAdminOrRetententionPolicy: true,
					gid: -1, mid: mid);
			}
			catch (SearchIndexException e)
			{
				if (e.NeedsRebuild)
				{
					Logger.Error($"SearchIndex {_fileGroupID}:{searchIndex.SearchIndexID}:{searchIndex.Folder} is set to needsRebuild.");
					Logger.Exception("SearchIndex.PubRead_MessageSearch", e);
					this.SearchIndexSetNeedsRebuild(searchIndex.SearchIndexID, true);
				}

				throw;
			}

			ProgressReporter.SafeToCancel();

			// Determine DateBorder according to Policy
			var borderDate = DateCalculator.DateAdd(policy.PeriodInterval, -policy.Period, now);

			// Now take all hits of a selection and decide if a message should be kept or could be deleted.
			foreach (var messageInfo in messageList)
			{
				// Policies are processed in Order, so the first policy that decides a message wins
				// and later policies never see it.
				if (maydelete.ContainsKey(messageInfo.Mid) || mustkeep.ContainsKey(messageInfo.Mid))
				{
					// There is no reason to process a single message identifier twice
					continue;
				}

				if (policy.ReferenceDateType == ReferenceDateType.ArchiveDate)
				{
					// With a period of 2 years, a message archived 3 years ago is older than the
					// border and becomes deletable, while one archived 1 year ago, or one with no
					// archive date, must be kept.
					if (!messageInfo.ArcDate.HasValue || (borderDate < messageInfo.ArcDate.Value))
					{
						mustkeep.Add(messageInfo.Mid, policy);
					}
					else if (policy.Delete || mid != null) // otherwise the policy would result in no action
					{
						maydelete.Add(messageInfo.Mid, policy);
					}
				}
				else if (policy.ReferenceDateType == ReferenceDateType.MessageDate)
				{
					// The same rule applied to the message date. A keep-only policy in bulk mode
					// claims only messages it must keep; older hits stay open for later policies.
					if (borderDate < messageInfo.Date)
					{
						mustkeep.Add(messageInfo.Mid, policy);
					}
					else if (policy.Delete || mid != null) // otherwise the policy would result in no action
					{
						maydelete.Add(messageInfo.Mid, policy);
					}
				}
				else
				{
					throw new InvalidEnumArgumentException();
				}

				// In single-mid mode the first decision ends the evaluation, so at most one entry
				// exists across both dictionaries.
				if (mid != null)
				{
					if (mustkeep.Count > 0 || maydelete.Count > 0)
					{
						return;
					}
				}
			}
		}
	}

	// Efficiently rewrite Recovery Records by sorting affected Mids by its numeric order before rewriting
	private void InternalRewriteRecoveryRecords(List<long> messageIDsToRewrite, bool delete = false)
	{
		// Sorts the caller's list in place in ascending order, then rewrites or deletes the
		// records one by one in MailID order.
		if (!WriteRecoveryRecords)
		{
			return;
		}

		messageIDsToRewrite.Sort((x, y) => x.CompareTo(y));

		foreach (var mid in messageIDsToRewrite)
		{
			this.InternalRewriteRecoveryRecord(mid, delete);
		}
	}

	private void InternalRewriteRecoveryRecord(long mid, bool delete = false)
	{
		// Deletion just removes the entry. Otherwise the record is rebuilt from the current
		// database row and content, with display fields recomputed from the Outgoing flag.
		if (!WriteRecoveryRecords)
		{
			return;
		}

		if (delete)
		{
			_recoveryRecordStore.DeleteEntry(mid);
		}
		else
		{
			MessageArchiveInfo archiveInfo;
			EmailValidator mimeEntity;

			this.MessageRetrieve(mid, true, MimeDetailLevel.None, out archiveInfo, out mimeEntity);

			try
			{
				string displaySubject, displayFromOrTo;
				InternalGetDisplayFieldValues(mimeEntity, ((archiveInfo.Flags & (int)MessageFlags.Outgoing) > 0), out displaySubject, out displayFromOrTo);

				// Write Recovery Record for only one mid
				_recoveryRecordStore.WriteEntry(new ArchivedMessageRecord(
					mimeEntity,
					mid,
					archiveInfo.ArcDateUtc,
					archiveInfo.DateUtc,
					archiveInfo.Folder,
					archiveInfo.MessageID,
					archiveInfo.HeaderHash,
					archiveInfo.Size,
					displaySubject,
					displayFromOrTo,
					(MessageFlags)archiveInfo.Flags));
			}
			finally
			{
				DisposeHelper.DisposeAndNull(ref mimeEntity);
			}
		}
	}

	public void RecreateRecoveryRecords(ProgressContext progressContext, bool ignoreNeedsUpgrade = false)
	{
		// Refuses while an upgrade is pending, unless called from the upgrade itself, and refuses
		// when content is kept in a database. Records are rebuilt range by range from the
		// database, and rr.prop is then rewritten with the identity and version properties that
		// VerifyRecoveryRecords compares.
		if (!ignoreNeedsUpgrade && this.NeedsUpgrade)
		{
			ProgressReporter.WriteLine("Please upgrade the archive store before recreating recovery records.");
			return;
		}

		if (_useDatabaseForContent)
		{
			ProgressReporter.WriteLine("Archive store uses an external database as content store. Aborting.");
			return;
		}

		ProgressReporter.WriteLine("Determine amount of needed recovery records ...");

		long countOfMids, maxIdInUse;
		this.GetMaxMidAndCount(out countOfMids, out maxIdInUse);

		ProgressReporter.WriteLine(countOfMids + " recovery records need to be created.");

		int recoveryRecordCount = 0;

		// The store calls back once per MailID range up to the highest MailID; each callback loads
		// that range from the database, counts the records for progress and returns them for
		// writing.
		_recoveryRecordStore.RecreateFromDatabase(maxIdInUse, (firstMid, lastMid) =>
		{
			ProgressReporter.SafeToCancel();

			var result = this.GetRecoveryRecordsForMids(firstMid, lastMid);
			recoveryRecordCount += result.Count();
			ProgressReporter.WriteLine(recoveryRecordCount + " recovery records created.");
			ProgressReporter.SetPercentProgress(progressContext.GetProgressPercentage(recoveryRecordCount, (int)countOfMids));
			return result;
		});

		_recoveryRecordStore.WriteRecoveryProperties(prop =>
		{
			prop["fileGroup.identity"] = this.GetGlobalProperty("fileGroup.identity");
			prop["dbversion"] = this.GetGlobalProperty("dbversion");
			prop["dbversion.milestone2011"] = GetGlobalProperty("dbversion.milestone2011");
			prop["dbversion.milestone2018.searchindex"] = GetGlobalProperty("dbversion.milestone2018.searchindex");
		});
	}

	public long GetMaxMid()
	{
		// MAX over an empty table returns NULL, so an empty store gives 0.
		long result = 0;

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT Max(MailID) FROM Mail";
			var objResult = command.ExecuteScalar();
			if (objResult != null && objResult != DBNull.Value)
			{
				result = Convert.ToInt64(objResult);
			}

			tx.Commit();
		}

		return result;
	}

	public void GetMaxMidAndCount(out long countOfMids, out long maxMid)
	{
		// A single query gives both values; an empty store yields count 0 and max 0.
		countOfMids = 0;
		maxMid = 0;

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT COUNT(*), Max(MailID) FROM Mail";
			using (var reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					countOfMids = (!reader.IsDBNull(0)) ? Convert.ToInt64(reader[0]) : 0;
					maxMid = (!reader.IsDBNull(1)) ? Convert.ToInt64(reader[1]) : 0;
				}
			}

			tx.Commit();
		}
	}

	/// <summary>
	/// Return the amount of messages to process starting from a given Mid.
	/// </summary>
	/// <returns>Amount of messages in the storage with a higher or equal Mid than that specified.</returns>
	public long GetCountBeginningFromAndIncludingMid(long beginningMid)
	{
		// Counts rows with MailID at or above beginningMid; with MailIDs 3, 5, 9 and beginningMid
		// 5 the result is 2.
		long messageCount = 0;

		using (var tx = this.CreateTransaction(false))
		using (var command = tx.CreateCommand())
		{
			command.CommandText = "SELECT COUNT(*) FROM Mail WHERE MailID >= @MailID";
			tx.AddParameterWithValue(command, "@MailID", beginningMid);
			using (var reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					messageCount = (!reader.IsDBNull(0)) ? Convert.ToInt64(reader[0]) : 0;
				}
			}

			tx.Commit();
		}

		return messageCount;
	}

}
