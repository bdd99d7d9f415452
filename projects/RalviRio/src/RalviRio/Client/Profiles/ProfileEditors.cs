/*
 * Editors that let the user pick one stored credential of a fixed CredentialType, plus a mailbox
 * address or export settings, and copy these to and from a profile. ReadFromProfile sets
 * CredentialId. Its setter runs UpdateUI, which loads the credentials of that type from the server
 * once and selects the stored one, or clears the id if it is not found. WriteToProfile copies the
 * fields back and validates them afterwards. DoSuggestProfileName proposes a name from the
 * mailbox, or else from DisplayNameFromConnector. The Outlook.com editor stands apart: it keeps a
 * refresh token obtained by interactive sign-in instead of a credential.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Client.CredentialManager;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	/// <summary>
	/// The editors ProfileEditorManager names that no file has: a credential of one type from the credential manager and,
	/// for one mailbox, its address. The Microsoft 365 ones (profiles ending in 2: Graph import, Graph batch import,
	/// IMAP/OAuth export; an Office365_Modern app credential) show the texts of the matching Microsoft365*ProfileEditor
	/// (same resource keys: Credentials, Mailbox, cm:Test).
	/// </summary>
	public abstract class CredentialProfileEditorBase : ProfileEditorBase, IHelpTopicProvider
	{
		/// <summary>
		/// Owns the localizer and is disposed in Dispose.
		/// </summary>
		private readonly IContainer components = new Container();
		private readonly ResourceLocalizer localizer;
		private readonly MSComboBox cmbCredentials = new MSComboBox();
		/// <summary>
		/// Null when the editor was built without a mailbox. Mailbox, ValidateInput and
		/// DoSuggestProfileName all check for this.
		/// </summary>
		private readonly MSTextBox edtMailbox;
		/// <summary>
		/// Cache of the credentials of credentialType. Null means UpdateUI reloads it from the
		/// server; the credential manager button resets it to null.
		/// </summary>
		private CredentialList credentialList;
		private readonly RalviRio.Common.Types.CredentialType credentialType;
		/// <summary>
		/// Id of the chosen credential, or null when none is chosen. It is written by the combo
		/// box, the CredentialId setter and the credential manager button.
		/// </summary>
		private long? credId;

		protected CredentialProfileEditorBase(string resourcePrefix, RalviRio.Common.Types.CredentialType credentialType, bool withMailbox)
		{
			this.credentialType = credentialType;
			SuspendLayout();
			localizer = new ResourceLocalizer(components);
			((ISupportInitialize)localizer).BeginInit();
			localizer.ResourcePrefix = resourcePrefix;
			localizer.ResourceSource = "RalviRio.Client.Profiles.UI";

			var lblCredentials = new MSLabel { AutoSize = true, Location = new Point(0, 6) };
			localizer.SetResourceName(lblCredentials, "Credentials");
			cmbCredentials.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbCredentials.Location = new Point(120, 3);
			cmbCredentials.Size = new Size(260, 21);
			// SelectionChangeCommitted fires for user choices only, so the SelectedItem set inside
			// UpdateUI does not come back here.
			cmbCredentials.SelectionChangeCommitted += delegate { credId = (cmbCredentials.SelectedItem as Credential)?.CredentialId; };
			var btnCredentialManager = new MSButton { Location = new Point(386, 2), Size = new Size(26, 23), Text = "..." };
			btnCredentialManager.Click += btnCredentialManager_Click;
			Controls.Add(lblCredentials);
			Controls.Add(cmbCredentials);
			Controls.Add(btnCredentialManager);

			if (withMailbox)
			{
				var lblMailbox = new MSLabel { AutoSize = true, Location = new Point(0, 36) };
				localizer.SetResourceName(lblMailbox, "Mailbox");
				edtMailbox = new MSTextBox { Location = new Point(120, 33), Size = new Size(260, 21) };
				edtMailbox.TextChanged += delegate { DoSuggestProfileName(); };
				var btnTest = new MSButton { Location = new Point(120, 63), Size = new Size(100, 23) };
				localizer.SetResourceName(btnTest, "cm:Test");
				btnTest.Click += btnTest_Click;
				Controls.Add(lblMailbox);
				Controls.Add(edtMailbox);
				Controls.Add(btnTest);
			}

			((ISupportInitialize)localizer).EndInit();
			ResumeLayout(false);
			PerformLayout();
			// Subclasses that add controls after this constructor has run must call Execute again,
			// as the export bundle editor does.
			localizer.Execute(GetType().Assembly);
		}

		/// <summary>
		/// The localizer of the editor's texts, for the controls a subclass adds.
		/// </summary>
		protected ResourceLocalizer Localizer => localizer;

		protected string Mailbox
		{
			// Returns null without a mailbox field; otherwise it returns whatever NormStr makes of
			// the text.
			get { return edtMailbox == null ? null : NormStr(edtMailbox.Text); }
			set { if (edtMailbox != null) edtMailbox.Text = value; }
		}

		protected long? CredentialId
		{
			get { return credId; }
			// Setting the id refreshes the combo box. UpdateUI may set the id back to null if no
			// credential of this type has it.
			set { credId = value; UpdateUI(); }
		}

		/// <summary>
		/// The fallback name for DoSuggestProfileName when no mailbox-based name is available.
		/// </summary>
		protected abstract string DisplayNameFromConnector { get; }

		public abstract string GetHelpTopicId();

		/// <summary>
		/// Credential and (with a mailbox) a valid e-mail address are required.
		/// </summary>
		protected void ValidateInput()
		{
			Validate(credId.HasValue, Color.FromKnownColor(KnownColor.Control), cmbCredentials);
			if (edtMailbox != null)
			{
				Validate(Mailbox != null && EmailValidator.IsEmailAddress(Mailbox), edtMailbox);
			}
		}

		protected void DoSuggestProfileName()
		{
			// Without a mailbox field, name stays null and the suggestion falls back to
			// DisplayNameFromConnector.
			string name = edtMailbox == null ? null : MailboxNaming.GetMailboxDisplayName(null, Mailbox);
			SuggestProfileName(name ?? DisplayNameFromConnector);
		}

		private void UpdateUI()
		{
			// The list is fetched from the server only when it is null, and it keeps only
			// credentials whose Type matches this editor's type.
			if (credentialList == null)
			{
				credentialList = new CredentialList();
				credentialList.AddRange(ClientContext.Current.Intf.CredentialsGet().Where(x => x.Type == credentialType));
			}
			cmbCredentials.Items.Clear();
			cmbCredentials.Items.AddRange(credentialList.ToArray());
			cmbCredentials.DisplayMember = "Description";
			cmbCredentials.ValueMember = "CredentialId";
			// Example: a profile stores id 7, but only ids 3 and 5 have this type. The combo box
			// then shows nothing and credId becomes null, so ValidateInput marks the combo box.
			Credential credential = credId.HasValue ? credentialList.FirstOrDefault(x => x.CredentialId == credId) : null;
			if (credential == null)
			{
				credId = null;
				cmbCredentials.SelectedIndex = -1;
			}
			else
			{
				cmbCredentials.SelectedItem = credential;
			}
		}

		private void btnCredentialManager_Click(object sender, EventArgs e)
		{
			// The dialog returns the chosen id or null; on null the previous id stays. The list is
			// dropped either way, so the combo box shows the credentials as they are after the
			// dialog. If the kept id no longer exists, UpdateUI clears it.
			long? id = CredentialManagerDialog.ShowDialog(this, credId, credentialType);
			if (id.HasValue)
			{
				credId = id;
			}
			credentialList = null;
			UpdateUI();
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			// The test runs only after the host has accepted the page's current input.
			if (ProfileEditorHost.InvokePageAccepting())
			{
				ProfileEditorHost.InteractiveTest();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// One Microsoft 365 mailbox through Microsoft Graph (Microsoft365Global/ChinaImportProfile2).
	/// </summary>
	public class M365ImportProfileEditor : CredentialProfileEditorBase
	{
		/// <summary>
		/// The profile's display name, read in ReadFromProfile, used as the fallback suggestion.
		/// </summary>
		private string displayName;

		public M365ImportProfileEditor() : base("Microsoft365ImportProfileEditor_", RalviRio.Common.Types.CredentialType.Office365_Modern, true)
		{
		}

		protected override string DisplayNameFromConnector => displayName;

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			var p = (Microsoft365ImportProfileBase2)profile;
			// displayName must be set before Mailbox. Setting Mailbox raises TextChanged, which
			// already suggests a name from it.
			displayName = p.GetDisplayName();
			CredentialId = p.CredentialId;
			Mailbox = p.Mailbox;
			// Called explicitly because TextChanged does not fire when the mailbox text is
			// unchanged.
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			var p = (Microsoft365ImportProfileBase2)profile;
			p.CredentialId = CredentialId;
			p.Mailbox = Mailbox;
			// The profile receives the values even when validation then marks them as invalid.
			ValidateInput();
		}

		public override string GetHelpTopicId()
		{
			return "arch_microsoft365_single";
		}
	}

	/// <summary>
	/// All mailboxes of a Microsoft 365 tenant through Microsoft Graph (Microsoft365Global/ChinaBatchImportProfile2); the
	/// users are chosen on the editor dialog's batch users page.
	/// </summary>
	public class M365BatchImportProfileEditor : CredentialProfileEditorBase
	{
		private string displayName;

		public M365BatchImportProfileEditor() : base("Microsoft365BatchImportProfileEditor_", RalviRio.Common.Types.CredentialType.Office365_Modern, false)
		{
		}

		protected override string DisplayNameFromConnector => displayName;

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			var p = (Microsoft365BatchImportProfileBase2)profile;
			displayName = p.GetDisplayName();
			CredentialId = p.CredentialId;
			// Without a mailbox field, this suggestion is always the profile's display name.
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			var p = (Microsoft365BatchImportProfileBase2)profile;
			p.CredentialId = CredentialId;
			ValidateInput();
		}

		public override string GetHelpTopicId()
		{
			return "arch_microsoft365_multiple";
		}
	}

	/// <summary>
	/// Export into one Microsoft 365 mailbox over IMAP with OAuth (Microsoft365Global/ChinaExportProfile2).
	/// </summary>
	public class M365ExportProfileEditor : CredentialProfileEditorBase
	{
		private string displayName;

		public M365ExportProfileEditor() : base("Microsoft365ExportProfileEditor_", RalviRio.Common.Types.CredentialType.Office365_Modern, true)
		{
		}

		protected override string DisplayNameFromConnector => displayName;

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			// The export profile shares the credential and mailbox fields through
			// ImapExportProfileBase.
			var p = (ImapExportProfileBase)profile;
			displayName = p.GetDisplayName();
			CredentialId = p.CredentialId;
			Mailbox = p.Mailbox;
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			var p = (ImapExportProfileBase)profile;
			p.CredentialId = CredentialId;
			p.Mailbox = Mailbox;
			ValidateInput();
		}

		public override string GetHelpTopicId()
		{
			return "expo_microsoft365";
		}
	}

	/// <summary>
	/// The export bundle (ExportProfile2 of ExportBundleConnector): zip files signed with a signed-envelope certificate from
	/// the credential manager, written into a target folder, each at most MaxZipFileSizeMB large.
	/// </summary>
	public class BelvarexBulkExportProfileEditor : CredentialProfileEditorBase, IFinalCheck
	{
		private readonly MSTextBox edtTargetFolder = new MSTextBox { Location = new Point(120, 33), Size = new Size(260, 21) };
		/// <summary>
		/// Accepts 1 to 1048576 MB.
		/// </summary>
		private readonly NumericUpDown numMaxZipFileSize = new NumericUpDown { Location = new Point(120, 63), Size = new Size(80, 21), Minimum = 1, Maximum = 1024 * 1024 };

		/// <summary>
		/// Built without a mailbox, so the target folder and zip size take the rows that other
		/// editors use for the mailbox and the test button.
		/// </summary>
		public BelvarexBulkExportProfileEditor() : base("BelvarexBulkExportProfileEditor_", RalviRio.Common.Types.CredentialType.SignedEnvelope, false)
		{
			var lblTargetFolder = new MSLabel { AutoSize = true, Location = new Point(0, 36) };
			Localizer.SetResourceName(lblTargetFolder, "TargetFolder");
			var btnBrowse = new MSButton { Location = new Point(386, 32), Size = new Size(26, 23), Text = "..." };
			btnBrowse.Click += btnBrowse_Click;
			edtTargetFolder.TextChanged += delegate { DoSuggestProfileName(); };
			var lblMaxZipFileSize = new MSLabel { AutoSize = true, Location = new Point(0, 66) };
			Localizer.SetResourceName(lblMaxZipFileSize, "MaxZipFileSize");
			Controls.Add(lblTargetFolder);
			Controls.Add(edtTargetFolder);
			Controls.Add(btnBrowse);
			Controls.Add(lblMaxZipFileSize);
			Controls.Add(numMaxZipFileSize);
			// Localizes the controls added here, which the base constructor's Execute could not
			// see.
			Localizer.Execute(GetType().Assembly);
		}

		protected override string DisplayNameFromConnector
		{
			get
			{
				// The suggested name is the connector's name, followed by a space and what
				// SafeGetFileName returns for the folder. When that result is empty, the name is
				// the connector's name alone.
				string folder = PathHelper.SafeGetFileName(NormStr(edtTargetFolder.Text));
				string name = new ExportBundleConnector().GetDisplayName();
				return string.IsNullOrEmpty(folder) ? name : name + " " + folder;
			}
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			var p = (ExportProfile2)profile;
			CredentialId = p.CredentialId;
			edtTargetFolder.Text = p.TargetFolder;
			// Clamped because NumericUpDown throws when Value lies outside its range. A stored 0
			// becomes 1, and a stored 2000000 becomes 1048576.
			numMaxZipFileSize.Value = Math.Max(numMaxZipFileSize.Minimum, Math.Min(numMaxZipFileSize.Maximum, p.MaxZipFileSizeMB));
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			var p = (ExportProfile2)profile;
			p.CredentialId = CredentialId;
			p.TargetFolder = NormStr(edtTargetFolder.Text);
			p.MaxZipFileSizeMB = (long)numMaxZipFileSize.Value;
			ValidateInput();
			// Besides the credential, a target folder is required.
			Validate(p.TargetFolder != null, edtTargetFolder);
		}

		public bool DoFinalCheck()
		{
			// The result of the path check on the target folder is returned as the final check.
			return ShowInvalidPathInputReaction(edtTargetFolder);
		}

		public override string GetHelpTopicId()
		{
			return "expo_bundle";
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					edtTargetFolder.Text = dialog.SelectedPath;
				}
			}
		}
	}

	/// <summary>
	/// An Outlook.com mailbox (OutlookComImportProfile): its address and Microsoft's sign-in, whose refresh token the
	/// profile keeps as its password (as EmailAccountProfileWizard sets it).
	/// </summary>
	public class OutlookComImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		private readonly IContainer components = new Container();
		private readonly MSTextBox edtEmailAddress = new MSTextBox { Location = new Point(120, 3), Size = new Size(260, 21) };
		private readonly MSButton btnAuthorize = new MSButton { Location = new Point(120, 33), Size = new Size(160, 23) };
		/// <summary>
		/// The profile's Password, kept here rather than in a control. It is replaced only when
		/// authorization returns a token.
		/// </summary>
		private string refreshToken;

		public OutlookComImportProfileEditor()
		{
			var localizer = new ResourceLocalizer(components)
			{
				ResourcePrefix = "OutlookComImportProfileEditor_",
				ResourceSource = "RalviRio.Client.Profiles.UI"
			};
			var lblEmailAddress = new MSLabel { AutoSize = true, Location = new Point(0, 6) };
			localizer.SetResourceName(lblEmailAddress, "EmailAddress");
			localizer.SetResourceName(btnAuthorize, "Authorize");
			// The suggested name is the address, or the connector's name when the normalized
			// address is null.
			edtEmailAddress.TextChanged += delegate { SuggestProfileName(NormStr(edtEmailAddress.Text) ?? new OutlookComConnector().GetDisplayName()); };
			btnAuthorize.Click += btnAuthorize_Click;
			Controls.Add(lblEmailAddress);
			Controls.Add(edtEmailAddress);
			Controls.Add(btnAuthorize);
			localizer.Execute(GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			var p = (OutlookComImportProfile)profile;
			refreshToken = p.Password;
			edtEmailAddress.Text = p.EmailAddress;
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			var p = (OutlookComImportProfile)profile;
			p.EmailAddress = NormStr(edtEmailAddress.Text);
			p.Password = refreshToken;
			Validate(p.EmailAddress != null && EmailValidator.IsEmailAddress(p.EmailAddress), edtEmailAddress);
			// The Authorize button is marked until a refresh token exists.
			Validate(!string.IsNullOrEmpty(refreshToken), Color.FromKnownColor(KnownColor.Control), btnAuthorize);
		}

		public string GetHelpTopicId()
		{
			return "arch_outlookcom";
		}

		private void btnAuthorize_Click(object sender, EventArgs e)
		{
			string emailAddress = NormStr(edtEmailAddress.Text);
			// Task.Run takes the async sign-in off the UI thread's context, and Result waits until
			// it ends. A null result leaves the previous token in place.
			string token = System.Threading.Tasks.Task.Run(async () => await OutlookComAuthorization.AuthorizeOutlookComAccess(null, emailAddress)).Result;
			if (token != null)
			{
				refreshToken = token;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
