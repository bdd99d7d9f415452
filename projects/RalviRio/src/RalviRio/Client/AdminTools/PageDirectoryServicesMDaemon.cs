/*
 * Loads and saves MDaemon directory settings held in global store properties under
 * public.ldap.mdaemon. The constructor fills the code-page and protocol lists, ReadSettings fills
 * the controls from the store, and WriteSettings writes them back. Groups are kept in _groups as a
 * space-separated string, not in a control. UpdateUI copies that string into the read-only groups
 * box and sets the SSL-errors checkbox's visibility.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Controls;
using RalviRio.Core;
using RalviRio.Common.Dialogs;

namespace RalviRio.Client.AdminTools
{
	public partial class PageDirectoryServicesMDaemon
		: MSUserControl, RalviRio.Client.AdminTools.IPageDirectoryServicesSubpage
	{
		/// <summary>
		/// Index 1 is "IMAP-TLS" in the order the constructor adds protocols.
		/// </summary>
		private const int ImapProtocolDefaultIndex = 1;
		/// <summary>
		/// Null until assigned; btnGroupsSelect_Click treats null as an empty list.
		/// </summary>
		private string _groups;

		public PageDirectoryServicesMDaemon()
		{
			this.InitializeComponent();

			this.localizer.Execute(this.GetType().Assembly);

			// Under UI self-test the lists are not refilled, so both combos keep the designer's
			// items.
			if (UiSelfTest.__UISelfTestContext)
				return;

			// code page
			var encodings = new List<ComboItem<int>>();
			foreach (var encoding in Encoding.GetEncodings())
			{
				encodings.Add(new ComboItem<int>(encoding.DisplayName, encoding.CodePage));
			}
			// Encodings are sorted by display name, ignoring case in the current culture; the
			// system-default entry is added before them, so it stays first.
			encodings.Sort((a, b) =>
			{
				return string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase);
			});

			this.cmbCodePage.Items.Clear();
			// Value 0 marks the system default; WriteSettings clears the stored property when 0 is
			// chosen, and ReadSettings maps a null ToInt32 result back to 0.
			this.cmbCodePage.Items.Add(new ComboItem<int>(StringResources.MDaemonSystemDefaultCodePage, 0));
			this.cmbCodePage.Items.AddRange(encodings.ToArray());

			// protocol
			this.cmbProtocol.Items.Clear();
			this.cmbProtocol.Items.Add("IMAP");
			this.cmbProtocol.Items.Add("IMAP-TLS");
			this.cmbProtocol.Items.Add("IMAP-SSL");
			this.cmbProtocol.SelectedIndex = ImapProtocolDefaultIndex;

			this.UpdateUI();
		}

		#region IPageDirectoryServicesSubpage implementation

		public void ReadSettings()
		{
			this.edtAppPath.Text = ClientContext.Current.StoreGetGlobalProperty("public.ldap.mdaemon.appPath");

			int codePage =
				TextNormalizer.ToInt32(ClientContext.Current.StoreGetGlobalProperty("public.ldap.mdaemon.codePage"))
				?? 0;
			this.cmbCodePage.SelectValue(codePage, 0);

			this._groups = TextNormalizer.Normalize(ClientContext.Current.StoreGetGlobalProperty("public.ldap.mdaemon.groups"));

			this.edtHost.Text = ClientContext.Current.StoreGetGlobalProperty("public.ldap.mdaemon.auth.imap.host");
			this.cmbProtocol.SelectValue(ClientContext.Current.StoreGetGlobalProperty("public.ldap.mdaemon.auth.imap.protocol"), ImapProtocolDefaultIndex);
			this.chkIgnoreSSLPolicyErrors.Checked = ClientContext.Current.StoreGetGlobalPropertyBool("public.ldap.mdaemon.auth.imap.ignoreSslPolicyErrors") ?? false;

			this.UpdateUI();
		}

		public bool WriteSettings()
		{
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.appPath", this.edtAppPath.TextNormalized, null);

			// Example: picking the system default gives 0, so null is written; picking code page
			// 65001 stores "65001" in invariant culture.
			int i = this.cmbCodePage.GetSelectedListItemValue<int>();
			if (i != 0)
				ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.codePage", i.ToString(CultureInfo.InvariantCulture), null);
			else
				ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.codePage", null, null);

			ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.groups", this._groups, null);


			ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.auth.imap.host", this.edtHost.TextNormalized, null);
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.auth.imap.protocol", this.cmbProtocol.Text, null);
			ClientContext.Current.StoreSetGlobalProperty("public.ldap.mdaemon.auth.imap.ignoreSslPolicyErrors", this.chkIgnoreSSLPolicyErrors.Checked, null);

			return true;
		}

		#endregion

		private void btnGroupsSelect_Click(object sender, EventArgs e)
		{
			// Every field is saved before groups are fetched, so a click commits the page's edits
			// even if the dialog is then cancelled.
			if (!this.WriteSettings())
			{
				ImageListFactory.ShowValidationFailed(this);
				return;
			}

			DirectoryGroup[] groups = ClientContext.Current.Intf.DirectoryGetGroups();

			// Example: "a@x b@x" becomes [a@x, b@x], which the dialog edits in place; it is joined
			// back with spaces only when the dialog returns true.
			List<string> selectedAddresses = new List<string>(TextNormalizer.SafeSplit(this._groups ?? string.Empty, ' '));

			if (GroupBrowserDialog.ShowDialog(this, groups, selectedAddresses))
			{
				this._groups = TextNormalizer.SafeJoin(selectedAddresses.ToArray(), ' ', false);
				this.UpdateUI();
			}
		}


		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateUI();
		}

		private void UpdateUI()
		{
			// Only plain IMAP hides the checkbox.
			this.chkIgnoreSSLPolicyErrors.Visible = this.cmbProtocol.TextNormalized != "IMAP";

			this.edtGroups.Text = PageDirectoryServices.FormatGroups(this._groups, ' ');
		}

		private void btnAppPathBrowse_Click(object sender, EventArgs e)
		{
			string selectedFolder = ServerFolderBrowserDialog.ShowDialog(this, this.lblAppPath.Text.TrimEnd(':'), false, this.edtAppPath.TextNormalized);

			// A null result leaves the current path unchanged.
			if (selectedFolder != null)
				this.edtAppPath.Text = selectedFolder;
		}
	}
}
