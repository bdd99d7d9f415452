/*
 * Import profile that reads proxy report files from a directory on the server. Construction fails
 * for the Service Provider Edition and for sessions whose user is not an administrator. Messages
 * go to fixed Proxy Incoming and Proxy Outgoing folders. The stored settings decide whether files
 * are deleted right after import and whether unmappable ones are deleted.
 */
using System;
using RalviRio.Common;
using RalviRio.Common.Types;
using Rebex.Mail;

internal sealed class ProxyImportProfile : ImportProfile2
{
	public ProxyImportProfile(IServerContext host)
		: base(host)
	{
		// The edition is checked before admin rights, so the Service Provider Edition is refused
		// even for administrators.
		if (host.ProductType == ProductType.ServiceProviderEdition)
		{
			throw new NotSupportedException("The RalviRio Proxy file archiver is not available in RalviRio Service Provider Edition.");
		}
		if (!host.Service.SessionGetUserIsAdmin())
		{
			throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("The RalviRio Proxy file archiver can only be run by administrators.");
		}
	}

	protected override Connector CreateConnector()
	{
		return new ProxyConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
	}

	public override bool RunOnServerSide => true;

	public string Directory
	{
		get
		{
			return this["directory"];
		}
		set
		{
			this["directory"] = value;
		}
	}

	public bool DeleteAfterImport
	{
		get
		{
			// The flag is stored as "1" or "0". Any other stored text reads as false.
			return this["deleteAfterImport"] == "1";
		}
		set
		{
			this["deleteAfterImport"] = Convert.ToInt32(value).ToString();
		}
	}

	public string Unmappable
	{
		get
		{
			return this["unmappable"];
		}
		set
		{
			this["unmappable"] = value;
		}
	}

	public override FolderNode GetSourceFolders(bool withkeys)
	{
		FolderNode sourceFolders = new FolderNode();
		// The store is handed over with the folder tree when keys are requested, disposed at once
		// otherwise, and disposed on any exception before the exception is rethrown.
		IMessageStore reports = new ProxyMailbox(Directory);
		try
		{
			sourceFolders = reports.GetFolders();
			if (withkeys)
			{
				sourceFolders.Key = reports;
			}
			else
			{
				DisposeHelper.DisposeAndNull(ref reports);
			}
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref reports);
			throw;
		}
		return sourceFolders;
	}

	public override string EffectiveTargetUserFolder => null;

	public override bool ProfileHasSingleTargetArchive => false;

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		context.TargetUserName = null;
		context.TargetFolderPatternReceived = "Proxy Incoming";
		context.TargetFolderPatternSent = "Proxy Outgoing";
		// When delete-after-import is on, the job deletes each item immediately after import.
		// Otherwise it deletes nothing.
		context.DeleteCondition = (DeleteAfterImport ? DeleteCondition.ImmediatelyAfterImport : DeleteCondition.None);
		// Only the exact, case-sensitive value "delete" turns on deletion of unmappable items. A
		// null value or any other value leaves it off.
		context.DeleteUnmappable = string.Equals(Unmappable, "delete", StringComparison.Ordinal);
	}

	public override ArchiveSettings GetSummary()
	{
		ArchiveSettings summary = base.GetSummary();
		if (DeleteAfterImport)
		{
			// The summary's delete text is changed only when delete-after-import is on, and the
			// text is formatted with this profile's display name.
			summary.DeleteCondition = DeleteCondition.ImmediatelyAfterImport.Format(GetDisplayName());
		}
		return summary;
	}
}
