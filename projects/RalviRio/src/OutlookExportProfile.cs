/*
 * Export settings for an Outlook target. The profile name or file path is stored under
 * "outlookProfile", OutlookExportWorker performs the export, and the summary shows that value as
 * the mailbox.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;

internal sealed class OutlookExportProfile : ExportProfile
{
	public OutlookExportProfile(IServerContext host) : base(host)
	{
	}

	protected override Connector CreateConnector()
	{
		return new OutlookConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		return new OutlookExportWorker(this);
	}

    public String OutlookProfile
	{
		get
		{
			return this["outlookProfile"];
		}
		set
		{
			this["outlookProfile"] = value;
		}
	}

	public override Boolean CanRunAsAnyWindowsUser
	{
		get
		{
			// A value containing a backslash is taken as a file path rather than a profile name. A
			// null value gives false.
			return this.OutlookProfile != null && this.OutlookProfile.Contains(@"\");
		}
	}

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        summary.Mailbox = this.OutlookProfile;

        return summary;
    }
}
