/*
 * Import settings for an Outlook source, given either as a profile name or as a path containing a
 * backslash. Folder listing first checks the Outlook version and, for paths, that the file exists.
 * It then opens a MapiMailbox with the stored password. Unread filtering, cut-off dates and
 * deleting flagged follow-up mails are supported and stored as properties, and the delete
 * condition is kept under "deleteInOutlook".
 */
using System;
using RalviRio.Common.Types;
using RalviRio.Common.Interfaces;
using System.Windows.Forms;
using RalviRio.Connectors.Outlook;

internal sealed class OutlookProfileSettings : ImportProfile2, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter
{
	public OutlookProfileSettings(IServerContext host) : base(host)
	{
	}

	protected override Connector CreateConnector()
	{
		return new OutlookConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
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

    public Boolean ExcludeUnRead
	{
		get
		{
			// The flag is stored as "1" or "0", and anything else reads as false.
			// ExcludeUnReadSupported reports true.
			return this["excludeUnRead"] == "1";
		}
		set
		{
			this["excludeUnRead"] = Convert.ToInt32(value).ToString();
		}
	}

	Boolean ICutOffMailFilter.ExcludeUnReadSupported
	{
		get
		{
			return true;
		}
	}

	public DateTime? CutOffDate
	{
		get
		{
			return this.GetDate("cutOffDate");
		}
		set
		{
			this.SetDate("cutOffDate", value);
		}
	}

	public String CutOffDateVariable
	{
		get
		{
			return this["cutOffDateVariable"];
		}
		set
		{
			this["cutOffDateVariable"] = value;
		}
	}

	public DateTime? CutOffBeforeDate
	{
		get
		{
			return this.GetDate("cutOffBeforeDate");
		}
		set
		{
			this.SetDate("cutOffBeforeDate", value);
		}
	}

	public String CutOffBeforeDateVariable
	{
		get
		{
			return this["cutOffBeforeDateVariable"];
		}
		set
		{
			this["cutOffBeforeDateVariable"] = value;
		}
	}

	/// <summary>
	/// This property backs IDeleteFlaggedOptions.DeleteCondition, so both names read and write the
	/// same "deleteInOutlook" property.
	/// </summary>
	public String DeleteInOutlook
	{
		get
		{
			return this["deleteInOutlook"];
		}
		set
		{
			this["deleteInOutlook"] = value;
		}
	}

	String IDeleteFlaggedOptions.DeleteCondition
	{
		get
		{
			return this.DeleteInOutlook;
		}
		set
		{
			this.DeleteInOutlook = value;
		}
	}

	Boolean IDeleteFlaggedOptions.DeleteFlaggedMailsSupported
	{
		get
		{
			return true;
		}
	}

	Boolean IDeleteFlaggedOptions.DeleteFlaggedMails
	{
		get
		{
			return this.GetBool("deleteFlaggedMails");
		}
		set
		{
			this.SetBool("deleteFlaggedMails", value);
		}
	}

	String IDeleteFlaggedOptions.DeleteFlaggedMailsCheckboxText
	{
		get
		{
			return RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_CheckboxText;
		}
	}

	String IDeleteFlaggedOptions.DeleteFlaggedMailsSummaryText
	{
		get
		{
			return RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_SummaryText;
		}
	}

	public override String AutoExcludedSourceFolders
	{
		get
		{
			return SR.AutoExcludedSourceFolders;
		}
	}

	public override FolderNode GetSourceFolders(Boolean withkeys)
	{
		// Check used Outlook version
		if (this.OutlookProfile != null && this.OutlookProfile.Contains(@"\"))
		{
			// Paths need Outlook XP or higher and must name an existing file. Otherwise the user
			// gets a PstFileNotFound error before any store opens.
			OutlookInstallation.RequireOutlookXPOrHigher();

			if (!System.IO.File.Exists(this.OutlookProfile))
			{
				throw new UserErrorException(SR.PstFileNotFound(this.OutlookProfile));
			}
		}
		else
		{
			// Profile names, including null, need only Outlook 2000 or higher.
			OutlookInstallation.RequireOutlook2000OrHigher();
		}

		FolderNode ret = new FolderNode();
		IMessageStore mb = new MapiMailbox(this.OutlookProfile, this.Password);
		try
		{
			ret = mb.GetFolders();
			// With keys, the open store goes to the caller in the root's Key. Otherwise it is
			// disposed here.
			if (withkeys)
			{
				ret.Key = mb;
			}
			else 
			{
				DisposeHelper.DisposeAndNull(ref mb);
			}
		}
		catch
		{
			// On failure the store is disposed and the exception is rethrown.
			DisposeHelper.DisposeAndNull(ref mb);
			throw;
		}
		ret.Sort(true);
		return ret;
	}

	public override Boolean CanRunAsAnyWindowsUser
	{
		get
		{
			// This is true only for a value with a backslash. A profile name or null gives false.
			return this.OutlookProfile != null && this.OutlookProfile.Contains(@"\");
		}
	}

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		// Both received and sent mail go to "Outlook {folder}", named after the source folder,
		// with TargetUseDate switched on.
		context.TargetFolderPatternReceived = "Outlook {folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
		context.TargetUseDate = true;
	}

	public override ArchiveSettings GetSummary()
	{
		var summary = base.GetSummary();
		summary.Mailbox = this.OutlookProfile;

		return summary;
	}
}
