/*
 * Edits an export profile's credential and mailbox address. It copies those values between a
 * Microsoft365ExportProfileBase and the controls on this form. ReadFromProfile loads the values,
 * rebuilds the credential combo box through UpdateUI, picks a fallback name from the Global or
 * China connector and then suggests a profile name. WriteToProfile stores the values back and
 * flags a missing credential or a malformed address. The credential list is fetched once and
 * cached; it is fetched again only after the credential manager dialog resets it.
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

public class Microsoft365ExportProfileEditor : ProfileEditorBase, IHelpTopicProvider
{
	/// <summary>
	/// Holds the chosen credential; null means none. The combo box only mirrors this value, and
	/// UpdateUI clears it if no loaded credential carries this id.
	/// </summary>
	private long? credId;

	/// <summary>
	/// Cache of the Office365_Modern credentials; when it is null, the next UpdateUI fetches the
	/// list again.
	/// </summary>
	private CredentialList credentialList;

	/// <summary>
	/// Stays null until ReadFromProfile sets it, so name suggestions made before then have no
	/// fallback.
	/// </summary>
	private string profileNameFromConnector;

	private IContainer components;

	private ResourceLocalizer localizer;

	private MSTextBox edtHttpMailbox;

	private MSLabel lblHttpMailbox;

	private MSButton btnTest;

	private MSLabel lblCredentials;

	private MSButton btnCredentialManager;

	private MSComboBox cmbCredentials;

	public Microsoft365ExportProfileEditor()
	{
		InitializeComponent();
		localizer.Execute(GetType().Assembly);
		// In the UI self-test context, UpdateUI is skipped, so no credentials are fetched through
		// ClientContext.
		if (UiSelfTest.__UISelfTestContext)
		{
			return;
		}
		UpdateUI();
	}

	public override void ReadFromProfile(Profile2 profile)
	{
		base.ReadFromProfile(profile);
		Microsoft365ExportProfileBase microsoft365ExportProfileBase = (Microsoft365ExportProfileBase)profile;
		credId = microsoft365ExportProfileBase.CredentialId;
		// Setting Text can raise TextChanged and suggest a name before profileNameFromConnector is
		// set, which is why the suggestion is repeated at the end of this method.
		edtHttpMailbox.Text = microsoft365ExportProfileBase.HttpMailbox;
		// Runs after credId is set, so the matching item can be selected or an unknown id dropped.
		UpdateUI();
		if (profile is Microsoft365GlobalExportProfile)
		{
			profileNameFromConnector = new Microsoft365GlobalConnector().GetDisplayName();
		}
		else
		{
			// Any profile type other than Global or China throws, even though the fields above are
			// already loaded.
			if (!(profile is Microsoft365ChinaExportProfile))
			{
				throw new Exception("Unknown profile type.");
			}
			profileNameFromConnector = new Microsoft365ChinaConnector().GetDisplayName();
		}
		DoSuggestProfileName();
	}

	public override void WriteToProfile(Profile2 profile)
	{
		base.WriteToProfile(profile);
		Microsoft365ExportProfileBase microsoft365ExportProfileBase = (Microsoft365ExportProfileBase)profile;
		microsoft365ExportProfileBase.CredentialId = credId;
		microsoft365ExportProfileBase.HttpMailbox = edtHttpMailbox.TextNormalized;
		// Checks run after the values are stored, so the profile holds the values even when a
		// check fails.
		Validate(microsoft365ExportProfileBase.CredentialId.HasValue, Color.FromKnownColor(KnownColor.Control), cmbCredentials);
		// TextNormalized may be null, so it is checked before the address is validated.
		Validate(microsoft365ExportProfileBase.HttpMailbox != null && EmailValidator.IsEmailAddress(microsoft365ExportProfileBase.HttpMailbox), edtHttpMailbox);
	}

	private void UpdateUI()
	{
		// The fetch happens only on the first call or after the cache has been reset.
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
		string text = MailboxNaming.GetMailboxDisplayName(null, NormStr(edtHttpMailbox.Text));
		// A name derived from the mailbox takes precedence; if it yields null, the connector's
		// name is used.
		text = text ?? profileNameFromConnector;
		SuggestProfileName(text);
	}

	private void btnCredentialManager_Click(object sender, EventArgs e)
	{
		long? selectedCredId = CredentialManagerDialog.ShowDialog(this, credId, RalviRio.Common.Types.CredentialType.Office365_Modern);
		// If the dialog returns no id, the earlier choice is kept.
		if (selectedCredId.HasValue)
		{
			credId = selectedCredId;
		}
		// The cache is reset so that credentials added or changed in the dialog appear in the
		// list.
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
		// An index of -1 is skipped, so nothing is drawn for an empty selection.
		if (e.Index >= 0)
		{
			Credential credential = cmbCredentials.Items[e.Index] as Credential;
			using StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault)
			{
				LineAlignment = StringAlignment.Center
			};
			// The selected item is drawn with highlight colours and all others with control
			// colours.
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
		return "expo_microsoft365";
	}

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
		this.edtHttpMailbox = new RalviRio.Controls.MSTextBox();
		this.lblHttpMailbox = new RalviRio.Controls.MSLabel();
		this.btnTest = new RalviRio.Controls.MSButton();
		this.lblCredentials = new RalviRio.Controls.MSLabel();
		this.btnCredentialManager = new RalviRio.Controls.MSButton();
		this.cmbCredentials = new RalviRio.Controls.MSComboBox();
		((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
		this.SuspendLayout();
		this.localizer.ResourcePrefix = "Microsoft365ExportProfileEditor_";
		this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
		this.edtHttpMailbox.Location = new System.Drawing.Point(124, 29);
		this.edtHttpMailbox.Name = "edtHttpMailbox";
		this.localizer.SetPropertyName(this.edtHttpMailbox, "");
		this.localizer.SetResourceName(this.edtHttpMailbox, "");
		this.edtHttpMailbox.Size = new System.Drawing.Size(170, 21);
		this.edtHttpMailbox.TabIndex = 10;
		this.edtHttpMailbox.TextChanged += new System.EventHandler(this.edtHttpMailbox_TextChanged);
		this.lblHttpMailbox.AutoSize = true;
		this.lblHttpMailbox.Location = new System.Drawing.Point(0, 32);
		this.lblHttpMailbox.Name = "lblHttpMailbox";
		this.localizer.SetPropertyName(this.lblHttpMailbox, "");
		this.localizer.SetResourceName(this.lblHttpMailbox, "Mailbox");
		this.lblHttpMailbox.Size = new System.Drawing.Size(59, 13);
		this.lblHttpMailbox.TabIndex = 9;
		this.btnTest.Location = new System.Drawing.Point(300, 28);
		this.btnTest.Name = "btnTest";
		this.localizer.SetPropertyName(this.btnTest, "");
		this.localizer.SetResourceName(this.btnTest, "cm:Test");
		this.btnTest.Size = new System.Drawing.Size(80, 23);
		this.btnTest.TabIndex = 11;
		this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
		this.lblCredentials.AutoSize = true;
		this.lblCredentials.Location = new System.Drawing.Point(0, 4);
		this.lblCredentials.Name = "lblCredentials";
		this.localizer.SetPropertyName(this.lblCredentials, "");
		this.localizer.SetResourceName(this.lblCredentials, "Credentials");
		this.lblCredentials.Size = new System.Drawing.Size(77, 13);
		this.lblCredentials.TabIndex = 6;
		this.btnCredentialManager.BackColor = System.Drawing.SystemColors.Control;
		this.btnCredentialManager.Location = new System.Drawing.Point(300, 0);
		this.btnCredentialManager.Name = "btnCredentialManager";
		this.localizer.SetPropertyName(this.btnCredentialManager, "");
		this.localizer.SetResourceName(this.btnCredentialManager, "");
		this.btnCredentialManager.Size = new System.Drawing.Size(30, 23);
		this.btnCredentialManager.TabIndex = 8;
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
		this.cmbCredentials.TabIndex = 7;
		this.cmbCredentials.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbCredentials_DrawItem);
		this.cmbCredentials.SelectionChangeCommitted += new System.EventHandler(this.cmbCredentials_SelectionChangeCommitted);
		this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.Controls.Add(this.edtHttpMailbox);
		this.Controls.Add(this.lblHttpMailbox);
		this.Controls.Add(this.btnTest);
		this.Controls.Add(this.lblCredentials);
		this.Controls.Add(this.btnCredentialManager);
		this.Controls.Add(this.cmbCredentials);
		this.Name = "Microsoft365ExportProfileEditor";
		this.localizer.SetPropertyName(this, "");
		this.localizer.SetResourceName(this, "");
		this.Size = new System.Drawing.Size(380, 58);
		((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
}
