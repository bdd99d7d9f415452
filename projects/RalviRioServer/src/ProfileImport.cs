using System;
using System.Collections.Generic;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// What an import worker does with a source mailbox (the client's ArchiveJobConfig): the open mailbox and its folders,
/// which folders and messages it takes, when it deletes them there, and the archive folders it files them in. The
/// profile fills it (ImportProfileBase.CreateImportContext, then its PostProcessContext).
/// </summary>
internal sealed class ImportContext : IDisposable
{
	public ImportContext(IMailbox sourceMailbox, FolderTree sourceFolders)
	{
		SourceMailbox = sourceMailbox;
		SourceFolders = sourceFolders;
	}

	public IMailbox SourceMailbox { get; private set; }

	public FolderTree SourceFolders { get; }

	public string SourceMailboxName { get; set; }

	public string SourceEmailAddress { get; set; }

	public string[] SourceFoldersInclude { get; set; }

	public string[] SourceFoldersExclude { get; set; }

	public bool SourceFoldersAutoExclude { get; set; }

	public bool SourceFoldersInboxAndSubfoldersOnly { get; set; }

	public bool SourceProcessExchangeJournalReports { get; set; }

	public bool SourceWarnIfNoExchangeJournalReports { get; set; }

	public bool FilterExcludeUnRead { get; set; }

	public DateTime? FilterCutOffDateUtc { get; set; }

	public DateTime? FilterCutOffBeforeDateUtc { get; set; }

	public DeleteCondition DeleteCondition { get; set; }

	public bool DeleteFlaggedMails { get; set; }

	/// <summary>
	/// The archive (user) the messages go to.
	/// </summary>
	public string TargetUserName { get; set; }

	/// <summary>
	/// The archive folder of a received or sent message, with the placeholders {p-email}, {p-mailbox} and {folder}.
	/// </summary>
	public string TargetFolderPatternReceived { get; set; }

	public string TargetFolderPatternSent { get; set; }

	public string TargetFolderCatchall { get; set; }

	public bool TargetAutoMove { get; set; }

	public bool TargetUseDate { get; set; }

	public void Dispose()
	{
		IMailbox mailbox = SourceMailbox;
		SourceMailbox = null;
		mailbox?.Dispose();
	}
}

/// <summary>
/// Archives a mailbox (the client's MailboxImportWorker): reads the folders the profile takes, skips the messages its
/// filters leave out, asks the archive what each message needs, archives the new ones into the folder the profile's
/// pattern gives, and deletes in the mailbox what the profile's delete condition allows.
/// </summary>
internal sealed class ProfileImportWorker : ImportWorker
{
	private ImportContext _context;

	public ProfileImportWorker(ImportProfileBase importProfile)
		: base(importProfile)
	{
	}

	protected override void DoWork()
	{
		Notify(NotificationType.SetTitle, ImportProfile.Name);
		using (ImportContext context = _context = ImportProfile.CreateImportContext())
		{
			List<FolderTree> folders = new List<FolderTree>();
			BuildFlatFolderList(context.SourceFolders, folders, false);
			for (int i = 0; i < folders.Count; i++)
			{
				SafeToCancel();
				ProcessSourceFolder(folders[i]);
				ReportProgress(i + 1, folders.Count);
			}
			Service.MessageArchiveFinished(context.TargetUserName);
		}
	}

	public override void CancelAsync()
	{
		base.CancelAsync();
		_context?.SourceMailbox?.CancelAsync();
	}

	private void BuildFlatFolderList(FolderTree parent, List<FolderTree> flatList, bool isSubfolderOfInbox)
	{
		foreach (FolderTree folder in parent.Folders)
		{
			if (folder.Key != null
				&& FolderFilter.IsFolderIncluded_IgnoreCase(folder.Path, _context.SourceFoldersInclude, _context.SourceFoldersExclude)
				&& !(_context.SourceFoldersAutoExclude && folder.IsAutoExcluded)
				&& (!_context.SourceFoldersInboxAndSubfoldersOnly || folder.IsInboxFolder || isSubfolderOfInbox))
			{
				flatList.Add(folder);
			}
			BuildFlatFolderList(folder, flatList, folder.IsInboxFolder || isSubfolderOfInbox);
		}
	}

	private void ProcessSourceFolder(FolderTree folder)
	{
		Logger.Info("Processing messages in folder $", folder.Path);
		BeginFolder(folder.Path);
		IMailbox mailbox = _context.SourceMailbox;
		try
		{
			mailbox.SelectFolder(folder.Key);
			bool canDelete = !mailbox.IsReadOnlyFolder;
			bool anyMessageDeleted = false;
			mailbox.EnumMessages(null);
			for (MessageEntry message = mailbox.NextMessage(); message != null; message = mailbox.NextMessage())
			{
				SafeToCancel();
				CopyResult status;
				Exception error = null;
				try
				{
					status = ProcessMessage(folder, message, out DateTime? arcDateUtc);
					bool processed = status == CopyResult.Archived || status == CopyResult.Processed;
					if (processed && canDelete && _context.DeleteCondition.CanDelete(arcDateUtc, message.DateUtc)
						&& (!message.IsFlaggedOrFollowUpRequired || _context.DeleteFlaggedMails))
					{
						mailbox.DeleteMessage(message.Key);
						anyMessageDeleted = true;
					}
				}
				catch (ServerCancelledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					Logger.Exception("ProfileImportWorker.ProcessMessage", ex);
					status = CopyResult.Error;
					error = ex;
				}
				SetItemProcessed(message.DisplayName, status, error);
			}
			if (anyMessageDeleted)
			{
				mailbox.Purge();
			}
		}
		catch (ServerCancelledException)
		{
			throw;
		}
		catch (Exception ex)
		{
			Logger.Exception("ProfileImportWorker.ProcessSourceFolder", ex);
			ProgressMonitor.SetCurrentFolderError(ex);
		}
	}

	/// <summary>
	/// Archives the message unless a filter leaves it out or the archive has it; arcDateUtc is when it was archived
	/// before (null when it is archived now).
	/// </summary>
	private CopyResult ProcessMessage(FolderTree folder, MessageEntry message, out DateTime? arcDateUtc)
	{
		arcDateUtc = null;
		if (folder.Purpose == FolderPurpose.SentItems)
		{
			message.IsSent = true;
		}
		if (_context.FilterExcludeUnRead && !message.IsRead)
		{
			return CopyResult.SkippedFilterUnread;
		}
		if (_context.FilterCutOffBeforeDateUtc != null && message.DateUtc < _context.FilterCutOffBeforeDateUtc)
		{
			return CopyResult.SkippedFilterCutoffBeforeDate;
		}
		if (_context.FilterCutOffDateUtc != null && message.DateUtc >= _context.FilterCutOffDateUtc)
		{
			return CopyResult.SkippedFilterCutoffDate;
		}

		string archiveFolder = message.OverrideFolder ?? BuildFolderName(message.IsSent, folder.Path);
		RequiredAction action = Service.MessageGetRequiredAction(archiveFolder, message.NormalizedMessageID, message.NormalizedHeaderHash, false,
			_context.TargetUseDate ? message.DateUtc : (DateTime?)null, message.IsSent, _context.TargetAutoMove, null, null, out arcDateUtc, out int? gid, out long? mid);
		if (action != RequiredAction.Import)
		{
			return CopyResult.Processed;
		}

		using (MSMemoryStream mimeStream = new MSMemoryStream())
		{
			_context.SourceMailbox.GetMessage(message.Key, mimeStream);
			ArchiveJob job = new ArchiveJob
			{
				Folder = archiveFolder,
				MessageID = message.NormalizedMessageID,
				HeaderHash = message.NormalizedHeaderHash,
				DateUtc = message.DateUtc,
				IsSent = message.IsSent,
			};
			arcDateUtc = null;
			return Service.MessageArchive(mimeStream, new[] { job }, null).Length != 0 ? CopyResult.Archived : CopyResult.SkippedAlreadyArchived;
		}
	}

	/// <summary>
	/// The archive folder: the target user's folder, then the profile's pattern for received or sent messages.
	/// </summary>
	private string BuildFolderName(bool isSent, string sourceFolder)
	{
		string pattern = isSent ? _context.TargetFolderPatternSent : _context.TargetFolderPatternReceived;
		string folder = StringNormalizer.FormatWithNamedPlaceholders(pattern, placeholder =>
		{
			switch (placeholder)
			{
				case "p-email":
					return _context.SourceEmailAddress ?? throw new FormatException("E-mail address not available in profile.");
				case "p-mailbox":
					if (_context.SourceMailboxName != null) return _context.SourceMailboxName;
					int at = _context.SourceEmailAddress?.IndexOf('@') ?? -1;
					if (at != -1) return _context.SourceEmailAddress.Substring(0, at);
					throw new FormatException("E-mail address not available in profile.");
				case "folder":
					return sourceFolder;
				default:
					throw new FormatException("Unknown placeholder '" + placeholder + "'.");
			}
		});
		return FolderFilter.FromPath(FolderFilter.ToPath(FolderFilter.EncodePart(_context.TargetUserName) + "/" + folder.Replace('\x09', ' ')));
	}
}
