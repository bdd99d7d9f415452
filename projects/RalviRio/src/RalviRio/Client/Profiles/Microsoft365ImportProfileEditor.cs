/*
 * Edits an import profile's credential, mailbox address and, in public-folder mode, its target
 * folder. ReadFromProfile loads the values and the two mode flags, publicFolders and
 * archiveMailbox, into fields; these flags are set only from the profile and are never changed by
 * any control here. The flags decide whether the target-folder panel is shown, which connector
 * display name serves as the fallback name, how the profile name is suggested and which help topic
 * is returned. WriteToProfile stores the values back and flags any invalid field. Credentials are
 * cached and refreshed in the same way as in the export editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Client.CredentialManager;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles;

public class Microsoft365ImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
{
	private long? credId;

	/// <summary>
	/// When true, the target-folder panel is shown, a target folder is required and a fixed profile
	/// name is suggested.
	/// </summary>
	private bool publicFolders;

	/// <summary>
	/// Selects the archive-mailbox display name and help topic, taking precedence over
	/// publicFolders in the name choice.
	/// </summary>
	private bool archiveMailbox;

	private CredentialList credentialList;

	private string profileNameFromConnector;

	private IContainer components;

	private ResourceLocalizer localizer;

	private MSLabel lblCredentials;

	private MSComboBox cmbCredentials;

	private MSButton btnCredentialManager;

	private MSLabel lblHttpMailbox;

	private MSTextBox edtHttpMailbox;

	private MSLabel lblTargetFolder;

	private MSTextBox edtTargetFolder;

	private MSLabel lblFolder;

	private GroupLabel lblTargetFolderCaption;

	private MSButton btnTest;

	private Panel pnlPublicFolders;

	public Microsoft365ImportProfileEditor()
	{
		InitializeComponent();
		localizer.Execute(GetType().Assembly);
		// Replaces the designer's placeholder text on this label at run time.
		lblFolder.Text = "/ " + StringResources.SubFolder;
		// In the UI self-test context, UpdateUI is skipped, so no credentials are fetched through
		// ClientContext.
		if (!UiSelfTest.__UISelfTestContext)
		{
			UpdateUI();
		}
	}

	public override void ReadFromProfile(Profile2 profile)
	{
		base.ReadFromProfile(profile);
		Microsoft365ImportProfileBase microsoft365ImportProfileBase = (Microsoft365ImportProfileBase)profile;
		credId = microsoft365ImportProfileBase.CredentialId;
		publicFolders = microsoft365ImportProfileBase.PublicFolders;
		archiveMailbox = microsoft365ImportProfileBase.ArchiveMailbox;
		edtHttpMailbox.Text = microsoft365ImportProfileBase.HttpMailbox;
		// The target folder is shown only in public-folder mode; otherwise the box is cleared.
		edtTargetFolder.Text = (publicFolders ? microsoft365ImportProfileBase.TargetFolder : null);
		// Runs after the flags are read, so the panel's visibility matches the profile's mode.
		UpdateUI();
		if (profile is Microsoft365GlobalImportProfile)
		{
			Microsoft365GlobalConnector globalConnector = new Microsoft365GlobalConnector();
			// Example: archiveMailbox true picks the archive name whatever publicFolders is;
			// archiveMailbox false with publicFolders true picks the public-folder name; both
			// false pick the plain name.
			profileNameFromConnector = (archiveMailbox ? globalConnector.GetDisplayNameArchiveMailbox() : (publicFolders ? globalConnector.GetDisplayNamePublicFolders() : globalConnector.GetDisplayName()));
		}
		else
		{
			if (!(profile is Microsoft365ChinaImportProfile))
			{
				throw new Exception("Unknown profile type.");
			}
			Microsoft365ChinaConnector chinaConnector = new Microsoft365ChinaConnector();
			profileNameFromConnector = (archiveMailbox ? chinaConnector.GetDisplayNameArchiveMailbox() : (publicFolders ? chinaConnector.GetDisplayNamePublicFolders() : chinaConnector.GetDisplayName()));
		}
		// Repeated here because the TextChanged suggestion raised above ran before the fallback
		// name was set.
		DoSuggestProfileName();
	}

	public override void WriteToProfile(Profile2 profile)
	{
		base.WriteToProfile(profile);
		Microsoft365ImportProfileBase microsoft365ImportProfileBase = (Microsoft365ImportProfileBase)profile;
		microsoft365ImportProfileBase.CredentialId = credId;
		microsoft365ImportProfileBase.HttpMailbox = edtHttpMailbox.TextNormalized;
		microsoft365ImportProfileBase.PublicFolders = publicFolders;
		// Outside public-folder mode, null is stored, so a leftover folder is not kept on the
		// profile.
		microsoft365ImportProfileBase.TargetFolder = (publicFolders ? edtTargetFolder.TextNormalized : null);
		microsoft365ImportProfileBase.ArchiveMailbox = archiveMailbox;
		Validate(microsoft365ImportProfileBase.CredentialId.HasValue, Color.FromKnownColor(KnownColor.Control), cmbCredentials);
		Validate(microsoft365ImportProfileBase.HttpMailbox != null && EmailValidator.IsEmailAddress(microsoft365ImportProfileBase.HttpMailbox), edtHttpMailbox);
		if (publicFolders)
		{
			// The target folder is required only in public-folder mode.
			Validate(!string.IsNullOrEmpty(microsoft365ImportProfileBase.TargetFolder), edtTargetFolder);
		}
	}

	private void UpdateUI()
	{
		pnlPublicFolders.Visible = publicFolders;
		if (credentialList == null)
		{
			credentialList = new CredentialList();
			credentialList.AddRange(ClientContext.Current.Intf.CredentialsGet().Where((Credential x) => x.Type == RalviRio.Common.Types.CredentialType.Office365_Modern));
		}
		// The items are rebuilt on each call; because the combo is Sorted, the display order may
		// differ from the list order.
		cmbCredentials.Items.Clear();
		cmbCredentials.Items.AddRange(credentialList.ToArray());
		cmbCredentials.DisplayMember = "Description";
		cmbCredentials.ValueMember = "CredentialId";
		if (credId.HasValue)
		{
			Credential credential = credentialList.FirstOrDefault((Credential x) => x.CredentialId == credId);
			if (credential == null)
			{
				// A stale id is cleared here, so WriteToProfile writes null and the credential
				// check then fails.
				credId = null;
				cmbCredentials.SelectedIndex = -1;
			}
			else
			{
				cmbCredentials.SelectedItem = credential;
			}
		}
		else
		{
			cmbCredentials.SelectedIndex = -1;
		}
	}

	private void DoSuggestProfileName()
	{
		// In public-folder mode, the mailbox address plays no part in the suggested name.
		if (publicFolders)
		{
			SuggestProfileName(StringResources.ProfileNamePublicFolders);
			return;
		}
		string text = MailboxNaming.GetMailboxDisplayName(null, NormStr(edtHttpMailbox.Text));
		// A name derived from the mailbox takes precedence; if it yields null, the connector's
		// name is used.
		text = text ?? profileNameFromConnector;
		SuggestProfileName(text);
	}

	private void btnCredentialManager_Click(object sender, EventArgs e)
	{
		long? selectedCredId = CredentialManagerDialog.ShowDialog(this, credId, RalviRio.Common.Types.CredentialType.Office365_Modern);
		// If the dialog returns no id, the earlier choice is kept; the cache reset below loads any
		// credentials changed in the dialog.
		if (selectedCredId.HasValue)
		{
			credId = selectedCredId;
		}
		credentialList = null;
		UpdateUI();
	}

	private void cmbCredentials_SelectionChangeCommitted(object sender, EventArgs e)
	{
		Credential credential = cmbCredentials.SelectedItem as Credential;
		// A cleared selection sets credId to null.
		credId = credential?.CredentialId;
	}

	private void cmbCredentials_DrawItem(object sender, DrawItemEventArgs e)
	{
		// An index of -1 is skipped; other items are drawn with highlight or control colours
		// depending on selection.
		if (e.Index >= 0)
		{
			Credential credential = cmbCredentials.Items[e.Index] as Credential;
			using StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault)
			{
				LineAlignment = StringAlignment.Center
			};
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
			e.DrawFocusRectangle();
		}
	}

	private void btnTest_Click(object sender, EventArgs e)
	{
		// The interactive test runs only when the host accepts the page.
		if (ProfileEditorHost.InvokePageAccepting())
		{
			ProfileEditorHost.InteractiveTest();
		}
	}

	private void edtHttpMailbox_TextChanged(object sender, EventArgs e)
	{
		DoSuggestProfileName();
	}

	public string GetHelpTopicId()
	{
		// publicFolders is checked first, so a profile with both flags set gets
		// "arch_microsoft365_public".
		if (!publicFolders)
		{
			if (!archiveMailbox)
			{
				return "arch_microsoft365_single";
			}
			return "arch_microsoft365_single_archive_mailbox";
		}
		return "arch_microsoft365_public";
	}

	/// <summary>
	/// The mode flags are copied from the template because this editor offers no control to change
	/// them; both casts throw if the profiles are not import profiles.
	/// </summary>
	public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
	{
		base.InitializeProfileForEdit(profile, profileTemplate);
		Microsoft365ImportProfileBase microsoft365ImportProfileBase = (Microsoft365ImportProfileBase)profile;
		Microsoft365ImportProfileBase template = (Microsoft365ImportProfileBase)profileTemplate;
		microsoft365ImportProfileBase.PublicFolders = template.PublicFolders;
		microsoft365ImportProfileBase.ArchiveMailbox = template.ArchiveMailbox;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The public-folder panel starts at y=57, below the credential and mailbox rows, inside a form
	/// 120 pixels high.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.localizer = new ResourceLocalizer(this.components);
		this.btnCredentialManager = new RalviRio.Controls.MSButton();
		this.cmbCredentials = new RalviRio.Controls.MSComboBox();
		this.lblCredentials = new RalviRio.Controls.MSLabel();
		this.edtHttpMailbox = new RalviRio.Controls.MSTextBox();
		this.lblHttpMailbox = new RalviRio.Controls.MSLabel();
		this.btnTest = new RalviRio.Controls.MSButton();
		this.edtTargetFolder = new RalviRio.Controls.MSTextBox();
		this.lblFolder = new RalviRio.Controls.MSLabel();
		this.lblTargetFolder = new RalviRio.Controls.MSLabel();
		this.lblTargetFolderCaption = new RalviRio.Controls.GroupLabel();
		this.pnlPublicFolders = new System.Windows.Forms.Panel();
		((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
		this.pnlPublicFolders.SuspendLayout();
		this.SuspendLayout();
		this.localizer.ResourcePrefix = "Microsoft365ImportProfileEditor_";
		this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
		this.btnCredentialManager.BackColor = System.Drawing.SystemColors.Control;
		this.btnCredentialManager.Location = new System.Drawing.Point(300, 0);
		this.btnCredentialManager.Name = "btnCredentialManager";
		this.localizer.SetPropertyName(this.btnCredentialManager, "");
		this.localizer.SetResourceName(this.btnCredentialManager, "");
		this.btnCredentialManager.Size = new System.Drawing.Size(30, 23);
		this.btnCredentialManager.TabIndex = 2;
		this.btnCredentialManager.Text = "...";
		this.btnCredentialManager.UseVisualStyleBackColor = true;
		this.btnCredentialManager.Click += new System.EventHandler(this.btnCredentialManager_Click);
		this.cmbCredentials.BackColor = System.Drawing.SystemColors.Control;
		this.cmbCredentials.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
		this.cmbCredentials.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cmbCredentials.Location = new System.Drawing.Point(124, 1);
		this.cmbCredentials.Name = "cmbCredentials";
		this.localizer.SetPropertyName(this.cmbCredentials, "");
		this.localizer.SetResourceName(this.cmbCredentials, "");
		this.cmbCredentials.Size = new System.Drawing.Size(170, 22);
		this.cmbCredentials.Sorted = true;
		this.cmbCredentials.TabIndex = 1;
		this.cmbCredentials.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbCredentials_DrawItem);
		this.cmbCredentials.SelectionChangeCommitted += new System.EventHandler(this.cmbCredentials_SelectionChangeCommitted);
		this.lblCredentials.AutoSize = true;
		this.lblCredentials.Location = new System.Drawing.Point(0, 4);
		this.lblCredentials.Name = "lblCredentials";
		this.localizer.SetPropertyName(this.lblCredentials, "");
		this.localizer.SetResourceName(this.lblCredentials, "Credentials");
		this.lblCredentials.Size = new System.Drawing.Size(77, 13);
		this.lblCredentials.TabIndex = 0;
		this.edtHttpMailbox.Location = new System.Drawing.Point(124, 29);
		this.edtHttpMailbox.Name = "edtHttpMailbox";
		this.localizer.SetPropertyName(this.edtHttpMailbox, "");
		this.localizer.SetResourceName(this.edtHttpMailbox, "");
		this.edtHttpMailbox.Size = new System.Drawing.Size(170, 21);
		this.edtHttpMailbox.TabIndex = 4;
		this.edtHttpMailbox.TextChanged += new System.EventHandler(this.edtHttpMailbox_TextChanged);
		this.lblHttpMailbox.AutoSize = true;
		this.lblHttpMailbox.Location = new System.Drawing.Point(0, 32);
		this.lblHttpMailbox.Name = "lblHttpMailbox";
		this.localizer.SetPropertyName(this.lblHttpMailbox, "");
		this.localizer.SetResourceName(this.lblHttpMailbox, "Mailbox");
		this.lblHttpMailbox.Size = new System.Drawing.Size(59, 13);
		this.lblHttpMailbox.TabIndex = 3;
		this.btnTest.Location = new System.Drawing.Point(300, 28);
		this.btnTest.Name = "btnTest";
		this.localizer.SetPropertyName(this.btnTest, "");
		this.localizer.SetResourceName(this.btnTest, "cm:Test");
		this.btnTest.Size = new System.Drawing.Size(80, 23);
		this.btnTest.TabIndex = 5;
		this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
		this.edtTargetFolder.Location = new System.Drawing.Point(124, 32);
		this.edtTargetFolder.Name = "edtTargetFolder";
		this.localizer.SetPropertyName(this.edtTargetFolder, "");
		this.localizer.SetResourceName(this.edtTargetFolder, "");
		this.edtTargetFolder.Size = new System.Drawing.Size(170, 21);
		this.edtTargetFolder.TabIndex = 52;
		this.lblFolder.AutoSize = true;
		this.lblFolder.Location = new System.Drawing.Point(297, 35);
		this.lblFolder.Name = "lblFolder";
		this.localizer.SetPropertyName(this.lblFolder, "");
		this.localizer.SetResourceName(this.lblFolder, "");
		this.lblFolder.Size = new System.Drawing.Size(70, 13);
		this.lblFolder.TabIndex = 55;
		this.lblFolder.Text = "[/ sub folder]";
		this.lblTargetFolder.AutoSize = true;
		this.lblTargetFolder.Location = new System.Drawing.Point(0, 35);
		this.lblTargetFolder.Name = "lblTargetFolder";
		this.localizer.SetPropertyName(this.lblTargetFolder, "");
		this.localizer.SetResourceName(this.lblTargetFolder, "TargetFolder");
		this.lblTargetFolder.Size = new System.Drawing.Size(85, 13);
		this.lblTargetFolder.TabIndex = 54;
		this.lblTargetFolderCaption.Location = new System.Drawing.Point(0, 3);
		this.lblTargetFolderCaption.Name = "lblTargetFolderCaption";
		this.localizer.SetPropertyName(this.lblTargetFolderCaption, "");
		this.localizer.SetResourceName(this.lblTargetFolderCaption, "TargetFolderCaption");
		this.lblTargetFolderCaption.Size = new System.Drawing.Size(380, 23);
		this.lblTargetFolderCaption.TabIndex = 53;
		this.pnlPublicFolders.Controls.Add(this.lblTargetFolderCaption);
		this.pnlPublicFolders.Controls.Add(this.edtTargetFolder);
		this.pnlPublicFolders.Controls.Add(this.lblTargetFolder);
		this.pnlPublicFolders.Controls.Add(this.lblFolder);
		this.pnlPublicFolders.Location = new System.Drawing.Point(0, 57);
		this.pnlPublicFolders.Name = "pnlPublicFolders";
		this.localizer.SetPropertyName(this.pnlPublicFolders, "");
		this.localizer.SetResourceName(this.pnlPublicFolders, "");
		this.pnlPublicFolders.Size = new System.Drawing.Size(380, 60);
		this.pnlPublicFolders.TabIndex = 56;
		this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.Controls.Add(this.pnlPublicFolders);
		this.Controls.Add(this.edtHttpMailbox);
		this.Controls.Add(this.lblHttpMailbox);
		this.Controls.Add(this.btnTest);
		this.Controls.Add(this.lblCredentials);
		this.Controls.Add(this.btnCredentialManager);
		this.Controls.Add(this.cmbCredentials);
		this.Name = "Microsoft365ImportProfileEditor";
		this.localizer.SetPropertyName(this, "");
		this.localizer.SetResourceName(this, "");
		this.Size = new System.Drawing.Size(380, 120);
		((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
		this.pnlPublicFolders.ResumeLayout(false);
		this.pnlPublicFolders.PerformLayout();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
