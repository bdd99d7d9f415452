/*
 * Import profile that reads a single mbox file at the stored path through a Mozilla-format reader,
 * then files every folder under MBOX. The same folder rule is used for received and sent mail, and
 * the summary shows the file path.
 */
using RalviRio.Common;

internal sealed class MboxImportProfile : ImportProfile2
{
	public MboxImportProfile(IServerContext host)
		: base(host)
	{
	}

	protected override Connector CreateConnector()
	{
		return new MboxConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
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

	public override FolderNode GetSourceFolders(bool withkeys)
	{
		IMessageStore reader = new MozillaMailbox(MailClientType.SingleMboxFile, Path);
		try
		{
			FolderNode folders = reader.GetFolders();
			// With keys, the open reader is attached to the folder tree, and the caller becomes
			// responsible for it. Without keys it is disposed at once. On any exception it is
			// disposed and the exception is rethrown.
			if (withkeys)
			{
				folders.Key = reader;
			}
			else
			{
				DisposeHelper.DisposeAndNull(ref reader);
			}
			return folders;
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref reader);
			throw;
		}
	}

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		context.TargetFolderPatternReceived = "MBOX/{folder}";
		// Sent mail uses the same pattern as received mail.
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}

	public override ArchiveSettings GetSummary()
	{
		ArchiveSettings summary = base.GetSummary();
		summary.Mailbox = Path;
		return summary;
	}
}
