/*
 * Supplies the Office 365 directory-services admin page with its setting keys for the China
 * variant: each of the six overrides returns a fixed string under the public.ldap.office365china
 * prefix.
 */
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Sealed, with no other members; the key suffixes match those of the global page, so only the
	/// prefix differs.
	/// </summary>
	internal sealed class PageDirectoryServicesOffice365China : PageDirectoryServicesOffice365Base
	{
		protected override string GlobalPropertyOffice365Credential
		{
			get { return "public.ldap.office365china.credential"; }
		}

		protected override string GlobalPropertyOffice365LicensedExchangeOnlineOnly
		{
			get { return "public.ldap.office365china.licensedExchangeOnlineOnly"; }
		}

		protected override string GlobalPropertyOffice365EnabledOnly
		{
			get { return "public.ldap.office365china.enabledOnly"; }
		}

		protected override string GlobalPropertyOffice365Groups
		{
			get { return "public.ldap.office365china.groups"; }
		}

		protected override string GlobalPropertyOffice365RedirectUrl
		{
			get { return "public.ldap.office365china.redirectUrl"; }
		}

		protected override string GlobalPropertyOffice365SyncMicrosoft365GroupsAsUsers
		{
			get { return "public.ldap.office365china.syncMicrosoft365GroupsAsUsers"; }
		}
	}
}
