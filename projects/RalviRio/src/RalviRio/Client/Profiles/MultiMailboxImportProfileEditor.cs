/*
 * Edits a MultiMailboxImportProfile for IMAP-based import of many mailboxes. The SubType is copied
 * from the template in InitializeProfileForEdit and cached by ReadFromProfile, and it reshapes the
 * form. For Kerio the user name is a fixed read-only placeholder and is stored as null. Every
 * subtype except Generic hides the identity selector. WriteToProfile normalizes the fields and
 * validates host, user name and password, and the subtype also picks the help topic and suggested
 * profile name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles {
	public class MultiMailboxImportProfileEditor : ProfileEditorBase, IProfileEditor {

		/// <summary>
		/// Cached by ReadFromProfile and read afterwards by WriteToProfile, GetSuggestedProfileName
		/// and GetHelpTopicId.
		/// </summary>
		private MultiMailboxImportProfile.MultiMailboxSubType _subType;

		private IContainer components;
		private MSLabel lblHost;
		private MSTextBox edtHost;
		private MSComboBox cmbProtocol;
		private MSLabel lblProtocol;
		private ResourceLocalizer localizer;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
		private MSLabel lblPassword;
		private MSTextBox edtPassword;
		private MSLabel lblUserName;
		private MSTextBox edtUserName;
		private MSComboBox cmbIdentity;
		private MSLabel lblIdentity;
		private MSLabel lblIdentityNote;

		public MultiMailboxImportProfileEditor() {

			InitializeComponent();

			localizer.Execute(GetType().Assembly);

			// Binding finds Description and Value by name on IdentityListEntry, so SelectedValue
			// yields an IdentityToActAsKind.
			cmbIdentity.DataSource = new List<IdentityListEntry> {
				new IdentityListEntry(MultiMailboxImportProfile.IdentityToActAsKind.PrimaryEmailAddress, StringResources.IdentityToActAsEmailAddress),
				new IdentityListEntry(MultiMailboxImportProfile.IdentityToActAsKind.PrimaryEmailAddressLocalPart, StringResources.IdentityToActAsEmailAddressLocalPart),
				new IdentityListEntry(MultiMailboxImportProfile.IdentityToActAsKind.Username, StringResources.IdentityToActAsUsername),
				new IdentityListEntry(MultiMailboxImportProfile.IdentityToActAsKind.UsernameLocalPart, StringResources.IdentityToActAsUsernameLocalPart)
			};
			cmbIdentity.DisplayMember = "Description";
			cmbIdentity.ValueMember = "Value";
		}

		public override void ReadFromProfile(Profile2 profile) {

			base.ReadFromProfile(profile);

			var mailBoxImportProfile = (MultiMailboxImportProfile)profile;

			_subType = mailBoxImportProfile.SubType;

			edtHost.Text = mailBoxImportProfile.Host;
			// Matches one of the combo items "IMAP", "IMAP-TLS" or "IMAP-SSL".
			cmbProtocol.Text = mailBoxImportProfile.Protocol;
			chkIgnoreSSLPolicyErrors.Checked = mailBoxImportProfile.IgnoreSSLPolicyErrors;

			// Same rule as cmbProtocol_SelectedIndexChanged: the SSL option shows only for the TLS
			// and SSL variants.
			chkIgnoreSSLPolicyErrors.Visible = (mailBoxImportProfile.Protocol != "IMAP");

			if (_subType == MultiMailboxImportProfile.MultiMailboxSubType.Kerio) {
				// Placeholder text only; WriteToProfile never reads it for Kerio.
				edtUserName.Text = "(Kerio Master)";
				edtUserName.ReadOnly = true;
			}
			else {
				edtUserName.Text = mailBoxImportProfile.UserName;
				edtUserName.ReadOnly = false;
			}

			edtPassword.Text = mailBoxImportProfile.Password;

			// The identity controls are hidden, but SelectedValue is still set below, so the
			// stored kind round-trips unchanged.
			if (mailBoxImportProfile.SubType != MultiMailboxImportProfile.MultiMailboxSubType.Generic) {
				lblIdentity.Visible = false;
				cmbIdentity.Enabled = false;
				cmbIdentity.Visible = false;
				lblIdentityNote.Visible = false;
			}

			cmbIdentity.SelectedValue = mailBoxImportProfile.IdentityToActAsType;
		}

		public override void WriteToProfile(Profile2 profile) {

			base.WriteToProfile(profile);

			var mailBoxImportProfile = (MultiMailboxImportProfile)profile;

			mailBoxImportProfile.Host = NormStr(edtHost.Text);
			mailBoxImportProfile.Protocol = NormStr(cmbProtocol.Text);
			mailBoxImportProfile.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;

			if (_subType == MultiMailboxImportProfile.MultiMailboxSubType.Kerio) {
				mailBoxImportProfile.UserName = null;
			}
			else {
				mailBoxImportProfile.UserName = NormStr(edtUserName.Text);
			}

			// The password goes through NormPasswordStr, unlike the other text fields.
			mailBoxImportProfile.Password = NormPasswordStr(edtPassword.Text);
			// The cast relies on the combo being bound to IdentityToActAsKind values in the
			// constructor.
			mailBoxImportProfile.IdentityToActAsType = (MultiMailboxImportProfile.IdentityToActAsKind)cmbIdentity.SelectedValue;

			// Validate input
			Validate(mailBoxImportProfile.Host != null && HostValidation.HostAndPort.IsMatch(mailBoxImportProfile.Host), edtHost);

			// Kerio has no user name to check because it is always written as null.
			if (_subType != MultiMailboxImportProfile.MultiMailboxSubType.Kerio) {
				Validate(mailBoxImportProfile.UserName != null, edtUserName);
			}

			Validate(mailBoxImportProfile.Password != null, edtPassword);
		}

		internal override string GetSuggestedProfileName() {
			return MultiMailboxImportProfile.GetDisplayName(_subType);
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e) {

			// Index 0 is plain "IMAP", so the checkbox shows for the other two items.
			chkIgnoreSSLPolicyErrors.Visible = (cmbProtocol.SelectedIndex != 0);
		}

		public string GetHelpTopicId() {

			// Each named subtype has its own topic; any other value returns null.
			switch (_subType) {
				case MultiMailboxImportProfile.MultiMailboxSubType.MDaemon:
					return "arch_mdaemon_mailboxes";

				case MultiMailboxImportProfile.MultiMailboxSubType.Kerio:
					return "arch_kerio_mailboxes";

				case MultiMailboxImportProfile.MultiMailboxSubType.IceWarp:
					return "arch_icewarp_mailboxes";

				case MultiMailboxImportProfile.MultiMailboxSubType.Generic:
					return "arch_imapbatch";

				default:
					return null;
			}
		}

		public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate) {

			base.InitializeProfileForEdit(profile, profileTemplate);

			var multiMailboxImportProfile = (MultiMailboxImportProfile)profile;
			var multiMailboxImportProfileTemplate = (MultiMailboxImportProfile)profileTemplate;

			// The subtype and identity kind come from the template so the form opens in the right
			// mode.
			multiMailboxImportProfile.SubType = multiMailboxImportProfileTemplate.SubType;
			multiMailboxImportProfile.IdentityToActAsType = multiMailboxImportProfileTemplate.IdentityToActAsType;
		}

		protected override void Dispose(bool disposing) {

			if (disposing && components != null) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Controls sit at fixed coordinates rather than docking.
		/// </summary>
		private void InitializeComponent() {
			this.components = new Container();
			this.lblHost = new MSLabel();
			this.edtHost = new MSTextBox();
			this.cmbProtocol = new MSComboBox();
			this.lblProtocol = new MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.chkIgnoreSSLPolicyErrors = new MSCheckBox();
			this.lblPassword = new MSLabel();
			this.edtPassword = new MSTextBox();
			this.lblUserName = new MSLabel();
			this.edtUserName = new MSTextBox();
			this.cmbIdentity = new MSComboBox();
			this.lblIdentity = new MSLabel();
			this.lblIdentityNote = new MSLabel();
			((ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// lblHost
			// 
			this.lblHost.AutoSize = true;
			this.lblHost.Location = new Point(0, 3);
			this.lblHost.Name = "lblHost";
			this.localizer.SetPropertyName(this.lblHost, "");
			this.localizer.SetResourceName(this.lblHost, "cm:Host");
			this.lblHost.Size = new Size(62, 13);
			this.lblHost.TabIndex = 0;
			// 
			// edtHost
			// 
			this.edtHost.Location = new Point(85, 0);
			this.edtHost.Name = "edtHost";
			this.localizer.SetPropertyName(this.edtHost, "");
			this.localizer.SetResourceName(this.edtHost, "");
			this.edtHost.Size = new Size(206, 21);
			this.edtHost.TabIndex = 1;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 70;
			this.cmbProtocol.Items.AddRange(new object[] { "IMAP", "IMAP-TLS", "IMAP-SSL" });
			this.cmbProtocol.Location = new Point(85, 27);
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Size = new Size(70, 21);
			this.cmbProtocol.TabIndex = 3;
			this.cmbProtocol.SelectedIndexChanged += new EventHandler(this.cmbProtocol_SelectedIndexChanged);
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new Point(0, 30);
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "cm:Protocol");
			this.lblProtocol.Size = new Size(79, 13);
			this.lblProtocol.TabIndex = 2;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "MultiMailboxImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new Point(161, 29);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new Size(164, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 4;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new Point(0, 84);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "cm:Password");
			this.lblPassword.Size = new Size(86, 13);
			this.lblPassword.TabIndex = 7;
			// 
			// edtPassword
			// 
			this.edtPassword.Location = new Point(85, 81);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new Size(206, 21);
			this.edtPassword.TabIndex = 8;
			this.edtPassword.UseSystemPasswordChar = true;
			// 
			// lblUserName
			// 
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new Point(0, 57);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "cm:UserName");
			this.lblUserName.Size = new Size(89, 13);
			this.lblUserName.TabIndex = 5;
			// 
			// edtUserName
			// 
			this.edtUserName.Location = new Point(85, 54);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new Size(206, 21);
			this.edtUserName.TabIndex = 6;
			// 
			// cmbIdentity
			// 
			this.cmbIdentity.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbIdentity.FormattingEnabled = true;
			this.cmbIdentity.Location = new Point(85, 108);
			this.cmbIdentity.Name = "cmbIdentity";
			this.localizer.SetPropertyName(this.cmbIdentity, "");
			this.localizer.SetResourceName(this.cmbIdentity, "");
			this.cmbIdentity.Size = new Size(206, 21);
			this.cmbIdentity.TabIndex = 10;
			// 
			// lblIdentity
			// 
			this.lblIdentity.AutoSize = true;
			this.lblIdentity.Location = new Point(0, 111);
			this.lblIdentity.Name = "lblIdentity";
			this.localizer.SetPropertyName(this.lblIdentity, "");
			this.localizer.SetResourceName(this.lblIdentity, "Identity");
			this.lblIdentity.Size = new Size(61, 13);
			this.lblIdentity.TabIndex = 9;
			// 
			// lblIdentityNote
			// 
			this.lblIdentityNote.Font = new Font("Tahoma", 7F);
			this.lblIdentityNote.Location = new Point(85, 132);
			this.lblIdentityNote.Name = "lblIdentityNote";
			this.localizer.SetPropertyName(this.lblIdentityNote, "");
			this.localizer.SetResourceName(this.lblIdentityNote, "IdentityNote");
			this.lblIdentityNote.Size = new Size(206, 39);
			this.lblIdentityNote.TabIndex = 11;
			// 
			// MultiMailboxImportProfileEditor
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.lblIdentityNote);
			this.Controls.Add(this.lblIdentity);
			this.Controls.Add(this.cmbIdentity);
			this.Controls.Add(this.edtUserName);
			this.Controls.Add(this.cmbProtocol);
			this.Controls.Add(this.edtPassword);
			this.Controls.Add(this.lblUserName);
			this.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.Controls.Add(this.lblProtocol);
			this.Controls.Add(this.edtHost);
			this.Controls.Add(this.lblHost);
			this.Controls.Add(this.lblPassword);
			this.Name = "MultiMailboxImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new Size(380, 174);
			((ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Read-only item for the identity combo, exposing its fields through the properties that
		/// binding reads by name.
		/// </summary>
		private struct IdentityListEntry {
			private readonly MultiMailboxImportProfile.IdentityToActAsKind _value;
			private readonly string _description;

			public MultiMailboxImportProfile.IdentityToActAsKind Value => _value;
			public string Description => _description;

			public IdentityListEntry(MultiMailboxImportProfile.IdentityToActAsKind value, string description) {
				_value = value;
				_description = description;
			}
		}
	}
}
