/*
 * Export settings for a SeaMonkey target. The profile name defaults to "default", is stored under
 * "seaMonkeyProfile", and is shown as the mailbox in the summary. SeaMonkeyExportWorker performs
 * the export, and CanRunAsAnyWindowsUser is always false.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;


internal sealed class SeaMonkeyExportProfile : ExportProfile
{
	public SeaMonkeyExportProfile(IServerContext host) : base(host)
	{
		this.SeaMonkeyProfile = "default";
	}

	/// <summary>
	/// WebMailConnector is the connector registered under the "SeaMonkey" name.
	/// </summary>
	protected override Connector CreateConnector()
	{
		return new WebMailConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		return new SeaMonkeyExportWorker(this);
	}

    public String SeaMonkeyProfile
	{
		get
		{
			return this["seaMonkeyProfile"];
		}
		set
		{
			this["seaMonkeyProfile"] = value;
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
        summary.Mailbox = this.SeaMonkeyProfile;

        return summary;
    }
}
