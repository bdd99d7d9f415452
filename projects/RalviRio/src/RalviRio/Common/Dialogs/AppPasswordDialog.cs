/*
 * Shows a modal dialog that offers a generated, read-only app password and asks for a name for it.
 * ShowModal fills in the known names and the password before showing the dialog, and returns both
 * values only when the user confirms with OK. The OK button stays disabled until the typed name
 * passes the check in edtContextName_TextChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Common.Dialogs
{
	/// <summary>
	/// A dialog that asks the user for an app password context.
	/// </summary>
	internal sealed class AppPasswordDialog : MSForm
	{
		private List<string> contextNames;
		private System.ComponentModel.IContainer components;
		private MSLabel lblAppPasswordExplanation;
		private MSTextBox edtContextName;
		private MSButton btnOK;
		private MSButton btnCancel;
		private ResourceLocalizer localizer;
		private MSTextBox edtAppPassword;
		private MSLabel lblAppPasswordWarning;
		private MSLabel lblContextName;
		private MSLabel lblAppPassword;
		private MSButton btnCopyClipboard;


		/// <summary>
		/// Initializes a new instance of the <see cref="AppPasswordDialog"/> class.
		/// </summary>
		public AppPasswordDialog()
		{
			InitializeComponent();
			// Runs after InitializeComponent, which creates the localizer and assigns each
			// control's resource name.
			this.localizer.Execute(GetType().Assembly);
		}


		private void edtContextName_TextChanged(object sender, EventArgs e)
		{
			string contextName = (this.edtContextName.Text ?? string.Empty).Trim();
			// Example: "  Mail  " trims to "Mail". If the list already holds "Mail", OK stays
			// disabled. An empty name, or one containing the password text, also disables it.
			this.btnOK.Enabled = (contextName != string.Empty) && !this.contextNames.Contains(contextName) && !contextName.Contains(this.edtAppPassword.Text);
		}


		/// <summary>
		/// Shows the dialog.
		/// </summary>
		/// <param name="owner">
		/// The dialog owner.
		/// </param>
		/// <param name="contextNames">
		/// The names of existing app password contexts.
		/// </param>
		/// <param name="contextName">
		/// The name of the new app password context.
		/// </param>
		/// <param name="appPassword">
		/// The generated app password.
		/// </param>
		/// <returns>
		/// A value that indicates whether the user wants to create a new app password.
		/// </returns>
		public static bool ShowModal(IWin32Window owner, List<string> contextNames, out string contextName, out string appPassword)
		{
			using (var dialog = new AppPasswordDialog())
			{
				contextName = null;
				appPassword = null;

				if (owner == null)
					dialog.StartPosition = FormStartPosition.CenterScreen;

				// Must be non-null and set before ShowDialog, because every edit of the name field
				// calls Contains on this list.
				dialog.contextNames = contextNames;
				dialog.edtAppPassword.Text = PasswordGenerator.Generate(ClientContext.Current.UserName);
				if (dialog.ShowDialog(owner) != DialogResult.OK)
					return false;

				// Trimmed the same way as in the enabling check, so the caller gets the name that
				// was validated.
				contextName = dialog.edtContextName.Text.Trim();
				appPassword = dialog.edtAppPassword.Text;
				return true;
			}
		}


		private void btnCopyClipboard_Click(object sender, EventArgs e)
		{
			Clipboard.SetText(this.edtAppPassword.Text.Trim());
		}


		protected override void Dispose(bool disposing)
		{
			// Disposing components also disposes the localizer created with it.
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblAppPasswordExplanation = new MSLabel();
			this.lblContextName = new MSLabel();
			this.edtContextName = new MSTextBox();
			this.lblAppPassword = new MSLabel();
			this.edtAppPassword = new MSTextBox();
			this.lblAppPasswordWarning = new MSLabel();
			this.btnCopyClipboard = new MSButton();
			this.btnOK = new MSButton();
			this.btnCancel = new MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			((System.ComponentModel.ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// lblAppPasswordExplanation
			// 
			this.lblAppPasswordExplanation.Location = new System.Drawing.Point(13, 10);
			this.lblAppPasswordExplanation.Name = "lblAppPasswordExplanation";
			this.localizer.SetPropertyName(this.lblAppPasswordExplanation, "");
			this.localizer.SetResourceName(this.lblAppPasswordExplanation, "AppPasswordExplanation");
			this.lblAppPasswordExplanation.Size = new System.Drawing.Size(384, 35);
			this.lblAppPasswordExplanation.TabIndex = 5;
			this.lblAppPasswordExplanation.UseMnemonic = false;
			// 
			// lblContextName
			// 
			this.lblContextName.AutoSize = true;
			this.lblContextName.Location = new System.Drawing.Point(13, 48);
			this.lblContextName.Name = "lblContextName";
			this.localizer.SetPropertyName(this.lblContextName, "");
			this.localizer.SetResourceName(this.lblContextName, "ContextName");
			this.lblContextName.Size = new System.Drawing.Size(89, 13);
			this.lblContextName.TabIndex = 6;
			// 
			// edtContextName
			// 
			this.edtContextName.Location = new System.Drawing.Point(170, 45);
			this.edtContextName.MaxLength = 255;
			this.edtContextName.Name = "edtContextName";
			this.localizer.SetPropertyName(this.edtContextName, "");
			this.localizer.SetResourceName(this.edtContextName, "");
			this.edtContextName.Size = new System.Drawing.Size(227, 21);
			this.edtContextName.TabIndex = 0;
			this.edtContextName.TextChanged += new EventHandler(this.edtContextName_TextChanged);
			// 
			// lblAppPassword
			// 
			this.lblAppPassword.AutoSize = true;
			this.lblAppPassword.Location = new System.Drawing.Point(13, 75);
			this.lblAppPassword.Name = "lblAppPassword";
			this.localizer.SetPropertyName(this.lblAppPassword, "");
			this.localizer.SetResourceName(this.lblAppPassword, "AppPassword");
			this.lblAppPassword.Size = new System.Drawing.Size(88, 13);
			this.lblAppPassword.TabIndex = 7;
			// 
			// edtAppPassword
			// 
			this.edtAppPassword.Location = new System.Drawing.Point(170, 72);
			this.edtAppPassword.Name = "edtAppPassword";
			this.localizer.SetPropertyName(this.edtAppPassword, "");
			this.edtAppPassword.ReadOnly = true;
			this.localizer.SetResourceName(this.edtAppPassword, "");
			this.edtAppPassword.Size = new System.Drawing.Size(227, 21);
			this.edtAppPassword.TabIndex = 1;
			// 
			// lblAppPasswordWarning
			// 
			this.lblAppPasswordWarning.Location = new System.Drawing.Point(13, 104);
			this.lblAppPasswordWarning.Name = "lblAppPasswordWarning";
			this.localizer.SetPropertyName(this.lblAppPasswordWarning, "");
			this.localizer.SetResourceName(this.lblAppPasswordWarning, "AppPasswordWarning");
			this.lblAppPasswordWarning.Size = new System.Drawing.Size(384, 27);
			this.lblAppPasswordWarning.TabIndex = 8;
			this.lblAppPasswordWarning.UseMnemonic = false;
			// 
			// btnCopyClipboard
			// 
			this.btnCopyClipboard.Location = new System.Drawing.Point(13, 142);
			this.btnCopyClipboard.Name = "btnCopyClipboard";
			this.localizer.SetPropertyName(this.btnCopyClipboard, "");
			this.localizer.SetResourceName(this.btnCopyClipboard, "CopyClipboard");
			this.btnCopyClipboard.Size = new System.Drawing.Size(154, 23);
			this.btnCopyClipboard.TabIndex = 2;
			this.btnCopyClipboard.Click += new EventHandler(this.btnCopyClipboard_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.Location = new System.Drawing.Point(241, 142);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(322, 142);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "AppPasswordDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// AppPasswordDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(410, 178);
			this.Controls.Add(this.btnCopyClipboard);
			this.Controls.Add(this.lblAppPassword);
			this.Controls.Add(this.lblContextName);
			this.Controls.Add(this.lblAppPasswordWarning);
			this.Controls.Add(this.edtAppPassword);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.edtContextName);
			this.Controls.Add(this.lblAppPasswordExplanation);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AppPasswordDialog";
			this.Padding = new Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "NewAppPasswordDialogTitle");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
