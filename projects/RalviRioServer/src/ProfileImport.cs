using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
	private UserList _users;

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
				catch (ServerUnmappableException ex)
				{
					Logger.Exception("ProfileImportWorker.ProcessMessage", ex);
					status = CopyResult.SkippedUnmappable;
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

		using (MSMemoryStream mimeStream = new MSMemoryStream())
		{
			List<ArchiveJob> jobs = new List<ArchiveJob>();
			if (_context.TargetUserName != null)
			{
				jobs.Add(NewJob(message, message.OverrideFolder ?? BuildFolderName(message.IsSent, _context.TargetUserName, null, folder.Path, null), message.IsSent));
			}
			else
			{
				_context.SourceMailbox.GetMessage(message.Key, mimeStream);
				AddDeliveryJobs(jobs, message, mimeStream, folder.Path);
			}

			// The archive's answer for each target folder: only what it lacks is archived.
			for (int i = jobs.Count - 1; i >= 0; i--)
			{
				RequiredAction action = Service.MessageGetRequiredAction(jobs[i].Folder, message.NormalizedMessageID, message.NormalizedHeaderHash, false,
					_context.TargetUseDate ? message.DateUtc : (DateTime?)null, jobs[i].IsSent, _context.TargetAutoMove, null, null, out DateTime? arcDate, out int? gid, out long? mid);
				if (action != RequiredAction.Import)
				{
					arcDateUtc = arcDateUtc == null || arcDate > arcDateUtc ? arcDate : arcDateUtc;
					jobs.RemoveAt(i);
				}
			}
			if (jobs.Count == 0)
			{
				return CopyResult.Processed;
			}

			if (mimeStream.Length == 0)
			{
				_context.SourceMailbox.GetMessage(message.Key, mimeStream);
			}
			arcDateUtc = null;
			return Service.MessageArchive(mimeStream, jobs.ToArray(), null).Length != 0 ? CopyResult.Archived : CopyResult.SkippedAlreadyArchived;
		}
	}

	private static ArchiveJob NewJob(MessageEntry message, string folder, bool isSent)
	{
		return new ArchiveJob
		{
			Folder = folder,
			MessageID = message.NormalizedMessageID,
			HeaderHash = message.NormalizedHeaderHash,
			DateUtc = message.DateUtc,
			IsSent = isSent,
		};
	}

	/// <summary>
	/// A profile without a target user (journal, multidrop) files the message with every user its senders (as sent),
	/// recipients and POP3 recipients map to (the users' "SMTP" and "POP3" mappings); the addresses come from the
	/// mailbox, else from the message's header. A message that maps to no user goes to the catch-all folder, else it
	/// is unmappable.
	/// </summary>
	private void AddDeliveryJobs(List<ArchiveJob> jobs, MessageEntry message, MSMemoryStream mimeStream, string sourceFolder)
	{
		if (!message.DeliveryInfoAvailable && _context.SourceProcessExchangeJournalReports)
		{
			UnpackJournalReport(message, mimeStream);
		}
		if (!message.DeliveryInfoAvailable)
		{
			mimeStream.Seek(0, SeekOrigin.Begin);
			using (EmailValidator header = new MimeParser().Parse(mimeStream, true))
			{
				message.DeliverySenderEmailAddresses = header.PragmaGetAllSenderEmailAddresses();
				message.DeliveryRecipientEmailAddresses = header.PragmaGetAllRecipientEmailAddresses();
				message.DeliveryRecipientPop3UserNames = new string[0];
			}
		}
		foreach (string sender in message.DeliverySenderEmailAddresses)
		{
			AddUserJobs(jobs, message, "SMTP", sender, true, sourceFolder, sender);
		}
		foreach (string recipient in message.DeliveryRecipientEmailAddresses)
		{
			AddUserJobs(jobs, message, "SMTP", recipient, false, sourceFolder, recipient);
		}
		foreach (string userName in message.DeliveryRecipientPop3UserNames)
		{
			if (!AddUserJobs(jobs, message, "POP3", userName, false, sourceFolder, null) && userName.IndexOf('@') != -1)
			{
				AddUserJobs(jobs, message, "SMTP", userName, false, sourceFolder, userName);
			}
		}
		if (jobs.Count == 0)
		{
			if (_context.TargetFolderCatchall == null)
			{
				throw new ServerUnmappableException(new IEnumerable<string>[] { message.DeliverySenderEmailAddresses, message.DeliveryRecipientEmailAddresses, message.DeliveryRecipientPop3UserNames });
			}
			jobs.Add(NewJob(message, _context.TargetFolderCatchall, false));
		}
	}

	/// <summary>
	/// An Exchange envelope journal report (the profile's "archive journal reports") is unpacked as the client's
	/// MailboxImportWorker does: the stream then holds the original message it carries, delivered to the senders and
	/// recipients its envelope lists.
	/// </summary>
	private static void UnpackJournalReport(MessageEntry message, MSMemoryStream mimeStream)
	{
		mimeStream.Seek(0, SeekOrigin.Begin);
		if (JournalReportParser.DetectType(RalviRio.Common.Mime.Header.ParseFromStream(mimeStream)) == JournalReportParser.ExchangeJournalReportType.None)
		{
			return;
		}
		mimeStream.Seek(0, SeekOrigin.Begin);
		JournalReportParser report;
		using (EmailValidator mailEntity = new MimeParser().Parse(mimeStream, true))
		{
			report = JournalReportParser.FromMimeEntity(mailEntity);
			EmailValidator original = JournalReportParser.FindEmbeddedMessage(mailEntity, true, out _);
			if (original?.Data == null) throw new Exception("Unable to find embedded message in journal report.");
			mimeStream.SetLength(0);
			original.GetDecodedData(mimeStream);
		}
		mimeStream.Seek(0, SeekOrigin.Begin);
		RalviRio.Common.Mime.Header header = RalviRio.Common.Mime.Header.ParseFromStream(mimeStream);
		message.NormalizedMessageID = header.NormalizedMessageID;
		message.NormalizedHeaderHash = header.NormalizedHeaderHash;
		message.DateUtc = new EmailValidator { HeaderString = header.ToString() }.SupposedDate ?? message.DateUtc;
		message.DeliveryInfoAvailable = true;
		message.DeliverySenderEmailAddresses = report.Senders;
		message.DeliveryRecipientEmailAddresses = report.Recipients;
		message.DeliveryRecipientPop3UserNames = new string[0];
	}

	private bool AddUserJobs(List<ArchiveJob> jobs, MessageEntry message, string kind, string value, bool isSent, string sourceFolder, string emailAddressFromHeaders)
	{
		if (_users == null)
		{
			_users = Service.UserList(false, true);
		}
		bool found = false;
		foreach (UserInfo user in _users)
		{
			if (user.Mappings.TryGetValue(kind, out string[] values) && values != null && values.Contains(value, StringComparer.OrdinalIgnoreCase))
			{
				user.Mappings.TryGetValue("SMTP", out string[] addresses);
				string folder = BuildFolderName(isSent, user.UserName, addresses?.FirstOrDefault(), sourceFolder, emailAddressFromHeaders);
				if (!jobs.Any(j => j.Folder == folder && j.IsSent == isSent))
				{
					jobs.Add(NewJob(message, folder, isSent));
				}
				found = true;
			}
		}
		return found;
	}

	/// <summary>
	/// The archive folder: the user's folder, then the profile's pattern for received or sent messages.
	/// </summary>
	private string BuildFolderName(bool isSent, string userName, string userEmailAddress, string sourceFolder, string emailAddressFromHeaders)
	{
		string pattern = isSent ? _context.TargetFolderPatternSent : _context.TargetFolderPatternReceived;
		string folder = StringNormalizer.FormatWithNamedPlaceholders(pattern, placeholder =>
		{
			switch (placeholder)
			{
				case "p-email":
					return _context.SourceEmailAddress ?? throw new FormatException("E-mail address not available in profile.");
				case "u-email":
					return userEmailAddress ?? throw new FormatException("E-mail address not available in user information.");
				case "h-email":
					return emailAddressFromHeaders ?? throw new FormatException("E-mail address from headers not available.");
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
		return FolderFilter.FromPath(FolderFilter.ToPath(FolderFilter.EncodePart(userName) + "/" + folder.Replace('\x09', ' ')));
	}
}
