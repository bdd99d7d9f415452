/*
 * Gives the Office 365 directory-services admin page the key names for the global variant, each
 * overridden property returning a constant string under the public.ldap.office365 prefix.
 */
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// The suffixes match the China page key for key, so each setting here has its counterpart
	/// under the other prefix.
	/// </summary>
	internal sealed class PageDirectoryServicesOffice365Global : PageDirectoryServicesOffice365Base
	{
		protected override string GlobalPropertyOffice365Credential
		{
			get { return "public.ldap.office365.credential"; }
		}

		protected override string GlobalPropertyOffice365LicensedExchangeOnlineOnly
		{
			get { return "public.ldap.office365.licensedExchangeOnlineOnly"; }
		}

		protected override string GlobalPropertyOffice365EnabledOnly
		{
			get { return "public.ldap.office365.enabledOnly"; }
		}

		protected override string GlobalPropertyOffice365Groups
		{
			get { return "public.ldap.office365.groups"; }
		}

		protected override string GlobalPropertyOffice365RedirectUrl
		{
			get { return "public.ldap.office365.redirectUrl"; }
		}

		protected override string GlobalPropertyOffice365SyncMicrosoft365GroupsAsUsers
		{
			get { return "public.ldap.office365.syncMicrosoft365GroupsAsUsers"; }
		}
	}
}
