/*
 * Carries the settings of one archiving job. The source message store and its folder tree are
 * given to the constructor, which rejects null for either, and they cannot be replaced afterwards.
 * All other source, filter, delete and target options are plain settable properties with no
 * checks. Dispose releases only the message store, through DisposeHelper.DisposeAndNull; the
 * folder tree is left alone. DumpToDebugLog writes the settings to the info log, one labelled line
 * each.
 */
using System;
using RalviRio;
using RalviRio.Common;
using RalviRio.Core;

public sealed class ArchiveJobConfig : IDisposable
{
	/// <summary>
	/// The only field this class releases: Dispose passes it by reference to
	/// DisposeHelper.DisposeAndNull.
	/// </summary>
	private IMessageStore _sourceMailbox;

	/// <summary>
	/// Set once by the constructor and never disposed here, so whoever built the tree keeps
	/// responsibility for it.
	/// </summary>
	private FolderNode _sourceFolders;

	private string _sourceMailboxName;

	private string _sourceEmailAddress;

	/// <summary>
	/// May be null; DumpToDebugLog goes through TextNormalizer.SafeJoin instead of joining the
	/// array directly.
	/// </summary>
	private string[] _sourceFoldersInclude;

	private string[] _sourceFoldersExclude;

	private bool _sourceFoldersAutoExclude;

	private bool _sourceFoldersInboxAndSubfoldersOnly;

	private bool _sourceProcessExchangeJournalReports;

	private bool _sourceWarnIfNoExchangeJournalReports;

	private bool _filterExcludeUnRead;

	/// <summary>
	/// DumpToDebugLog prints this value under the label "Filter Exclude After (UTC)".
	/// </summary>
	private DateTime? _filterCutOffDateUtc;

	/// <summary>
	/// DumpToDebugLog prints this value under the label "Filter Exclude Before (UTC)".
	/// </summary>
	private DateTime? _filterCutOffBeforeDateUtc;

	/// <summary>
	/// A reference type that may be null; DumpToDebugLog serializes it only when it is set.
	/// </summary>
	private DeleteCondition _deleteCondition;

	private bool _deleteFlaggedMails;

	private bool _deleteUnmappable;

	private string _targetUserName;

	private string _targetFolderPatternReceived;

	private string _targetFolderPatternSent;

	private string _targetFolderCatchall;

	private bool _targetAutoMove;

	private bool _targetUseHeaderHash;

	private bool _targetUseDate;

	/// <summary>
	/// Read-only, so the store can only come from the constructor.
	/// </summary>
	public IMessageStore SourceMailbox
	{
		get
		{
			return _sourceMailbox;
		}
	}

	/// <summary>
	/// Read-only for the same reason as SourceMailbox: it is fixed at construction.
	/// </summary>
	public FolderNode SourceFolders
	{
		get
		{
			return _sourceFolders;
		}
	}

	public string SourceMailboxName
	{
		get
		{
			return _sourceMailboxName;
		}
		set
		{
			_sourceMailboxName = value;
		}
	}

	public string SourceEmailAddress
	{
		get
		{
			return _sourceEmailAddress;
		}
		set
		{
			_sourceEmailAddress = value;
		}
	}

	public string[] SourceFoldersInclude
	{
		get
		{
			return _sourceFoldersInclude;
		}
		set
		{
			_sourceFoldersInclude = value;
		}
	}

	public string[] SourceFoldersExclude
	{
		get
		{
			return _sourceFoldersExclude;
		}
		set
		{
			_sourceFoldersExclude = value;
		}
	}

	public bool SourceFoldersAutoExclude
	{
		get
		{
			return _sourceFoldersAutoExclude;
		}
		set
		{
			_sourceFoldersAutoExclude = value;
		}
	}

	public bool SourceFoldersInboxAndSubfoldersOnly
	{
		get
		{
			return _sourceFoldersInboxAndSubfoldersOnly;
		}
		set
		{
			_sourceFoldersInboxAndSubfoldersOnly = value;
		}
	}

	public bool SourceProcessExchangeJournalReports
	{
		get
		{
			return _sourceProcessExchangeJournalReports;
		}
		set
		{
			_sourceProcessExchangeJournalReports = value;
		}
	}

	public bool SourceWarnIfNoExchangeJournalReports
	{
		get
		{
			return _sourceWarnIfNoExchangeJournalReports;
		}
		set
		{
			_sourceWarnIfNoExchangeJournalReports = value;
		}
	}

	public bool FilterExcludeUnRead
	{
		get
		{
			return _filterExcludeUnRead;
		}
		set
		{
			_filterExcludeUnRead = value;
		}
	}

	public DateTime? FilterCutOffDateUtc
	{
		get
		{
			return _filterCutOffDateUtc;
		}
		set
		{
			_filterCutOffDateUtc = value;
		}
	}

	public DateTime? FilterCutOffBeforeDateUtc
	{
		get
		{
			return _filterCutOffBeforeDateUtc;
		}
		set
		{
			_filterCutOffBeforeDateUtc = value;
		}
	}

	public DeleteCondition DeleteCondition
	{
		get
		{
			return _deleteCondition;
		}
		set
		{
			_deleteCondition = value;
		}
	}

	public bool DeleteFlaggedMails
	{
		get
		{
			return _deleteFlaggedMails;
		}
		set
		{
			_deleteFlaggedMails = value;
		}
	}

	public bool DeleteUnmappable
	{
		get
		{
			return _deleteUnmappable;
		}
		set
		{
			_deleteUnmappable = value;
		}
	}

	public string TargetUserName
	{
		get
		{
			return _targetUserName;
		}
		set
		{
			_targetUserName = value;
		}
	}

	public string TargetFolderPatternReceived
	{
		get
		{
			return _targetFolderPatternReceived;
		}
		set
		{
			_targetFolderPatternReceived = value;
		}
	}

	public string TargetFolderPatternSent
	{
		get
		{
			return _targetFolderPatternSent;
		}
		set
		{
			_targetFolderPatternSent = value;
		}
	}

	public string TargetFolderCatchall
	{
		get
		{
			return _targetFolderCatchall;
		}
		set
		{
			_targetFolderCatchall = value;
		}
	}

	public bool TargetAutoMove
	{
		get
		{
			return _targetAutoMove;
		}
		set
		{
			_targetAutoMove = value;
		}
	}

	public bool TargetUseHeaderHash
	{
		get
		{
			return _targetUseHeaderHash;
		}
		set
		{
			_targetUseHeaderHash = value;
		}
	}

	public bool TargetUseDate
	{
		get
		{
			return _targetUseDate;
		}
		set
		{
			_targetUseDate = value;
		}
	}

	/// <summary>
	/// Both arguments are required, and a null one throws ArgumentNullException before any field is
	/// assigned. The instance then holds the store and releases it in Dispose.
	/// </summary>
	public ArchiveJobConfig(IMessageStore sourceMailbox, FolderNode sourceFolders)
	{
		if (sourceMailbox == null)
		{
			throw new ArgumentNullException("sourceMailbox");
		}
		if (sourceFolders == null)
		{
			throw new ArgumentNullException("sourceFolders");
		}
		_sourceMailbox = sourceMailbox;
		_sourceFolders = sourceFolders;
	}

	/// <summary>
	/// Releases the source store only. Calling Dispose does not affect the folder tree or any of
	/// the plain settings.
	/// </summary>
	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref _sourceMailbox);
	}

	/// <summary>
	/// Each call passes one value, which the logger puts in place of the "$" in the label text. The
	/// values that can be null are guarded here: the store type and the delete condition fall back
	/// to "(null)", and the folder arrays go through SafeJoin.
	/// </summary>
	public void DumpToDebugLog()
	{
		Logger.Info("Archiving configuration:");
		// Logs the runtime type name of the store rather than the store itself. If the store is
		// null, it prints "(null)".
		Logger.Info("    Source Mailbox:                  $", SourceMailbox?.GetType().FullName ?? "(null)");
		Logger.Info("    Source Mailbox Name:             $", SourceMailboxName);
		Logger.Info("    Source E-mail Address:           $", SourceEmailAddress);
		Logger.Info("    Source Folders Include:          $", TextNormalizer.SafeJoin(SourceFoldersInclude, ',', true));
		Logger.Info("    Source Folders Exclude:          $", TextNormalizer.SafeJoin(SourceFoldersExclude, ',', true));
		Logger.Info("    Source Folders Auto-exclude:     $", SourceFoldersAutoExclude);
		Logger.Info("    Source Folders Inbox+sf only:    $", SourceFoldersInboxAndSubfoldersOnly);
		Logger.Info("    Source Process Ex Journal Reps:  $", SourceProcessExchangeJournalReports);
		Logger.Info("    Filter Exclude Unread:           $", FilterExcludeUnRead);
		Logger.Info("    Filter Exclude Before (UTC):     $", FilterCutOffBeforeDateUtc);
		Logger.Info("    Filter Exclude After (UTC):      $", FilterCutOffDateUtc);
		// The condition is written in its serialized form. When no condition is set, "(null)" is
		// written instead.
		Logger.Info("    Delete Condition:                $", (DeleteCondition != null) ? DeleteCondition.Serialize() : "(null)");
		Logger.Info("    Delete Flagged Mails             $", DeleteFlaggedMails);
		Logger.Info("    Target User Name:                $", TargetUserName);
		Logger.Info("    Target Folder Pattern Received:  $", TargetFolderPatternReceived);
		Logger.Info("    Target Folder Pattern Sent:      $", TargetFolderPatternSent);
		Logger.Info("    Target Folder Catchall:          $", TargetFolderCatchall);
		Logger.Info("    Target Auto-move:                $", TargetAutoMove);
		Logger.Info("    Target Use Header Hash:          $", TargetUseHeaderHash);
		Logger.Info("    Target Use Date:                 $", TargetUseDate);
	}
}
