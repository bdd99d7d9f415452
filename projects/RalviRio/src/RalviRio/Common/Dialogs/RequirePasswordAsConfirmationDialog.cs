/*
 * Asks the signed-in user to retype their password, and optionally a reason, before a sensitive
 * action. The static ShowDialog overloads build the form and show or hide the reason panel through
 * SetReasonLayout. They report whether the user confirmed. OK stays disabled until a password is
 * typed. Clicking it checks the password against the current session and closes the form with OK
 * only on a match.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Common.Dialogs;

internal sealed class RequirePasswordAsConfirmationDialog : MSForm
{
	private IContainer components;

	private MSButton btnOK;

	private MSButton btnCancel;

	private MSLabel lblText;

	private MSTextBox edtPassword;

	private MSLabel lblPassword;

	private PictureBox pictureBox1;

	private ResourceLocalizer localizer;

	private MSLabel lblTitle;

	private Panel pnlReason;

	private MSTextBox edtReason;

	private MSLabel lblReason;

	/// <summary>
	/// Starts true because the designer layout shows the reason panel, so SetReasonLayout resizes
	/// only when asked to hide it.
	/// </summary>
	private bool showReason = true;

	public RequirePasswordAsConfirmationDialog()
	{
		InitializeComponent();
		// Runs after InitializeComponent so every control exists before the localizer goes over
		// them.
		localizer.Execute(GetType().Assembly);
	}

	/// <summary>
	/// Chains to the parameterless constructor first, so this text is set after localization and
	/// replaces the designer placeholder in the label.
	/// </summary>
	public RequirePasswordAsConfirmationDialog(string text)
		: this()
	{
		lblText.Text = text;
	}

	/// <summary>
	/// Hides the reason panel, which shrinks the form by the panel's height. The result is true
	/// only when btnOK_Click set OK after a matching password; Cancel, Escape or closing the window
	/// give false.
	/// </summary>
	public static bool ShowDialog(IWin32Window owner, string description)
	{
		using RequirePasswordAsConfirmationDialog requirePasswordAsConfirmationDialog = new RequirePasswordAsConfirmationDialog(description);
		requirePasswordAsConfirmationDialog.SetReasonLayout(showReason: false);
		return requirePasswordAsConfirmationDialog.ShowDialog(owner) == DialogResult.OK;
	}

	public static bool ShowDialog(IWin32Window owner, string description, out string reason)
	{
		using RequirePasswordAsConfirmationDialog requirePasswordAsConfirmationDialog = new RequirePasswordAsConfirmationDialog(description);
		// The field already starts true, so this call leaves the designer layout unchanged.
		requirePasswordAsConfirmationDialog.SetReasonLayout(showReason: true);
		if (requirePasswordAsConfirmationDialog.ShowDialog(owner) == DialogResult.OK)
		{
			// Trim removes spaces and line breaks from both ends, so a reason made only of
			// whitespace comes back as an empty string.
			reason = requirePasswordAsConfirmationDialog.edtReason.Text?.Trim();
			return true;
		}
		// A cancelled dialog always yields an empty reason, not null.
		reason = "";
		return false;
	}

	/// <summary>
	/// Acts only when the requested state differs from the field. Calling twice with false shrinks
	/// the form once, not twice.
	/// </summary>
	private void SetReasonLayout(bool showReason)
	{
		if (this.showReason != showReason)
		{
			this.showReason = showReason;
			SuspendLayout();
			pnlReason.Visible = showReason;
			// The panel is 44 pixels at 96 DPI, so hiding it shrinks the form by 44. The
			// bottom-anchored buttons move up with the edge.
			base.Height += (showReason ? 1 : (-1)) * pnlReason.Height;
			ResumeLayout();
		}
	}

	private void UpdateUI()
	{
		// Any non-empty text enables OK, even spaces only. The password itself is checked only
		// when OK is clicked.
		btnOK.Enabled = edtPassword.Text != string.Empty;
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		// Checks the typed password for the user name of the current session. Setting DialogResult
		// on a modal form closes it.
		if (ClientContext.Current.Intf.SessionValidateCredentials(ClientContext.Current.UserName, edtPassword.Text))
		{
			base.DialogResult = DialogResult.OK;
			return;
		}
		// On a mismatch the dialog stays open, so the user can retry or cancel.
		MessageDisplay.Error(this, Resources2.InvalidPassword);
		// Clearing fires TextChanged, which disables OK again until a new password is typed.
		edtPassword.Clear();
		ImageListFactory.Focus(edtPassword);
	}

	private void edtPassword_TextChanged(object sender, EventArgs e)
	{
		UpdateUI();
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
	/// Designer layout: the reason panel sits between the password box and the bottom-anchored
	/// buttons, and OK starts disabled. Enter goes to OK and Escape to Cancel.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.btnOK = new RalviRio.Controls.MSButton();
		this.btnCancel = new RalviRio.Controls.MSButton();
		this.lblText = new RalviRio.Controls.MSLabel();
		this.edtPassword = new RalviRio.Controls.MSTextBox();
		this.lblPassword = new RalviRio.Controls.MSLabel();
		this.pictureBox1 = new System.Windows.Forms.PictureBox();
		this.localizer = new ResourceLocalizer(this.components);
		this.lblTitle = new RalviRio.Controls.MSLabel();
		this.pnlReason = new System.Windows.Forms.Panel();
		this.edtReason = new RalviRio.Controls.MSTextBox();
		this.lblReason = new RalviRio.Controls.MSLabel();
		((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.localizer).BeginInit();
		this.pnlReason.SuspendLayout();
		base.SuspendLayout();
		this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.btnOK.Enabled = false;
		this.btnOK.Location = new System.Drawing.Point(252, 200);
		this.btnOK.Name = "btnOK";
		this.localizer.SetPropertyName(this.btnOK, "");
		this.localizer.SetResourceName(this.btnOK, "OK");
		this.btnOK.Size = new System.Drawing.Size(80, 23);
		this.btnOK.TabIndex = 6;
		this.btnOK.Click += new System.EventHandler(btnOK_Click);
		this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
		this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(338, 200);
		this.btnCancel.Name = "btnCancel";
		this.localizer.SetPropertyName(this.btnCancel, "");
		this.localizer.SetResourceName(this.btnCancel, "Cancel");
		this.btnCancel.Size = new System.Drawing.Size(80, 23);
		this.btnCancel.TabIndex = 7;
		this.lblText.Location = new System.Drawing.Point(85, 53);
		this.lblText.Name = "lblText";
		this.localizer.SetPropertyName(this.lblText, "");
		this.localizer.SetResourceName(this.lblText, "");
		this.lblText.Size = new System.Drawing.Size(334, 68);
		this.lblText.TabIndex = 8;
		this.lblText.Text = "[Set In Code]";
		this.edtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.edtPassword.Location = new System.Drawing.Point(191, 124);
		this.edtPassword.Name = "edtPassword";
		this.localizer.SetPropertyName(this.edtPassword, "");
		this.localizer.SetResourceName(this.edtPassword, "");
		this.edtPassword.Size = new System.Drawing.Size(228, 21);
		this.edtPassword.TabIndex = 0;
		this.edtPassword.UseSystemPasswordChar = true;
		this.edtPassword.WordWrap = false;
		this.edtPassword.TextChanged += new System.EventHandler(edtPassword_TextChanged);
		this.lblPassword.AutoSize = true;
		this.lblPassword.Location = new System.Drawing.Point(85, 127);
		this.lblPassword.Name = "lblPassword";
		this.localizer.SetPropertyName(this.lblPassword, "");
		this.localizer.SetResourceName(this.lblPassword, "Password");
		this.lblPassword.Size = new System.Drawing.Size(69, 13);
		this.lblPassword.TabIndex = 10;
		this.pictureBox1.Image = RalviRio.Resources.Icons.Lock48;
		this.pictureBox1.Location = new System.Drawing.Point(13, 13);
		this.pictureBox1.Name = "pictureBox1";
		this.localizer.SetPropertyName(this.pictureBox1, "");
		this.localizer.SetResourceName(this.pictureBox1, "");
		this.pictureBox1.Size = new System.Drawing.Size(48, 48);
		this.pictureBox1.TabIndex = 11;
		this.pictureBox1.TabStop = false;
		this.localizer.ResourcePrefix = "RequirePasswordAsConfirmationDialog_";
		this.localizer.ResourceSource = "RalviRio.Common.UI";
		this.lblTitle.AutoSize = true;
		this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13f, System.Drawing.FontStyle.Bold);
		this.lblTitle.Location = new System.Drawing.Point(81, 18);
		this.lblTitle.Name = "lblTitle";
		this.localizer.SetPropertyName(this.lblTitle, "");
		this.localizer.SetResourceName(this.lblTitle, "Title");
		this.lblTitle.Size = new System.Drawing.Size(79, 22);
		this.lblTitle.TabIndex = 15;
		this.pnlReason.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.pnlReason.Controls.Add(this.edtReason);
		this.pnlReason.Controls.Add(this.lblReason);
		this.pnlReason.Location = new System.Drawing.Point(85, 150);
		this.pnlReason.Name = "pnlReason";
		this.localizer.SetPropertyName(this.pnlReason, "");
		this.localizer.SetResourceName(this.pnlReason, "");
		this.pnlReason.Size = new System.Drawing.Size(337, 44);
		this.pnlReason.TabIndex = 1;
		this.edtReason.AcceptsReturn = true;
		this.edtReason.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.edtReason.Location = new System.Drawing.Point(106, 0);
		this.edtReason.Multiline = true;
		this.edtReason.Name = "edtReason";
		this.localizer.SetPropertyName(this.edtReason, "");
		this.localizer.SetResourceName(this.edtReason, "");
		this.edtReason.Size = new System.Drawing.Size(228, 41);
		this.edtReason.TabIndex = 0;
		this.lblReason.AutoSize = true;
		this.lblReason.Location = new System.Drawing.Point(0, 3);
		this.lblReason.Name = "lblReason";
		this.localizer.SetPropertyName(this.lblReason, "");
		this.localizer.SetResourceName(this.lblReason, "Reason");
		this.lblReason.Size = new System.Drawing.Size(59, 13);
		this.lblReason.TabIndex = 11;
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(430, 235);
		base.Controls.Add(this.pnlReason);
		base.Controls.Add(this.lblTitle);
		base.Controls.Add(this.pictureBox1);
		base.Controls.Add(this.edtPassword);
		base.Controls.Add(this.lblText);
		base.Controls.Add(this.btnOK);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.lblPassword);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "RequirePasswordAsConfirmationDialog";
		this.localizer.SetPropertyName(this, "");
		this.localizer.SetResourceName(this, "Title");
		base.ShowInTaskbar = false;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
		((System.ComponentModel.ISupportInitialize)this.localizer).EndInit();
		this.pnlReason.ResumeLayout(false);
		this.pnlReason.PerformLayout();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
