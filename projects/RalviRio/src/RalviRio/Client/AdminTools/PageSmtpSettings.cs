/*
 * Provides the administrator page for editing the mail-sending settings stored in the client's
 * global properties. Initialize records the two connection panels' heights, loads the stored
 * values into the controls through ReadSettings, then lets UpdateUI show only the panel that
 * matches the chosen connection type. Event handlers keep the port, the credential selection and
 * the enabled state of the controls in step with each other. CloseQuery and the test button check
 * the controls through ControlsAreValid and then save them with WriteSettings, which rebuilds a
 * settings object from the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Client.CredentialManager;
using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("")]
	public class PageSmtpSettings : RalviRio.Controls.MSUserControl, IPage2, IPage
	{
		/// <summary>
		/// Id of the chosen credential, or null when none is chosen. It is kept apart from the
		/// combo box, so it survives when the credential list is rebuilt, and it is written back as
		/// the credential id of the settings.
		/// </summary>
		private long? credentialId;

		/// <summary>
		/// Cached credentials of the modern type. It is filled on first use by
		/// UpdateCredentialElements and reset to null after the credential manager dialog closes,
		/// so that edits made there get reloaded.
		/// </summary>
		private CredentialList credentialList;

		/// <summary>
		/// Panel heights as laid out by the designer, captured in Initialize. UpdateUI collapses
		/// table rows to 0, so these values are needed to restore a row later.
		/// </summary>
		private int basicAuthHeight = 0;

		private int m365Height = 0;

		private IPageHost host;

		private IContainer components;

		private FormLocalizer localizer;

		private PictureBox picture;

		private GroupLabel lblConnection;

		private MSLabel lblPrompt;

		private MSComboBox cmbConnectionType;

		private MSLabel lblConnectionType;

		private TableLayoutPanel tableLayoutPanel1;

		private MSPanel pnlCommon;

		private MSButton btnTest;

		private MSTextBox edtRcptEmailAddresses;

		private MSLabel lblRcptEmailAddresses;

		private GroupLabel lblDefaultRecipient;

		private MSTextBox edtFromEmailAddress;

		private MSLabel lblFromEmailAddress;

		private MSTextBox edtFromDisplayName;

		private MSLabel lblFromDisplayName;

		private GroupLabel lblFrom;

		private MSPanel pnlMicrosoft365CredId;

		private MSButton btnCredentialManager;

		private MSComboBox cmbCredentials;

		private MSLabel lblCredentials;

		private MSPanel pnlBasicAuth;

		private MSLabel lblServer;

		private MSTextBox edtPort;

		private MSLabel lblPort;

		private MSTextBox edtServer;

		private MSLabel lblProtocol;

		private MSComboBox cmbProtocol;

		private MSCheckBox chkIgnoreSSLPolicyErrors;

		private MSCheckBox chkRequiresAuthentication;

		private MSTextBox edtUserName;

		private MSLabel lblUserName;

		private MSTextBox edtPassword;

		private MSLabel lblPassword;

		/// <summary>
		/// Protocol text that was selected before the current change.
		/// cmbProtocol_SelectedIndexChanged uses it to tell whether the port still holds the old
		/// protocol's default.
		/// </summary>
		private string previousSmtpProtocol = "SMTP-TLS";

		public IPageHost Host
		{
			get
			{
				return this.host;
			}
			set
			{
				this.host = value;
			}
		}

		public PageSmtpSettings()
		{
			this.InitializeComponent();
			this.localizer.Execute(base.GetType().Assembly);
			// In self-test mode the connection type combo is left without items.
			if (UiSelfTest.__UISelfTestContext)
			{
				return;
			}
			this.cmbConnectionType.Items.Clear();
			this.cmbConnectionType.Items.Add(new ComboItem<string>("Standard", "standard"));
			this.cmbConnectionType.Items.Add(new ComboItem<string>("Microsoft 365", "microsoft365global"));
			this.cmbConnectionType.Items.Add(new ComboItem<string>("Microsoft 365 (21Vianet)", "microsoft365china"));
		}

		/// <summary>
		/// This page can only be set up through Initialize(object[]), so the parameterless
		/// interface call throws.
		/// </summary>
		void RalviRio.Client.IPage.Initialize()
		{
			throw new InvalidOperationException();
		}

		public void Initialize(object[] args)
		{
			// The heights must be read before UpdateUI sets any row height to 0.
			this.basicAuthHeight = this.pnlBasicAuth.Height;
			this.m365Height = this.pnlMicrosoft365CredId.Height;
			this.ReadSettings();
			this.UpdateUI();
		}

		public void InitializedAndShown()
		{
		}

		public bool CloseQuery()
		{
			// An empty port is filled with the protocol's default before validation, so leaving
			// the field blank is accepted on close.
			if (this.edtPort.TextNormalized == null)
			{
				this.edtPort.Text = MessageIdNormalizer.GetDefaultPortFromProtocol(this.cmbProtocol.Text).ToString();
			}
			// The argument true lets a configuration with nothing entered pass without errors
			// being marked.
			bool valid = this.ControlsAreValid(true);
			if (!valid)
			{
				ImageListFactory.ShowValidationFailed(this);
				return valid;
			}
			// Credentials typed before the box was unchecked are cleared, so they are not saved.
			if (!this.chkRequiresAuthentication.Checked)
			{
				this.edtUserName.Text = null;
				this.edtPassword.Text = null;
			}
			this.WriteSettings();
			return valid;
		}

		private void ReadSettings()
		{
			GlobalPropertyStore globalProperties = ClientContext.Current.GlobalProperties;
			SmtpSettings smtpSettings = new SmtpSettings();
			smtpSettings.ReadProperties(globalProperties);
			// Selecting values here can raise the combo events, for example the protocol handler
			// that rewrites the port.
			this.cmbConnectionType.SelectValue(smtpSettings.AuthenticationType, 0);
			this.credentialId = smtpSettings.Microsoft365CredentialId;
			this.edtServer.Text = smtpSettings.Hostname;
			this.cmbProtocol.SelectValue(smtpSettings.Protocol, 1);
			this.previousSmtpProtocol = this.cmbProtocol.Text;
			// The port is assigned after the protocol is selected, so any default the protocol
			// handler filled in is replaced by the stored port.
			this.edtPort.Text = smtpSettings.Port.ToString();
			this.edtUserName.Text = smtpSettings.Username;
			this.edtPassword.Text = smtpSettings.Password;
			// The box starts checked only when both a user name and a password are stored.
			this.chkRequiresAuthentication.Checked = (string.IsNullOrEmpty(this.edtUserName.Text) ? false : !string.IsNullOrEmpty(this.edtPassword.Text));
			this.chkIgnoreSSLPolicyErrors.Checked = smtpSettings.IgnoreSslPolicyErrors;
			this.edtFromDisplayName.Text = smtpSettings.FromDisplayName;
			this.edtFromEmailAddress.Text = smtpSettings.FromEmailAddress;
			IEnumerable<string> recipientEmailAddresses = smtpSettings.RecipientEmailAddresses;
			// Recipients are shown as one comma-joined string. GetSettingsFromUI splits the string
			// on commas again.
			this.edtRcptEmailAddresses.Text = (recipientEmailAddresses != null ? TextNormalizer.SafeJoin(recipientEmailAddresses.ToArray<string>(), ',', true) : null);
		}

		private void WriteSettings()
		{
			GlobalPropertyStore globalProperties = ClientContext.Current.GlobalProperties;
			this.GetSettingsFromUI().WriteProperties(globalProperties);
		}

		private SmtpSettings GetSettingsFromUI()
		{
			SmtpSettings settings = new SmtpSettings()
			{
				Hostname = this.edtServer.TextNormalized,
				Protocol = this.cmbProtocol.TextNormalized
			};
			int port = 0;
			// Text that does not parse as an integer gives a null port instead of an error.
			// ControlsAreValid marks such a port separately.
			settings.Port = (int.TryParse(this.edtPort.TextNormalized, out port) ? new int?(port) : null);
			settings.AuthenticationRequired = this.chkRequiresAuthentication.Checked;
			settings.Username = this.edtUserName.TextNormalized;
			// The password is read from Text, not TextNormalized, so it is passed on as entered.
			settings.Password = this.edtPassword.Text;
			settings.IgnoreSslPolicyErrors = this.chkIgnoreSSLPolicyErrors.Checked;
			settings.FromDisplayName = this.edtFromDisplayName.TextNormalized;
			settings.FromEmailAddress = this.edtFromEmailAddress.TextNormalized;
			settings.RecipientEmailAddresses = TextNormalizer.SafeSplit(this.edtRcptEmailAddresses.TextNormalized, ',');
			settings.AuthenticationType = this.cmbConnectionType.GetSelectedListItemValue<string>();
			settings.Microsoft365CredentialId = this.credentialId;
			return settings;
		}

		private void UpdateCredentialElements()
		{
			// The credential list is fetched from the server only when the cache is empty.
			if (this.credentialList == null)
			{
				this.credentialList = new CredentialList();
				this.credentialList.AddRange(
					from x in ClientContext.Current.Intf.CredentialsGet()
					where x.Type == RalviRio.Common.Types.CredentialType.Office365_Modern
					select x);
			}
			this.cmbCredentials.Items.Clear();
			this.cmbCredentials.Items.AddRange(Enumerable.ToArray<object>(Enumerable.Cast<object>(this.credentialList.ToArray())));
			this.cmbCredentials.DisplayMember = "Description";
			this.cmbCredentials.ValueMember = "CredentialId";
			if (this.credentialId.HasValue)
			{
				// The lambda counts two nullable ids as equal when both hold the same value or
				// both are null. Because credentialId has a value at this point, a match needs an
				// equal id.
				object credential = Enumerable.FirstOrDefault<Credential>(this.credentialList, (Credential x) => {
					long? credentialId = x.CredentialId;
					long? nullable = this.credentialId;
					return (credentialId.GetValueOrDefault() == nullable.GetValueOrDefault() ? credentialId.HasValue == nullable.HasValue : false);
				});
				if (credential != null)
				{
					this.cmbCredentials.SelectedItem = credential;
					return;
				}
				// A stored id that no longer matches any listed credential is dropped, so
				// ControlsAreValid then flags the credential box.
				this.credentialId = null;
				this.cmbCredentials.SelectedIndex = -1;
				return;
			}
			this.cmbCredentials.SelectedIndex = -1;
		}

		private void UpdateUI()
		{
			// Row 0 holds the server panel and row 1 the credential panel. Setting a row height to
			// 0 hides the panel in it, and the common row 2 is never changed.
			if (this.cmbConnectionType.GetSelectedListItemValue<string>() == "standard")
			{
				this.tableLayoutPanel1.RowStyles[1].Height = 0f;
				this.tableLayoutPanel1.RowStyles[0].Height = (float)this.basicAuthHeight;
			}
			else
			{
				this.tableLayoutPanel1.RowStyles[1].Height = (float)this.m365Height;
				this.tableLayoutPanel1.RowStyles[0].Height = 0f;
			}
			this.edtUserName.Enabled = this.chkRequiresAuthentication.Checked;
			this.edtPassword.Enabled = this.chkRequiresAuthentication.Checked;
			if (!this.chkRequiresAuthentication.Checked)
			{
				// When authentication is off, any earlier validation marks on the disabled fields
				// are cleared.
				ImageListFactory.Validate(true, new Control[] { this.edtUserName, this.edtPassword });
			}
			// The SSL error option is hidden only for the protocol text "SMTP".
			this.chkIgnoreSSLPolicyErrors.Visible = this.cmbProtocol.Text != "SMTP";
			this.UpdateCredentialElements();
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The port is replaced only when it is empty or still equals the previous protocol's
			// default. A custom port the user typed is kept, while an untouched default follows
			// the new protocol.
			if (this.edtPort.TextNormalized == null || this.edtPort.TextNormalized == MessageIdNormalizer.GetDefaultPortFromProtocol(this.previousSmtpProtocol).ToString())
			{
				this.edtPort.Text = MessageIdNormalizer.GetDefaultPortFromProtocol(this.cmbProtocol.Text).ToString();
			}
			this.previousSmtpProtocol = this.cmbProtocol.Text;
			this.UpdateUI();
		}

		private void chkRequiresAuthentication_CheckedChanged(object sender, EventArgs e)
		{
			this.UpdateUI();
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			// The argument false means that empty required fields are marked as invalid before a
			// test send.
			if (!this.ControlsAreValid(false))
			{
				ImageListFactory.ShowValidationFailed(this);
				return;
			}
			if (!MessageReporter.Confirm(this, StringResources.SmtpSettingsToolTestConfirm))
			{
				return;
			}
			if (!this.chkRequiresAuthentication.Checked)
			{
				this.edtUserName.Text = null;
				this.edtPassword.Text = null;
			}
			// The settings are saved before sending, so confirming the test also stores them, even
			// when the send then fails.
			this.WriteSettings();
			try
			{
				// The send runs inside a progress dialog. Any exception it raises is caught below
				// and reported to the user.
				ProgressDialog.Show(this, StringResources.SmtpSettingsToolTestSending, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, (ProgressContext p) => ClientContext.Current.Intf.MessageSend(null, StringResources.SmtpSettingsToolTestSubject, StringResources.SmtpSettingsToolTestBodyText, null, null, null));
				MessageReporter.Information(this, StringResources.SmtpSettingsToolTestSendSucceeded);
			}
			catch (Exception exception)
			{
				MessageReporter.Exception(this, exception);
			}
		}

		private bool ControlsAreValid(bool allowEmpty)
		{
			// Each check is combined with &= and not returned early, so every invalid control gets
			// marked in a single pass.
			bool valid = true;
			SmtpSettings settingsFromUI = this.GetSettingsFromUI();
			// The port is checked for the standard type even when nothing else needs validation.
			// Empty text or text that is not a number fails.
			if (settingsFromUI.AuthenticationType == "standard")
			{
				int port = 0;
				if (!int.TryParse(this.edtPort.TextNormalized, out port))
				{
					valid &= ImageListFactory.Validate(false, new Control[] { this.edtPort });
				}
				else
				{
					valid &= ImageListFactory.Validate(settingsFromUI.IsValidPort(), new Control[] { this.edtPort });
				}
				// When the settings need no validation and empty input is allowed, the marks on
				// these fields are cleared instead of checked.
				if (!settingsFromUI.NeedsValidation() && allowEmpty)
				{
					ImageListFactory.Validate(true, new Control[] { this.edtServer });
					ImageListFactory.Validate(true, new Control[] { this.edtFromEmailAddress });
					ImageListFactory.Validate(true, new Control[] { this.edtRcptEmailAddresses });
				}
				else
				{
					valid &= ImageListFactory.Validate(settingsFromUI.IsValidHostname(), new Control[] { this.edtServer });
					valid &= ImageListFactory.Validate(settingsFromUI.IsValidFromEmailAddress(), new Control[] { this.edtFromEmailAddress });
					valid &= ImageListFactory.Validate(settingsFromUI.IsValidUsername(), new Control[] { this.edtUserName });
					valid &= ImageListFactory.Validate(settingsFromUI.IsValidPassword(), new Control[] { this.edtPassword });
					valid &= ImageListFactory.Validate(settingsFromUI.AreRecipientEmailAddressesValid(), new Control[] { this.edtRcptEmailAddresses });
				}
			}
			else if (settingsFromUI.NeedsValidation() || !allowEmpty)
			{
				valid &= ImageListFactory.Validate(this.credentialId.HasValue, new Control[] { this.cmbCredentials });
				valid &= ImageListFactory.Validate(settingsFromUI.IsValidFromEmailAddress(), new Control[] { this.edtFromEmailAddress });
				valid &= ImageListFactory.Validate(settingsFromUI.AreRecipientEmailAddressesValid(), new Control[] { this.edtRcptEmailAddresses });
			}
			else
			{
				ImageListFactory.Validate(true, new Control[] { this.cmbCredentials });
				ImageListFactory.Validate(true, new Control[] { this.edtFromEmailAddress });
				ImageListFactory.Validate(true, new Control[] { this.edtRcptEmailAddresses });
			}
			return valid;
		}

		PageOptions RalviRio.Client.IPage2.Options
		{
			get
			{
				return PageOptions.None;
			}
		}

		private void edtPort_KeyPress(object sender, KeyPressEventArgs e)
		{
			ImageListFactory.ForceNumericKeyPress(e);
		}

		private void edtServer_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Filters the host name input. Control keys, digits, '.', ASCII letters, '-', '_',
			// ':', '%' and any character code above 128 are accepted. Any other key is swallowed
			// by setting Handled.
			if (Char.IsControl(e.KeyChar))
			{
				return;
			}
			int keyChar = e.KeyChar;
			if (keyChar >= 48 && keyChar <= 57)
			{
				return;
			}
			if (keyChar == 46)
			{
				return;
			}
			if ((keyChar < 97 || keyChar > 102) && (keyChar < 65 || keyChar > 70))
			{
				if ((keyChar < 103 || keyChar > 122) && ((keyChar < 71 || keyChar > 90) && (keyChar <= 128 && keyChar != 45) && keyChar != 95))
				{
					if (keyChar == 58)
					{
						return;
					}
					if (keyChar == 37)
					{
						return;
					}
					e.Handled = true;
					return;
				}
				else
				{
					return;
				}
			}
			else
			{
				return;
			}
		}

		private void btnCredentialManager_Click(object sender, EventArgs e)
		{
			long? nullable = CredentialManagerDialog.ShowDialog(this, this.credentialId, RalviRio.Common.Types.CredentialType.Office365_Modern);
			// When the dialog returns no id, the earlier selection is kept. The cache is still
			// dropped so that credentials edited in the dialog are reloaded.
			if (nullable.HasValue)
			{
				this.credentialId = nullable;
			}
			this.credentialList = null;
			this.UpdateUI();
		}

		private void cmbCredentials_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// SelectionChangeCommitted is raised only by user actions, so the programmatic
			// selection in UpdateCredentialElements does not overwrite credentialId. An item that
			// is not a Credential gives null.
			this.credentialId = (this.cmbCredentials.SelectedItem as Credential)?.CredentialId;
		}

		private void cmbCredentials_DrawItem(object sender, DrawItemEventArgs e)
		{
			// An index of -1 occurs when there is no item to draw, so nothing is painted.
			if (e.Index < 0)
			{
				return;
			}
			// The box is owner-drawn, so each item is painted here with its Description,
			// vertically centred, using the system highlight colours when it is selected.
			Credential item = this.cmbCredentials.Items[e.Index] as Credential;
			StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault)
			{
				LineAlignment = StringAlignment.Center
			};
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
				e.Graphics.DrawString(item.Description, e.Font, SystemBrushes.HighlightText, e.Bounds, stringFormat);
			}
			else
			{
				e.Graphics.FillRectangle(SystemBrushes.Control, e.Bounds);
				e.Graphics.DrawString(item.Description, e.Font, SystemBrushes.ControlText, e.Bounds, stringFormat);
			}
			stringFormat.Dispose();
			e.DrawFocusRectangle();
		}

		private void cmbConnectionType_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// The connection type is written to the global store as soon as the user picks it,
			// before the page is closed or saved.
			ClientContext.Current.StoreSetGlobalProperty("smtp.default.connectiontype", this.cmbConnectionType.GetSelectedListItemValue<string>(), null);
			this.UpdateUI();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The row heights 200, 80 and 160 are only starting values, since
		/// UpdateUI overwrites rows 0 and 1. The port box allows at most five characters.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.lblConnectionType = new MSLabel();
			this.localizer = new FormLocalizer(this.components);
			this.lblConnection = new GroupLabel();
			this.lblPrompt = new MSLabel();
			this.picture = new PictureBox();
			this.cmbConnectionType = new MSComboBox();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.pnlCommon = new MSPanel();
			this.btnTest = new MSButton();
			this.edtRcptEmailAddresses = new MSTextBox();
			this.lblRcptEmailAddresses = new MSLabel();
			this.lblDefaultRecipient = new GroupLabel();
			this.edtFromEmailAddress = new MSTextBox();
			this.lblFromEmailAddress = new MSLabel();
			this.edtFromDisplayName = new MSTextBox();
			this.lblFromDisplayName = new MSLabel();
			this.lblFrom = new GroupLabel();
			this.pnlMicrosoft365CredId = new MSPanel();
			this.btnCredentialManager = new MSButton();
			this.cmbCredentials = new MSComboBox();
			this.lblCredentials = new MSLabel();
			this.pnlBasicAuth = new MSPanel();
			this.lblServer = new MSLabel();
			this.edtPort = new MSTextBox();
			this.lblPort = new MSLabel();
			this.edtServer = new MSTextBox();
			this.lblProtocol = new MSLabel();
			this.cmbProtocol = new MSComboBox();
			this.chkIgnoreSSLPolicyErrors = new MSCheckBox();
			this.chkRequiresAuthentication = new MSCheckBox();
			this.edtUserName = new MSTextBox();
			this.lblUserName = new MSLabel();
			this.edtPassword = new MSTextBox();
			this.lblPassword = new MSLabel();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((ISupportInitialize)this.localizer).BeginInit();
			((ISupportInitialize)this.picture).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.pnlCommon.SuspendLayout();
			this.pnlMicrosoft365CredId.SuspendLayout();
			this.pnlBasicAuth.SuspendLayout();
			base.SuspendLayout();
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			this.lblConnectionType.AutoSize = true;
			this.lblConnectionType.Location = new Point(105, 109);
			this.lblConnectionType.Name = "lblConnectionType";
			this.localizer.SetPropertyName(this.lblConnectionType, "");
			this.localizer.SetResourceName(this.lblConnectionType, "ConnectionType");
			this.lblConnectionType.Size = new Size(101, 13);
			this.lblConnectionType.TabIndex = 99;
			this.localizer.ResourcePrefix = "PageSmtpSettings_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			this.lblConnection.Font = new Font("Tahoma", 10f);
			this.lblConnection.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblConnection.Location = new Point(84, 85);
			this.lblConnection.Name = "lblConnection";
			this.localizer.SetPropertyName(this.lblConnection, "");
			this.localizer.SetResourceName(this.lblConnection, "Connection");
			this.lblConnection.Size = new Size(594, 21);
			this.lblConnection.TabIndex = 86;
			this.lblPrompt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblPrompt.Location = new Point(78, 16);
			this.lblPrompt.Name = "lblPrompt";
			this.localizer.SetPropertyName(this.lblPrompt, "");
			this.localizer.SetResourceName(this.lblPrompt, "Prompt");
			this.lblPrompt.Size = new Size(597, 46);
			this.lblPrompt.TabIndex = 85;
			this.picture.Image = Icons.ServerMail48;
			this.picture.Location = new Point(16, 10);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new Size(48, 48);
			this.picture.SizeMode = PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 44;
			this.picture.TabStop = false;
			this.cmbConnectionType.CueBanner = null;
			this.cmbConnectionType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbConnectionType.FormattingEnabled = true;
			this.cmbConnectionType.Location = new Point(244, 106);
			this.cmbConnectionType.Name = "cmbConnectionType";
			this.localizer.SetPropertyName(this.cmbConnectionType, "");
			this.localizer.SetResourceName(this.cmbConnectionType, "");
			this.cmbConnectionType.Size = new Size(274, 21);
			this.cmbConnectionType.TabIndex = 100;
			this.cmbConnectionType.SelectionChangeCommitted += new EventHandler(this.cmbConnectionType_SelectionChangeCommitted);
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.pnlCommon, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.pnlMicrosoft365CredId, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.pnlBasicAuth, 0, 0);
			this.tableLayoutPanel1.Location = new Point(78, 130);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.localizer.SetPropertyName(this.tableLayoutPanel1, "");
			this.localizer.SetResourceName(this.tableLayoutPanel1, "");
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 200f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 80f));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 160f));
			this.tableLayoutPanel1.Size = new Size(605, 530);
			this.tableLayoutPanel1.TabIndex = 103;
			this.pnlCommon.Controls.Add(this.btnTest);
			this.pnlCommon.Controls.Add(this.edtRcptEmailAddresses);
			this.pnlCommon.Controls.Add(this.lblRcptEmailAddresses);
			this.pnlCommon.Controls.Add(this.lblDefaultRecipient);
			this.pnlCommon.Controls.Add(this.edtFromEmailAddress);
			this.pnlCommon.Controls.Add(this.lblFromEmailAddress);
			this.pnlCommon.Controls.Add(this.edtFromDisplayName);
			this.pnlCommon.Controls.Add(this.lblFromDisplayName);
			this.pnlCommon.Controls.Add(this.lblFrom);
			this.pnlCommon.Location = new Point(3, 283);
			this.pnlCommon.Name = "pnlCommon";
			this.localizer.SetPropertyName(this.pnlCommon, "");
			this.localizer.SetResourceName(this.pnlCommon, "");
			this.pnlCommon.SeparatorColor = null;
			this.pnlCommon.Size = new Size(603, 223);
			this.pnlCommon.TabIndex = 103;
			this.btnTest.BackColor = SystemColors.Control;
			this.btnTest.Location = new Point(276, 175);
			this.btnTest.Name = "btnTest";
			this.localizer.SetPropertyName(this.btnTest, "");
			this.localizer.SetResourceName(this.btnTest, "Test");
			this.btnTest.Size = new Size(161, 23);
			this.btnTest.TabIndex = 99;
			this.btnTest.UseVisualStyleBackColor = true;
			this.btnTest.Click += new EventHandler(this.btnTest_Click);
			this.edtRcptEmailAddresses.CueBanner = null;
			this.edtRcptEmailAddresses.Location = new Point(163, 131);
			this.edtRcptEmailAddresses.Name = "edtRcptEmailAddresses";
			this.localizer.SetPropertyName(this.edtRcptEmailAddresses, "");
			this.localizer.SetResourceName(this.edtRcptEmailAddresses, "");
			this.edtRcptEmailAddresses.Size = new Size(274, 21);
			this.edtRcptEmailAddresses.TabIndex = 98;
			this.lblRcptEmailAddresses.AutoSize = true;
			this.lblRcptEmailAddresses.Location = new Point(24, 134);
			this.lblRcptEmailAddresses.Name = "lblRcptEmailAddresses";
			this.localizer.SetPropertyName(this.lblRcptEmailAddresses, "");
			this.localizer.SetResourceName(this.lblRcptEmailAddresses, "RcptEmailAddresses");
			this.lblRcptEmailAddresses.Size = new Size(119, 13);
			this.lblRcptEmailAddresses.TabIndex = 104;
			this.lblDefaultRecipient.Font = new Font("Tahoma", 10f);
			this.lblDefaultRecipient.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblDefaultRecipient.Location = new Point(3, 88);
			this.lblDefaultRecipient.Name = "lblDefaultRecipient";
			this.localizer.SetPropertyName(this.lblDefaultRecipient, "");
			this.localizer.SetResourceName(this.lblDefaultRecipient, "DefaultRecipient");
			this.lblDefaultRecipient.Size = new Size(594, 21);
			this.lblDefaultRecipient.TabIndex = 103;
			this.edtFromEmailAddress.CueBanner = null;
			this.edtFromEmailAddress.Location = new Point(163, 61);
			this.edtFromEmailAddress.Name = "edtFromEmailAddress";
			this.localizer.SetPropertyName(this.edtFromEmailAddress, "");
			this.localizer.SetResourceName(this.edtFromEmailAddress, "");
			this.edtFromEmailAddress.Size = new Size(274, 21);
			this.edtFromEmailAddress.TabIndex = 97;
			this.lblFromEmailAddress.AutoSize = true;
			this.lblFromEmailAddress.Location = new Point(24, 64);
			this.lblFromEmailAddress.Name = "lblFromEmailAddress";
			this.localizer.SetPropertyName(this.lblFromEmailAddress, "");
			this.localizer.SetResourceName(this.lblFromEmailAddress, "FromEmailAddress");
			this.lblFromEmailAddress.Size = new Size(110, 13);
			this.lblFromEmailAddress.TabIndex = 102;
			this.edtFromDisplayName.CueBanner = null;
			this.edtFromDisplayName.Location = new Point(163, 34);
			this.edtFromDisplayName.Name = "edtFromDisplayName";
			this.localizer.SetPropertyName(this.edtFromDisplayName, "");
			this.localizer.SetResourceName(this.edtFromDisplayName, "");
			this.edtFromDisplayName.Size = new Size(274, 21);
			this.edtFromDisplayName.TabIndex = 96;
			this.lblFromDisplayName.AutoSize = true;
			this.lblFromDisplayName.Location = new Point(24, 37);
			this.lblFromDisplayName.Name = "lblFromDisplayName";
			this.localizer.SetPropertyName(this.lblFromDisplayName, "");
			this.localizer.SetResourceName(this.lblFromDisplayName, "FromDisplayName");
			this.lblFromDisplayName.Size = new Size(108, 13);
			this.lblFromDisplayName.TabIndex = 101;
			this.lblFrom.Font = new Font("Tahoma", 10f);
			this.lblFrom.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblFrom.Location = new Point(3, 1);
			this.lblFrom.Name = "lblFrom";
			this.localizer.SetPropertyName(this.lblFrom, "");
			this.localizer.SetResourceName(this.lblFrom, "From");
			this.lblFrom.Size = new Size(594, 21);
			this.lblFrom.TabIndex = 100;
			this.pnlMicrosoft365CredId.Controls.Add(this.btnCredentialManager);
			this.pnlMicrosoft365CredId.Controls.Add(this.cmbCredentials);
			this.pnlMicrosoft365CredId.Controls.Add(this.lblCredentials);
			this.pnlMicrosoft365CredId.Location = new Point(3, 203);
			this.pnlMicrosoft365CredId.Name = "pnlMicrosoft365CredId";
			this.localizer.SetPropertyName(this.pnlMicrosoft365CredId, "");
			this.localizer.SetResourceName(this.pnlMicrosoft365CredId, "");
			this.pnlMicrosoft365CredId.SeparatorColor = null;
			this.pnlMicrosoft365CredId.Size = new Size(602, 43);
			this.pnlMicrosoft365CredId.TabIndex = 102;
			this.btnCredentialManager.BackColor = SystemColors.Control;
			this.btnCredentialManager.Location = new Point(407, 2);
			this.btnCredentialManager.Name = "btnCredentialManager";
			this.localizer.SetPropertyName(this.btnCredentialManager, "");
			this.localizer.SetResourceName(this.btnCredentialManager, "");
			this.btnCredentialManager.Size = new Size(30, 23);
			this.btnCredentialManager.TabIndex = 6;
			this.btnCredentialManager.Text = "...";
			this.btnCredentialManager.UseVisualStyleBackColor = true;
			this.btnCredentialManager.Click += new EventHandler(this.btnCredentialManager_Click);
			this.cmbCredentials.BackColor = SystemColors.Control;
			this.cmbCredentials.CueBanner = null;
			this.cmbCredentials.DrawMode = DrawMode.OwnerDrawFixed;
			this.cmbCredentials.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbCredentials.Location = new Point(163, 4);
			this.cmbCredentials.Name = "cmbCredentials";
			this.localizer.SetPropertyName(this.cmbCredentials, "");
			this.localizer.SetResourceName(this.cmbCredentials, "");
			this.cmbCredentials.Size = new Size(238, 22);
			this.cmbCredentials.Sorted = true;
			this.cmbCredentials.TabIndex = 5;
			this.cmbCredentials.DrawItem += new DrawItemEventHandler(this.cmbCredentials_DrawItem);
			this.cmbCredentials.SelectionChangeCommitted += new EventHandler(this.cmbCredentials_SelectionChangeCommitted);
			this.lblCredentials.AutoSize = true;
			this.lblCredentials.Location = new Point(24, 7);
			this.lblCredentials.Name = "lblCredentials";
			this.localizer.SetPropertyName(this.lblCredentials, "");
			this.localizer.SetResourceName(this.lblCredentials, "Credentials");
			this.lblCredentials.Size = new Size(77, 13);
			this.lblCredentials.TabIndex = 4;
			this.pnlBasicAuth.Controls.Add(this.lblServer);
			this.pnlBasicAuth.Controls.Add(this.edtPort);
			this.pnlBasicAuth.Controls.Add(this.lblPort);
			this.pnlBasicAuth.Controls.Add(this.edtServer);
			this.pnlBasicAuth.Controls.Add(this.lblProtocol);
			this.pnlBasicAuth.Controls.Add(this.cmbProtocol);
			this.pnlBasicAuth.Controls.Add(this.chkIgnoreSSLPolicyErrors);
			this.pnlBasicAuth.Controls.Add(this.chkRequiresAuthentication);
			this.pnlBasicAuth.Controls.Add(this.edtUserName);
			this.pnlBasicAuth.Controls.Add(this.lblUserName);
			this.pnlBasicAuth.Controls.Add(this.edtPassword);
			this.pnlBasicAuth.Controls.Add(this.lblPassword);
			this.pnlBasicAuth.Location = new Point(3, 3);
			this.pnlBasicAuth.Name = "pnlBasicAuth";
			this.localizer.SetPropertyName(this.pnlBasicAuth, "");
			this.localizer.SetResourceName(this.pnlBasicAuth, "");
			this.pnlBasicAuth.SeparatorColor = null;
			this.pnlBasicAuth.Size = new Size(602, 161);
			this.pnlBasicAuth.TabIndex = 99;
			this.lblServer.AutoSize = true;
			this.lblServer.Location = new Point(24, 7);
			this.lblServer.Name = "lblServer";
			this.localizer.SetPropertyName(this.lblServer, "");
			this.localizer.SetResourceName(this.lblServer, "Server");
			this.lblServer.Size = new Size(55, 13);
			this.lblServer.TabIndex = 87;
			this.edtPort.CueBanner = null;
			this.edtPort.Location = new Point(163, 27);
			this.edtPort.MaxLength = 5;
			this.edtPort.Name = "edtPort";
			this.localizer.SetPropertyName(this.edtPort, "");
			this.localizer.SetResourceName(this.edtPort, "");
			this.edtPort.Size = new Size(79, 21);
			this.edtPort.TabIndex = 1;
			this.edtPort.KeyPress += new KeyPressEventHandler(this.edtPort_KeyPress);
			this.lblPort.AutoSize = true;
			this.lblPort.Location = new Point(24, 30);
			this.lblPort.Name = "lblPort";
			this.localizer.SetPropertyName(this.lblPort, "");
			this.localizer.SetResourceName(this.lblPort, "Port");
			this.lblPort.Size = new Size(43, 13);
			this.lblPort.TabIndex = 97;
			this.edtServer.CueBanner = null;
			this.edtServer.Location = new Point(163, 4);
			this.edtServer.Name = "edtServer";
			this.localizer.SetPropertyName(this.edtServer, "");
			this.localizer.SetResourceName(this.edtServer, "");
			this.edtServer.Size = new Size(274, 21);
			this.edtServer.TabIndex = 0;
			this.edtServer.KeyPress += new KeyPressEventHandler(this.edtServer_KeyPress);
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new Point(24, 52);
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName(this.lblProtocol, "");
			this.localizer.SetResourceName(this.lblProtocol, "Protocol");
			this.lblProtocol.Size = new Size(62, 13);
			this.lblProtocol.TabIndex = 90;
			this.cmbProtocol.CueBanner = null;
			this.cmbProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 79;
			this.cmbProtocol.Items.AddRange(new object[] { "SMTP", "SMTP-TLS", "SMTP-SSL" });
			this.cmbProtocol.Location = new Point(163, 52);
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName(this.cmbProtocol, "");
			this.localizer.SetResourceName(this.cmbProtocol, "");
			this.cmbProtocol.Size = new Size(79, 21);
			this.cmbProtocol.TabIndex = 2;
			this.cmbProtocol.SelectedIndexChanged += new EventHandler(this.cmbProtocol_SelectedIndexChanged);
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new Point(260, 54);
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName(this.chkIgnoreSSLPolicyErrors, "");
			this.localizer.SetResourceName(this.chkIgnoreSSLPolicyErrors, "IgnoreSSLPolicyErrors");
			this.chkIgnoreSSLPolicyErrors.Size = new Size(147, 17);
			this.chkIgnoreSSLPolicyErrors.TabIndex = 3;
			this.chkRequiresAuthentication.AutoSize = true;
			this.chkRequiresAuthentication.Location = new Point(163, 84);
			this.chkRequiresAuthentication.Name = "chkRequiresAuthentication";
			this.localizer.SetPropertyName(this.chkRequiresAuthentication, "");
			this.localizer.SetResourceName(this.chkRequiresAuthentication, "RequiresAuthentication");
			this.chkRequiresAuthentication.Size = new Size(154, 17);
			this.chkRequiresAuthentication.TabIndex = 4;
			this.chkRequiresAuthentication.CheckedChanged += new EventHandler(this.chkRequiresAuthentication_CheckedChanged);
			this.edtUserName.CueBanner = null;
			this.edtUserName.Location = new Point(163, 102);
			this.edtUserName.Name = "edtUserName";
			this.localizer.SetPropertyName(this.edtUserName, "");
			this.localizer.SetResourceName(this.edtUserName, "");
			this.edtUserName.Size = new Size(274, 21);
			this.edtUserName.TabIndex = 5;
			this.lblUserName.AutoSize = true;
			this.lblUserName.Location = new Point(24, 102);
			this.lblUserName.Name = "lblUserName";
			this.localizer.SetPropertyName(this.lblUserName, "");
			this.localizer.SetResourceName(this.lblUserName, "UserName");
			this.lblUserName.Size = new Size(72, 13);
			this.lblUserName.TabIndex = 88;
			this.edtPassword.CueBanner = null;
			this.edtPassword.Location = new Point(163, 129);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new Size(274, 21);
			this.edtPassword.TabIndex = 6;
			this.edtPassword.UseSystemPasswordChar = true;
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new Point(24, 137);
			this.lblPassword.Name = "lblPassword";
			this.localizer.SetPropertyName(this.lblPassword, "");
			this.localizer.SetResourceName(this.lblPassword, "Password");
			this.lblPassword.Size = new Size(69, 13);
			this.lblPassword.TabIndex = 89;
			base.AutoScaleDimensions = new SizeF(96f, 96f);
			base.AutoScaleMode = AutoScaleMode.Dpi;
			base.AutoScroll = true;
			base.BackColor = Color.White;
			base.Controls.Add(this.tableLayoutPanel1);
			base.Controls.Add(this.cmbConnectionType);
			base.Controls.Add(this.lblConnectionType);
			base.Controls.Add(this.picture);
			base.Controls.Add(this.lblPrompt);
			base.Controls.Add(this.lblConnection);
			base.Font = new Font("Tahoma", 8.25f);
			base.Name = "PageSmtpSettings";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			base.Size = new Size(688, 706);
			((ISupportInitialize)this.localizer).EndInit();
			((ISupportInitialize)this.picture).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.pnlCommon.ResumeLayout(false);
			this.pnlCommon.PerformLayout();
			this.pnlMicrosoft365CredId.ResumeLayout(false);
			this.pnlMicrosoft365CredId.PerformLayout();
			this.pnlBasicAuth.ResumeLayout(false);
			this.pnlBasicAuth.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
