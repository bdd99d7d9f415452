/*
 * Opens the Outlook store for an export job as a MapiMailbox, using the profile's stored value and
 * password, after checking the installed Outlook version.
 */
using System;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Linq;

internal sealed class OutlookExportWorker : MailboxExportWorkerBase
{
	private OutlookExportProfile outlookExportProfile;

	public OutlookExportWorker(OutlookExportProfile outlookExportProfile) : base(outlookExportProfile)
	{
		this.outlookExportProfile = outlookExportProfile;
	}

	protected override IMessageStore OpenMailbox()
	{
		// Values with a backslash need Outlook XP or higher, while profile names need Outlook 2000
		// or higher. This check runs before the store is opened.
		if (this.outlookExportProfile.OutlookProfile != null && this.outlookExportProfile.OutlookProfile.Contains(@"\"))
		{
			OutlookInstallation.RequireOutlookXPOrHigher();
		}
		else
		{
			OutlookInstallation.RequireOutlook2000OrHigher();
		}

		return new MapiMailbox(this.outlookExportProfile.OutlookProfile, this.outlookExportProfile.Password);
	}
}
