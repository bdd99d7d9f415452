/*
 * Export settings for a Thunderbird target. The profile name defaults to "default", is stored
 * under "thunderbirdProfile", and appears as the mailbox in the summary. ThunderbirdExportWorker
 * performs the export, and CanRunAsAnyWindowsUser is always false.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;


internal sealed class ThunderbirdExportProfile : ExportProfile
{
	public ThunderbirdExportProfile(IServerContext host) : base(host)
	{
		this.ThunderbirdProfile = "default";
	}

	protected override Connector CreateConnector()
	{
		// LocalMailClientConnector is the connector registered under the "Thunderbird" name.
		return new LocalMailClientConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		return new ThunderbirdExportWorker(this);
	}

    public String ThunderbirdProfile
	{
		get
		{
			return this["thunderbirdProfile"];
		}
		set
		{
			this["thunderbirdProfile"] = value;
		}
	}

	public override Boolean CanRunAsAnyWindowsUser
	{
		get
		{
			return false;
		}
	}

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        summary.Mailbox = this.ThunderbirdProfile;

        return summary;
    }
}
