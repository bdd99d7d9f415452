/*
 * Defines an import connector that reads messages from the file system, either from a single PST
 * file or from a folder of EML and MSG files, and routes them to per-user target folders. The
 * profile stores its settings as strings in the base property store, with booleans kept as "1" or
 * "0". InternalOpenMailbox decides which kind of mailbox to open and is shared by the folder
 * listing and by Test. PostProcessContext copies the folder patterns and the delete setting into
 * each import context.
 */
using System;
using System.IO;

internal sealed class FileSystemMultidropConnector: ConnectorBase
{
	public override string GetInternalName()
	{
		return "FSMultidrop";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.FileSystemMultidrop.SR.DisplayName;
	}

	public override string GetImageKey()
	{
		return "FileSystem";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new FileSystemMultidropProfile(host);
	}
}

internal sealed class FileSystemMultidropProfile: ImportProfileBase, IBatchProfileOptions, IOutboundConnectionSecurity
{
	public FileSystemMultidropProfile(ProfileHost2 host): base(host)
	{
		// By default, received and sent mail go under a folder named by the {u-email} placeholder,
		// and unmatched mail goes under the catch-all archive.
		InboxRelativeTargetFolder = "{u-email}/" + RalviRio.Connectors.FileSystemMultidrop.SR.DefaultInboxRelativeTargetFolder;
		SentRelativeTargetFolder = "{u-email}/" + RalviRio.Connectors.FileSystemMultidrop.SR.DefaultSentRelativeTargetFolder;
		CatchallTargetFolder = ArchiveDefaults.CatchAllArchiveName + "/" + RalviRio.Connectors.FileSystemMultidrop.SR.DefaultCatchallRelativeTargetFolder;
	}

	public static string DefaultCatchallRelativeTargetFolder
	{
		get
		{
			return RalviRio.Connectors.FileSystemMultidrop.SR.DefaultCatchallRelativeTargetFolder;
		}
	}

	protected override ConnectorBase CreateConnector()
	{
		return new FileSystemMultidropConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker(this);
	}

	public string Path
	{
		get
		{
			return this["path"];
		}
		set
		{
			this["path"] = value;
		}
	}

	public bool DeleteAfterImport
	{
		get
		{
			// Any stored value other than "1", including an unset one, reads as false.
			return this["deleteAfterImport"] == "1";
		}
		set
		{
			// Convert.ToInt32 turns true into 1 and false into 0 before the value is stored.
			this["deleteAfterImport"] = Convert.ToInt32(value).ToString();
		}
	}

	public string InboxRelativeTargetFolder
	{
		get
		{
			return this["inboxRelativeTargetFolder"];
		}
		set
		{
			this["inboxRelativeTargetFolder"] = value;
		}
	}

	public string SentRelativeTargetFolder
	{
		get
		{
			return this["sentRelativeTargetFolder"];
		}
		set
		{
			this["sentRelativeTargetFolder"] = value;
		}
	}

	public string CatchallTargetFolder
	{
		get
		{
			return this["catchallTargetFolder"];
		}
		set
		{
			this["catchallTargetFolder"] = value;
		}
	}

	public bool PerformDirectorySync
	{
		get
		{
			return this["performDirectorySync"] == "1";
		}
		set
		{
			this["performDirectorySync"] = Convert.ToInt32(value).ToString();
		}
	}

	private IMailbox InternalOpenMailbox()
	{
		string path = Path;
		// Only an existing file with a .pst extension, compared case-insensitively, is opened as
		// an Outlook store. Every other path, including one that does not exist, goes to
		// EmlMailbox limited to the eml and msg extensions.
		if(File.Exists(path) && path.EndsWith(".pst", StringComparison.OrdinalIgnoreCase))
		{
			return new OutlookMailbox(path, null);
		}
		return new EmlMailbox(path, true, new string[] { "eml", "msg" }, false, false);
	}

	public override FolderTree GetSourceFolders(bool withkeys)
	{
		FolderTree folders;
		IMailbox mailbox = InternalOpenMailbox();
		try
		{
			folders = mailbox.GetFolders();
			// With withkeys set, the caller takes ownership of the open mailbox through
			// folders.Key; otherwise the mailbox is disposed before returning. On any exception it
			// is disposed and the exception is rethrown.
			if(withkeys)
			{
				folders.Key = mailbox;
			}
			else
			{
				DisposeHelper.DisposeAndNull(ref mailbox);
			}
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
			throw;
		}
		folders.Sort(true);
		return folders;
	}

	public void Test()
	{
		// Returns normally when the mailbox can be opened and throws otherwise. The mailbox is
		// closed again at once.
		InternalOpenMailbox().Dispose();
	}

	public override string EffectiveTargetUserFolder
	{
		get
		{
			return null;
		}
	}

	public override bool ProfileHasSingleTargetArchive
	{
		get
		{
			return false;
		}
	}

	public override string GetDisplayTextForDeleteCondition()
	{
		if(DeleteAfterImport)
		{
			return DeleteCondition.ImmediatelyAfterImport.FormatShort();
		}
		return DeleteCondition.None.FormatShort();
	}

	protected override void PostProcessContext(ImportContext context)
	{
		// The whole source tree is imported, not only the inbox, and journal reports are
		// processed. No single target user is set, so the folder patterns below decide where
		// messages go.
		context.SourceFoldersInboxAndSubfoldersOnly = false;
		context.SourceProcessExchangeJournalReports = true;
		context.TargetUserName = null;
		context.TargetFolderPatternReceived = InboxRelativeTargetFolder;
		context.TargetFolderPatternSent = SentRelativeTargetFolder;
		context.TargetFolderCatchall = CatchallTargetFolder;
		// DeleteAfterImport maps to immediate deletion. Otherwise messages stay in the source.
		context.DeleteCondition = DeleteAfterImport ? DeleteCondition.ImmediatelyAfterImport : DeleteCondition.None;
	}

	public override ProfileSummary GetSummary()
	{
		ProfileSummary summary = base.GetSummary();
		if(DeleteAfterImport)
		{
			summary.DeleteCondition = DeleteCondition.ImmediatelyAfterImport.Format(GetDisplayName());
		}
		return summary;
	}
}
