/*
 * Runs one modal dialog for two jobs: the signed-in user changing their own password and managing
 * app passwords, or a caller setting another user's password. Both public entry points funnel into
 * ChangePassword, which configures the form and stores a callback. When OK is pressed, btnOK_Click
 * checks that the two new-password fields match and then hands the field values to that callback.
 * A null result from the callback closes the dialog with OK; any other string is shown as an error
 * and the dialog stays open. App passwords are read from and written to the current session and
 * listed by context name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Common.Dialogs
{
	internal sealed class PasswordDialog : MSForm, IHelpTopicProvider
	{
		/// <summary>
		/// Context names from the last RefreshAppPasswords call; they stay null when the dialog is
		/// opened for another user, because the refresh runs only on the own-password path.
		/// </summary>
		private string[] appPasswordContextNames;

		/// <summary>
		/// Localization runs after InitializeComponent because that method is where the localizer's
		/// resource prefix, source and per-control resource names are set.
		/// </summary>
		public PasswordDialog()
		{
			this.InitializeComponent();

			// ReSharper disable once AssignNullToNotNullAttribute
			this.localizer.Execute(this.GetType().Assembly);
		}


		public static readonly string HelpTopicIDPasswordComplexity = "comp_password_complexity";
		public static readonly string HelpTopicIDAuditor = "comp_auditor";
		public static readonly string HelpTopicIDManagePasswords = "comp_manage_passwords";


		/// <summary>
		/// Returns null on success or an error text to show; the first argument is whatever the top
		/// field holds, which is the old password or the read-only username.
		/// </summary>
		public delegate string ChangePasswordCallback(string oldPassword, string newPassword);

		private ChangePasswordCallback buttonOkDelegate;
		private string helpTopicID;


		/// <summary>
		/// Returns true only when btnOK_Click set DialogResult.OK, which happens only after the
		/// callback returned null.
		/// </summary>
		private static bool ChangePassword(IWin32Window owner, string title, string oldPasswordOrUsernameTitle, string username, ChangePasswordCallback buttonOkDelegate, string helpTopicID)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			using (PasswordDialog dialog = new PasswordDialog())
			{
				// Overrides the CenterParent position from InitializeComponent, since there is no
				// parent to center on.
				if (owner == null)
				{
					dialog.StartPosition = FormStartPosition.CenterScreen;
				}

				if (!string.IsNullOrEmpty(username))
				{
					// Change other person's password
					dialog.SetUsernameReadOnlyValue(username);

					dialog.pnlMfaPasswords.Enabled = false;
					dialog.pnlMfaPasswords.Visible = false;

					// Shrinks the form by the hidden panel's height so no empty gap is left where
					// the app password list was.
					dialog.Height -= dialog.pnlMfaPasswords.Height;
				}
				else
				{
					// Change own password
					dialog.RefreshAppPasswords();
				}
				dialog.buttonOkDelegate = buttonOkDelegate;
				// The new-password label reads "new password" for the own-password case and plain
				// "password" when setting another user's password.
				dialog.SetTitles(title, oldPasswordOrUsernameTitle, string.IsNullOrEmpty(username) ? Resources2.PasswordDialogNewPassword : Resources2.PasswordDialogPassword, Resources2.PasswordDialogRepeatPassword);
				dialog.helpTopicID = TextNormalizer.Normalize(helpTopicID);

				return (dialog.ShowDialog(owner) == DialogResult.OK);
			}
		}

		public static bool ChangeOwnPassword(IWin32Window owner)
		{
			return ChangePassword(owner, Resources2.PasswordDialogManagePasswordsTitle, Resources2.PasswordDialogOldPassword, null,
					delegate (string oldPassword, string newPassword)
					{
						// All fields empty is a valid submit because the OK button is also enabled
						// in that state; it closes the dialog with OK and changes nothing.
						if (oldPassword == string.Empty && newPassword == string.Empty)
						{
							return null;
						}
						try
						{
							ClientContext.Current.Intf.SessionChangePassword(oldPassword, newPassword);
							MessageDisplay.Show(owner, Resources2.PasswordDialogSucceeded, MessageBoxButtons.OK,
									MessageBoxIcon.Information);

							CredentialStore loginRegistry = new CredentialStore(CredentialStore.LicenseEdition.Enterprise);
							// The stored login password is replaced only if one is already stored,
							// so a change never creates a new stored entry.
							if (loginRegistry[CredentialStore.ClientLoginPasswordKey, true] != null)
							{
								loginRegistry[CredentialStore.ClientLoginPasswordKey, true] = newPassword;
							}

							return null;
						}
						catch (Exception exception)
						{
							// The message is returned rather than thrown, so btnOK_Click shows it
							// and the dialog stays open for another try.
							return exception.Message;
						}
					}, HelpTopicIDManagePasswords);
		}

		public delegate string ChangeUserPasswordCallback(string newPassword);

		public static bool ChangeUserPassword(IWin32Window owner, string title, string usernameLabel, string username, ChangeUserPasswordCallback buttonOkDelegate, string helpTopicID)
		{
			if (buttonOkDelegate == null)
			{
				throw new ArgumentNullException("buttonOkDelegate");
			}

			// The adapter drops the first argument, because in this mode the top field holds the
			// username, not an old password.
			return ChangePassword(owner, title, usernameLabel, username, (oldPassword, newPassword) => buttonOkDelegate(newPassword), helpTopicID);
		}


		/// <summary>
		/// Text shown unmasked is trimmed, while masked password text is returned exactly as typed,
		/// so leading or trailing spaces in a password are kept.
		/// </summary>
		private static string GetTextBoxText(MSTextBox textBox)
		{
			return (textBox.PasswordChar == '\0') ? textBox.Text.Trim() : textBox.Text;
		}

		/// <summary>
		/// Gets the value of <see cref="edtOldPasswordOrUsername" />.
		/// </summary>
		private string OldPasswordOrUsername => GetTextBoxText(this.edtOldPasswordOrUsername);

		/// <summary>
		/// Gets the value of <see cref="edtNewPassword" />.
		/// </summary>
		private string NewPassword
		{
			get => GetTextBoxText(this.edtNewPassword);
			set => this.edtNewPassword.Text = value;
		}

		/// <summary>
		/// Gets the value of <see cref="edtNewPasswordRepeat" />.
		/// </summary>
		private string NewPasswordRepeat
		{
			get => GetTextBoxText(this.edtNewPasswordRepeat);
			set => this.edtNewPasswordRepeat.Text = value;
		}

		private void SetTitles(string dialog, string oldPasswordOrUsernameTitle, string newPasswordTitle, string newPasswordRepeatTitle)
		{
			this.Text = dialog;
			this.lblOldPasswordOrUsername.Text = oldPasswordOrUsernameTitle;
			this.lblNewPassword.Text = newPasswordTitle;
			this.lblNewPasswordRepeat.Text = newPasswordRepeatTitle;
		}

		private void SetUsernameReadOnlyValue(string value)
		{
			this.edtOldPasswordOrUsername.UseSystemPasswordChar = false;
			this.edtOldPasswordOrUsername.Text = value;
			this.edtOldPasswordOrUsername.ReadOnly = true;
		}


		/// <summary>
		/// Focuses the first empty field; when a username is preset, focus therefore lands on the
		/// new-password box.
		/// </summary>
		private void PasswordDialog_Shown(object sender, EventArgs e)
		{
			if (this.edtOldPasswordOrUsername.Text == string.Empty)
			{
				ImageListFactory.Focus(this.edtOldPasswordOrUsername);
			}
			else if (this.edtNewPassword.Text == string.Empty)
			{
				ImageListFactory.Focus(this.edtNewPassword);
			}
			else
			{
				ImageListFactory.Focus(this.edtNewPasswordRepeat);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Both boxes are cleared on a mismatch so the user must retype both values, and the
			// callback is not called.
			if (this.NewPassword != this.NewPasswordRepeat)
			{
				MessageBox.Show(this, Resources2.PasswordDialogNoMatch, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.NewPassword = null;
				this.NewPasswordRepeat = null;
				ImageListFactory.Focus(this.edtNewPassword);
				return;
			}
			// With no callback set, errormsg stays null and the dialog closes with OK.
			string errormsg = buttonOkDelegate?.Invoke(this.OldPasswordOrUsername, this.NewPassword);
			if (errormsg == null)
			{
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(this, errormsg, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// For example, old and new filled but repeat empty disables OK; every field filled or
		/// every field empty enables it.
		/// </summary>
		private void edtFieldX_TextChanged(object sender, EventArgs e)
		{
			// Enable OK button if all fields are filled in or all are empty
			this.btnOK.Enabled = this.OldPasswordOrUsername != string.Empty && this.NewPassword != string.Empty && this.NewPasswordRepeat != string.Empty ||
					((this.OldPasswordOrUsername ?? string.Empty) == string.Empty && (this.NewPassword ?? string.Empty) == string.Empty && (this.NewPasswordRepeat ?? string.Empty) == string.Empty);
		}


		public string GetHelpTopicId() => this.helpTopicID;

		private void btnHelp_Click(object sender, EventArgs e) => HelpService.ProcessHelpRequest(this);

		private void RefreshAppPasswords()
		{
			// The list box shows the server's names directly, and the same array is kept for the
			// add dialog.
			this.appPasswordContextNames = ClientContext.Current.Intf.UserDataList(ClientContext.Current.UserName, "AppPassword");
			this.lbAppPasswords.BeginUpdate();
			try
			{
				this.lbAppPasswords.Items.Clear();
				this.lbAppPasswords.Items.AddRange(this.appPasswordContextNames);
			}
			finally
			{
				this.lbAppPasswords.EndUpdate();
			}
		}

		private void btnAddAppPassword_Click(object sender, EventArgs e)
		{
			// The names already listed are passed to the add dialog along with the request for a
			// new name and password.
			if (AppPasswordDialog.ShowModal(this, this.appPasswordContextNames.ToList(), out string appPasswordContextName, out string appPassword))
			{
				ClientContext.Current.Intf.UserDataSaveAppPassword(ClientContext.Current.UserName, appPasswordContextName, appPassword);
				this.RefreshAppPasswords();
			}

			// Runs whether or not a password was added; delete is enabled again only by a new
			// single selection in the list.
			this.btnDeleteAppPassword.Enabled = false;
		}

		private void btnDeleteAppPassword_Click(object sender, EventArgs e)
		{
			int index = this.lbAppPasswords.SelectedIndex;
			// SelectedIndex is -1 when nothing is selected, so there is nothing to delete.
			if (index == -1)
			{
				return;
			}

			string appPasswordContextName = this.lbAppPasswords.Items[index].ToString();
			if (MessageDisplay.ConfirmYesNo(this, Resources2.PasswordDialogConfirmDeleteAppPassword(appPasswordContextName)))
			{
				ClientContext.Current.Intf.UserDataDeleteAppPassword(ClientContext.Current.UserName, appPasswordContextName);
				this.btnDeleteAppPassword.Enabled = false;

				this.RefreshAppPasswords();
			}
		}

		private void lbMfaAppPasswords_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Delete is allowed only for exactly one selected entry.
			this.btnDeleteAppPassword.Enabled = (this.lbAppPasswords.SelectedIndices.Count == 1);
		}


		private IContainer components;
		private GroupLabel lblUserPassword;
		private MSTextBox edtOldPasswordOrUsername;
		private MSLabel lblOldPasswordOrUsername;
		private MSTextBox edtNewPassword;
		private MSLabel lblNewPassword;
		private MSLabel lblNewPasswordRepeat;
		private MSTextBox edtNewPasswordRepeat;
		private MSPanel pnlMfaPasswords;
		private GroupLabel lblAppPasswords;
		private MSButton btnAddAppPassword;
		private MSButton btnDeleteAppPassword;
		private MSButton btnCancel;
		private MSButton btnOK;
		private ResourceLocalizer localizer;
		private MSButton btnHelp;
		private ListBox lbAppPasswords;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The three text boxes share one TextChanged handler that keeps the OK button's state in
		/// step with the fields. btnOK has no DialogResult of its own, so only btnOK_Click can
		/// close the dialog with OK, while btnCancel closes it with Cancel. The "[Dynamic]" texts
		/// are placeholders that SetTitles overwrites.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.edtOldPasswordOrUsername = new MSTextBox();
			this.lblOldPasswordOrUsername = new MSLabel();
			this.edtNewPassword = new MSTextBox();
			this.lblNewPassword = new MSLabel();
			this.lblNewPasswordRepeat = new MSLabel();
			this.edtNewPasswordRepeat = new MSTextBox();
			this.pnlMfaPasswords = new MSPanel();
			this.lbAppPasswords = new ListBox();
			this.lblAppPasswords = new GroupLabel();
			this.btnAddAppPassword = new MSButton();
			this.btnDeleteAppPassword = new MSButton();
			this.btnCancel = new MSButton();
			this.btnOK = new MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblUserPassword = new GroupLabel();
			this.btnHelp = new MSButton();
			this.pnlMfaPasswords.SuspendLayout();
			((ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// edtOldPasswordOrUsername
			// 
			this.edtOldPasswordOrUsername.Location = new Point(145, 29);
			this.edtOldPasswordOrUsername.Name = "edtOldPasswordOrUsername";
			this.localizer.SetPropertyName(this.edtOldPasswordOrUsername, "");
			this.localizer.SetResourceName(this.edtOldPasswordOrUsername, "");
			this.edtOldPasswordOrUsername.Size = new Size(226, 21);
			this.edtOldPasswordOrUsername.TabIndex = 0;
			this.edtOldPasswordOrUsername.UseSystemPasswordChar = true;
			this.edtOldPasswordOrUsername.TextChanged += new EventHandler(this.edtFieldX_TextChanged);
			// 
			// lblOldPasswordOrUsername
			// 
			this.lblOldPasswordOrUsername.AutoSize = true;
			this.lblOldPasswordOrUsername.Location = new Point(21, 32);
			this.lblOldPasswordOrUsername.Name = "lblOldPasswordOrUsername";
			this.localizer.SetPropertyName(this.lblOldPasswordOrUsername, "");
			this.localizer.SetResourceName(this.lblOldPasswordOrUsername, "");
			this.lblOldPasswordOrUsername.Size = new Size(55, 13);
			this.lblOldPasswordOrUsername.TabIndex = 10;
			this.lblOldPasswordOrUsername.Text = "[Dynamic]";
			// 
			// edtNewPassword
			// 
			this.edtNewPassword.Location = new Point(145, 55);
			this.edtNewPassword.Name = "edtNewPassword";
			this.localizer.SetPropertyName(this.edtNewPassword, "");
			this.localizer.SetResourceName(this.edtNewPassword, "");
			this.edtNewPassword.Size = new Size(226, 21);
			this.edtNewPassword.TabIndex = 1;
			this.edtNewPassword.UseSystemPasswordChar = true;
			this.edtNewPassword.TextChanged += new EventHandler(this.edtFieldX_TextChanged);
			// 
			// lblNewPassword
			// 
			this.lblNewPassword.AutoSize = true;
			this.lblNewPassword.Location = new Point(21, 58);
			this.lblNewPassword.Name = "lblNewPassword";
			this.localizer.SetPropertyName(this.lblNewPassword, "");
			this.localizer.SetResourceName(this.lblNewPassword, "");
			this.lblNewPassword.Size = new Size(55, 13);
			this.lblNewPassword.TabIndex = 10;
			this.lblNewPassword.Text = "[Dynamic]";
			// 
			// lblNewPasswordRepeat
			// 
			this.lblNewPasswordRepeat.AutoSize = true;
			this.lblNewPasswordRepeat.Location = new Point(21, 84);
			this.lblNewPasswordRepeat.Name = "lblNewPasswordRepeat";
			this.localizer.SetPropertyName(this.lblNewPasswordRepeat, "");
			this.localizer.SetResourceName(this.lblNewPasswordRepeat, "");
			this.lblNewPasswordRepeat.Size = new Size(55, 13);
			this.lblNewPasswordRepeat.TabIndex = 12;
			this.lblNewPasswordRepeat.Text = "[Dynamic]";
			// 
			// edtNewPasswordRepeat
			// 
			this.edtNewPasswordRepeat.Location = new Point(145, 81);
			this.edtNewPasswordRepeat.Name = "edtNewPasswordRepeat";
			this.localizer.SetPropertyName(this.edtNewPasswordRepeat, "");
			this.localizer.SetResourceName(this.edtNewPasswordRepeat, "");
			this.edtNewPasswordRepeat.Size = new Size(226, 21);
			this.edtNewPasswordRepeat.TabIndex = 2;
			this.edtNewPasswordRepeat.UseSystemPasswordChar = true;
			this.edtNewPasswordRepeat.TextChanged += new EventHandler(this.edtFieldX_TextChanged);
			// 
			// pnlMfaPasswords
			// 
			this.pnlMfaPasswords.Controls.Add(this.lbAppPasswords);
			this.pnlMfaPasswords.Controls.Add(this.lblAppPasswords);
			this.pnlMfaPasswords.Controls.Add(this.btnAddAppPassword);
			this.pnlMfaPasswords.Controls.Add(this.btnDeleteAppPassword);
			this.pnlMfaPasswords.Location = new Point(16, 108);
			this.pnlMfaPasswords.Name = "pnlMfaPasswords";
			this.localizer.SetPropertyName(this.pnlMfaPasswords, "");
			this.localizer.SetResourceName(this.pnlMfaPasswords, "");
			this.pnlMfaPasswords.SeparatorColor = null;
			this.pnlMfaPasswords.Size = new Size(360, 107);
			this.pnlMfaPasswords.TabIndex = 67;
			// 
			// lbAppPasswords
			// 
			this.lbAppPasswords.FormattingEnabled = true;
			this.lbAppPasswords.Location = new Point(8, 27);
			this.lbAppPasswords.Name = "lbAppPasswords";
			this.localizer.SetPropertyName(this.lbAppPasswords, "");
			this.localizer.SetResourceName(this.lbAppPasswords, "");
			this.lbAppPasswords.Size = new Size(261, 69);
			this.lbAppPasswords.TabIndex = 3;
			this.lbAppPasswords.SelectedIndexChanged += new EventHandler(this.lbMfaAppPasswords_SelectedIndexChanged);
			// 
			// lblAppPasswords
			// 
			this.lblAppPasswords.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblAppPasswords.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblAppPasswords.Location = new Point(0, 0);
			this.lblAppPasswords.Name = "lblAppPasswords";
			this.localizer.SetPropertyName(this.lblAppPasswords, "");
			this.localizer.SetResourceName(this.lblAppPasswords, "AppPasswords");
			this.lblAppPasswords.Size = new Size(354, 20);
			this.lblAppPasswords.TabIndex = 13;
			// 
			// btnAddAppPassword
			// 
			this.btnAddAppPassword.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnAddAppPassword.Location = new Point(275, 29);
			this.btnAddAppPassword.Name = "btnAddAppPassword";
			this.localizer.SetPropertyName(this.btnAddAppPassword, "");
			this.localizer.SetResourceName(this.btnAddAppPassword, "AddPassword");
			this.btnAddAppPassword.Size = new Size(81, 23);
			this.btnAddAppPassword.TabIndex = 4;
			this.btnAddAppPassword.Click += new EventHandler(this.btnAddAppPassword_Click);
			// 
			// btnDeleteAppPassword
			// 
			this.btnDeleteAppPassword.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnDeleteAppPassword.Enabled = false;
			this.btnDeleteAppPassword.Location = new Point(275, 58);
			this.btnDeleteAppPassword.Name = "btnDeleteAppPassword";
			this.localizer.SetPropertyName(this.btnDeleteAppPassword, "");
			this.localizer.SetResourceName(this.btnDeleteAppPassword, "DeletePassword");
			this.btnDeleteAppPassword.Size = new Size(81, 23);
			this.btnDeleteAppPassword.TabIndex = 5;
			this.btnDeleteAppPassword.Click += new EventHandler(this.btnDeleteAppPassword_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(205, 222);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new Size(80, 23);
			this.btnCancel.TabIndex = 7;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.Location = new Point(119, 222);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new Size(80, 23);
			this.btnOK.TabIndex = 6;
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PasswordDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// lblUserPassword
			// 
			this.lblUserPassword.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.lblUserPassword.Location = new Point(16, 3);
			this.lblUserPassword.Name = "lblUserPassword";
			this.localizer.SetPropertyName(this.lblUserPassword, "");
			this.localizer.SetResourceName(this.lblUserPassword, "UserPassword");
			this.lblUserPassword.Size = new Size(355, 23);
			this.lblUserPassword.TabIndex = 9;
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnHelp.Location = new Point(291, 222);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new Size(80, 23);
			this.btnHelp.TabIndex = 8;
			this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
			// 
			// PasswordDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(392, 259);
			this.Controls.Add(this.lblUserPassword);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.edtNewPasswordRepeat);
			this.Controls.Add(this.lblNewPasswordRepeat);
			this.Controls.Add(this.lblNewPassword);
			this.Controls.Add(this.edtNewPassword);
			this.Controls.Add(this.lblOldPasswordOrUsername);
			this.Controls.Add(this.edtOldPasswordOrUsername);
			this.Controls.Add(this.pnlMfaPasswords);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "[Dynamic]";
			this.Shown += new EventHandler(this.PasswordDialog_Shown);
			this.pnlMfaPasswords.ResumeLayout(false);
			((ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
