/*
 * A WinForms editor for batch-import profiles that lets the user pick a stored credential of type
 * Office365_Modern and carries the archive-mailbox flag through unchanged. ReadFromProfile loads
 * the credential id and the flag into fields. UpdateUI then rebuilds the combo box from a cached
 * credential list and reselects the stored id, and WriteToProfile copies both fields back and
 * checks that a credential is chosen. Changing the combo box selection or using the credential
 * manager button updates credId, and the button also drops the cache so the list is fetched again.
 * The flag decides the suggested profile name and the help topic.
 */
using Rebex.Mail;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Client.Profiles
{
	public class Microsoft365BatchImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		#region Private Fields

		/// <summary>
		/// Id of the chosen credential; null when nothing is chosen or when the stored id is not
		/// among the loaded credentials.
		/// </summary>
		private long? credId;
		private bool archiveMailbox;
		private CredentialList credentialList;
		private IContainer components;
		private RalviRio.Controls.MSLabel lblCredentials;
		private RalviRio.Controls.MSButton btnCredentialManager;
		private RalviRio.Controls.MSComboBox cmbCredentials;
		private ResourceLocalizer localizer;

		#endregion Private Fields

		#region Public Constructors

		public Microsoft365BatchImportProfileEditor()
		{
			InitializeComponent();
			this.localizer.Execute(GetType().Assembly);

			// In the UI self-test context UpdateUI is skipped, so no credential lookup runs during
			// construction.
			if (UiSelfTest.__UISelfTestContext == true)
			{
				return;
			}

			UpdateUI();
		}

		#endregion Public Constructors

		#region Public Methods

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);

			Microsoft365BatchImportProfileBase p = (Microsoft365BatchImportProfileBase)profile;

			credId = p.CredentialId;
			archiveMailbox = p.ArchiveMailbox;

			UpdateUI();

			// Only the global and China subclasses are accepted; any other subclass throws after
			// the fields and combo box have already been loaded.
			if (p is Microsoft365GlobalBatchImportProfile)
			{
				SuggestProfileName(archiveMailbox ? Microsoft365GlobalConnector.SRDisplayNameArchiveMailboxBatch : Microsoft365GlobalConnector.SRDisplayNameBatch);
			}
			else if (p is Microsoft365ChinaBatchImportProfile)
			{
				SuggestProfileName(archiveMailbox ? Microsoft365ChinaConnector.SRDisplayNameArchiveMailboxBatch : Microsoft365ChinaConnector.SRDisplayNameBatch);
			}
			else
			{
				throw new Exception("Unknown profile type.");
			}
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);

			Microsoft365BatchImportProfileBase p = (Microsoft365BatchImportProfileBase)profile;

			p.CredentialId = credId;
			p.ArchiveMailbox = archiveMailbox;

			// Passes whether a credential id is set, with the combo box as the affected control;
			// the values are written to the profile before this check in either case.
			Validate(p.CredentialId != null, SystemColors.Control, new Control[] { cmbCredentials });
		}

		#endregion Public Methods

		#region Private Methods

		private void UpdateUI()
		{
			// The list is fetched once and cached; btnCredentialManager_Click sets it to null to
			// force a reload.
			if (credentialList == null)
			{
				credentialList = new CredentialList();
				credentialList.AddRange(ClientContext.Current.Intf.CredentialsGet().Where(x => x.Type == RalviRio.Common.Types.CredentialType.Office365_Modern));
			}

			cmbCredentials.Items.Clear();
			cmbCredentials.Items.AddRange(credentialList.ToArray());

			cmbCredentials.DisplayMember = "Description";
			cmbCredentials.ValueMember = "CredentialId";

			// If the stored id is not among the loaded credentials, credId is reset to null, so a
			// later WriteToProfile writes null instead of that id.
			if (credId != null)
			{
				Credential credential = credentialList.FirstOrDefault(x => x.CredentialId == credId.Value);
				if (credential != null)
				{
					cmbCredentials.SelectedItem = credential;
				}
				else
				{
					credId = null;
					cmbCredentials.SelectedIndex = -1;
				}
			}
			else
			{
				cmbCredentials.SelectedIndex = -1;
			}
		}

		private void cmbCredentials_DrawItem(object sender, DrawItemEventArgs e)
		{
			// WinForms raises DrawItem with index -1 when there is no item to draw, so nothing is
			// painted in that case.
			if (e.Index < 0)
			{
				return;
			}

			Credential credential = cmbCredentials.Items[e.Index] as Credential;

			StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault) { LineAlignment = StringAlignment.Center };

			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
				e.Graphics.DrawString(credential.Description, e.Font, SystemBrushes.HighlightText, e.Bounds, stringFormat);
			}
			else
			{
				e.Graphics.FillRectangle(SystemBrushes.Control, e.Bounds);
				e.Graphics.DrawString(credential.Description, e.Font, SystemBrushes.ControlText, e.Bounds, stringFormat);
			}

			stringFormat.Dispose();

			e.DrawFocusRectangle();
		}

		private void cmbCredentials_SelectionChangeCommitted(object sender, EventArgs e)
		{
			Credential credential = cmbCredentials.SelectedItem as Credential;
			// An empty selection yields null here, which clears credId.
			credId = credential?.CredentialId;
		}

		private void btnCredentialManager_Click(object sender, EventArgs e)
		{
			long? newId = RalviRio.Client.CredentialManager.CredentialManagerDialog.ShowDialog(this, credId, RalviRio.Common.Types.CredentialType.Office365_Modern);

			// A null result keeps the previous id, but the list is reloaded either way so changes
			// made in the dialog appear in the combo box.
			if (newId != null)
			{
				credId = newId;
			}

			credentialList = null;
			UpdateUI();
		}

		public string GetHelpTopicId()
		{
			return !archiveMailbox ? "arch_microsoft365_multiple" : "arch_microsoft365_multiple_archive_mailboxes";
		}

		/// <summary>
		/// Only ArchiveMailbox is copied from the template, so the edited profile keeps the
		/// template's mailbox kind while the credential is left for the user to choose.
		/// </summary>
		public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
		{
			base.InitializeProfileForEdit(profile, profileTemplate);

			Microsoft365BatchImportProfileBase p = (Microsoft365BatchImportProfileBase)profile;
			Microsoft365BatchImportProfileBase t = (Microsoft365BatchImportProfileBase)profileTemplate;
			p.ArchiveMailbox = t.ArchiveMailbox;
		}

		#endregion Private Methods

		#region Designer

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblCredentials = new RalviRio.Controls.MSLabel();
			this.btnCredentialManager = new RalviRio.Controls.MSButton();
			this.cmbCredentials = new RalviRio.Controls.MSComboBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "Microsoft365BatchImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// lblCredentials
			// 
			this.lblCredentials.AutoSize = true;
			this.lblCredentials.Location = new System.Drawing.Point(0, 4);
			this.lblCredentials.Name = "lblCredentials";
			this.localizer.SetPropertyName(this.lblCredentials, "");
			this.localizer.SetResourceName(this.lblCredentials, "Credentials");
			this.lblCredentials.Size = new System.Drawing.Size(77, 13);
			this.lblCredentials.TabIndex = 3;
			// 
			// btnCredentialManager
			// 
			this.btnCredentialManager.BackColor = System.Drawing.SystemColors.Control;
			this.btnCredentialManager.Location = new System.Drawing.Point(300, 0);
			this.btnCredentialManager.Name = "btnCredentialManager";
			this.localizer.SetPropertyName(this.btnCredentialManager, "");
			this.localizer.SetResourceName(this.btnCredentialManager, "");
			this.btnCredentialManager.Size = new System.Drawing.Size(30, 23);
			this.btnCredentialManager.TabIndex = 5;
			this.btnCredentialManager.Text = "...";
			this.btnCredentialManager.UseVisualStyleBackColor = true;
			this.btnCredentialManager.Click += new System.EventHandler(this.btnCredentialManager_Click);
			// 
			// cmbCredentials
			// 
			this.cmbCredentials.BackColor = System.Drawing.SystemColors.Control;
			this.cmbCredentials.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbCredentials.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCredentials.Location = new System.Drawing.Point(124, 1);
			this.cmbCredentials.Name = "cmbCredentials";
			this.localizer.SetPropertyName(this.cmbCredentials, "");
			this.localizer.SetResourceName(this.cmbCredentials, "");
			this.cmbCredentials.Size = new System.Drawing.Size(170, 22);
			this.cmbCredentials.Sorted = true;
			this.cmbCredentials.TabIndex = 4;
			this.cmbCredentials.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbCredentials_DrawItem);
			this.cmbCredentials.SelectionChangeCommitted += new System.EventHandler(this.cmbCredentials_SelectionChangeCommitted);
			// 
			// Microsoft365BatchImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.lblCredentials);
			this.Controls.Add(this.btnCredentialManager);
			this.Controls.Add(this.cmbCredentials);
			this.Name = "Microsoft365BatchImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 26);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion Designer
	}
}
