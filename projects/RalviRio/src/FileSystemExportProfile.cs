/*
 * Export profile that writes to a directory. The target directory, copy-always and signed-export
 * settings are stored as string entries, with the flags kept as "1" or "0". It creates a
 * FileSystemExportWorker for itself, and its summary shows the target directory in the mailbox
 * field.
 */
using System;
using RalviRio.Common;

internal sealed class FileSystemExportProfile : ExportProfile
{
	public FileSystemExportProfile(IServerContext host)
		: base(host)
	{
		// A newly built profile starts with copy-always turned on.
		CopyAlways = true;
	}

	protected override Connector CreateConnector()
	{
		return new FileSystemConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		return new FileSystemExportWorker(this);
	}

	public bool CopyAlways
	{
		get
		{
			return this["copyAlways"] == "1";
		}
		set
		{
			this["copyAlways"] = Convert.ToInt32(value).ToString();
		}
	}

	public string TargetDirectory
	{
		get
		{
			return this["targetDirectory"];
		}
		set
		{
			this["targetDirectory"] = value;
		}
	}

	public bool SignedExport
	{
		get
		{
			return this["signedExport"] == "1";
		}
		set
		{
			this["signedExport"] = Convert.ToInt32(value).ToString();
		}
	}

	public override bool ExportSupportsAnyFiles => true;

	public override ArchiveSettings GetSummary()
	{
		ArchiveSettings summary = base.GetSummary();
		summary.Mailbox = TargetDirectory;
		return summary;
	}
}
