/*
 * Shows a modal dialog where the user picks when imported mail is deleted and, optionally, whether
 * flagged mails are deleted too. The static ShowDialog reads the serialized delete condition,
 * builds the dialog, and sets the radio buttons, number boxes and interval lists from it. After OK
 * it rebuilds the condition from the controls and writes it back through the ref parameters.
 * UpdateUI runs once before showing and again on every radio change, so only the inputs that
 * belong to the chosen timing are enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles;

[HelpTopic("arch_delete")]
public class DeleteConditionDialog : MSForm
{
	private IContainer components;

	private MSButton btnOK;

	private MSButton btnCancel;

	/// <summary>
	/// Applies localized texts to the controls by their resource names; the constructor runs it
	/// only after InitializeComponent has created the controls.
	/// </summary>
	private ResourceLocalizer localizer;

	private MSRadioButton rdbNone;

	private MSRadioButton rdbImmediatelyAfterImport;

	private MSRadioButton rdbAtLeastAfterImport;

	private MSRadioButton rdbIfOlderThan;

	private MSTextBox edtAAINumber;

	private MSComboBox cmbAAIInterval;

	private MSLabel lblAtLeastAfterImportR;

	private MSComboBox cmbIOTInterval;

	private MSTextBox edtIOTNumber;

	private MSButton btnHelp;

	/// <summary>
	/// Holds the flagged-mails checkbox so the whole row can be hidden, and its height removed,
	/// when the caller passes no flagged-mails value.
	/// </summary>
	private MSPanel pnlDeleteFlaggedMails;

	private MSCheckBox cbDeleteFlaggedMails;

	public DeleteConditionDialog()
	{
		InitializeComponent();
		localizer.Execute(GetType().Assembly);
	}

	/// <summary>
	/// Returns false and leaves both ref values unchanged on Cancel. A null deleteFlaggedMails
	/// hides that option and comes back null.
	/// </summary>
	public static bool ShowDialog(IWin32Window owner, string title, string deleteFlaggedMailsText, ref string deleteConditionString, ref bool? deleteFlaggedMails)
	{
		using DeleteConditionDialog deleteConditionDialog = new DeleteConditionDialog();
		deleteConditionDialog.Text = title;
		deleteConditionDialog.cmbAAIInterval.Items.Clear();
		// The combo index is used directly as the DateInterval value, both here and when reading
		// back, so list order must match the enum for values 0 to 3.
		for (int i = 0; i < 4; i++) {
			deleteConditionDialog.cmbAAIInterval.Items.Add(DateIntervalFormatter.Format((DateInterval)i, -1));
		}
		deleteConditionDialog.cmbAAIInterval.SelectedIndex = 0;
		deleteConditionDialog.cmbIOTInterval.Items.Clear();
		for (int j = 0; j < 4; j++) {
			deleteConditionDialog.cmbIOTInterval.Items.Add(DateIntervalFormatter.Format((DateInterval)j, -1));
		}
		deleteConditionDialog.cmbIOTInterval.SelectedIndex = 0;
		DeleteCondition deleteCondition = DeleteCondition.Deserialize(deleteConditionString);
		// Any timing not listed, including unknown values, falls through to None.
		switch (deleteCondition.Type) {
		case DeletionTiming.None:
		default:
			deleteConditionDialog.rdbNone.Checked = true;
			break;
		case DeletionTiming.ImmediatelyAfterImport:
			deleteConditionDialog.rdbImmediatelyAfterImport.Checked = true;
			break;
		case DeletionTiming.AtLeastAfterImport:
			deleteConditionDialog.rdbAtLeastAfterImport.Checked = true;
			deleteConditionDialog.edtAAINumber.Text = deleteCondition.Number.ToString();
			// Setting SelectedIndex outside 0 to 3 throws ArgumentOutOfRangeException, so a stored
			// interval above 3 fails here.
			deleteConditionDialog.cmbAAIInterval.SelectedIndex = (int)deleteCondition.Interval;
			break;
		case DeletionTiming.IfOlderThan:
			deleteConditionDialog.rdbIfOlderThan.Checked = true;
			deleteConditionDialog.edtIOTNumber.Text = deleteCondition.Number.ToString();
			deleteConditionDialog.cmbIOTInterval.SelectedIndex = (int)deleteCondition.Interval;
			break;
		}
		if (deleteFlaggedMails.HasValue) {
			deleteConditionDialog.cbDeleteFlaggedMails.Checked = deleteFlaggedMails.Value;
			deleteConditionDialog.cbDeleteFlaggedMails.Text = deleteFlaggedMailsText;
		}
		else {
			deleteConditionDialog.pnlDeleteFlaggedMails.Visible = false;
			// Shrinks the form by the hidden panel's height so no blank row is left above the
			// buttons.
			deleteConditionDialog.Height -= deleteConditionDialog.pnlDeleteFlaggedMails.Height;
		}
		deleteConditionDialog.UpdateUI();
		if (deleteConditionDialog.ShowDialog(owner) != DialogResult.OK) {
			return false;
		}
		if (deleteConditionDialog.rdbNone.Checked) {
			deleteCondition = new DeleteCondition(DeletionTiming.None);
		}
		else if (deleteConditionDialog.rdbImmediatelyAfterImport.Checked) {
			deleteCondition = new DeleteCondition(DeletionTiming.ImmediatelyAfterImport);
		}
		else if (deleteConditionDialog.rdbAtLeastAfterImport.Checked) {
			deleteCondition = new DeleteCondition(DeletionTiming.AtLeastAfterImport, (DateInterval)deleteConditionDialog.cmbAAIInterval.SelectedIndex, GetInt32(deleteConditionDialog.edtAAINumber));
		}
		else if (deleteConditionDialog.rdbIfOlderThan.Checked) {
			deleteCondition = new DeleteCondition(DeletionTiming.IfOlderThan, (DateInterval)deleteConditionDialog.cmbIOTInterval.SelectedIndex, GetInt32(deleteConditionDialog.edtIOTNumber));
		}
		deleteConditionString = deleteCondition.Serialize();
		// Keeps null when the option was hidden; otherwise returns the checkbox state.
		deleteFlaggedMails = ((!deleteFlaggedMails.HasValue) ? ((bool?)null) : new bool?(deleteConditionDialog.cbDeleteFlaggedMails.Checked));
		return true;
	}

	/// <summary>
	/// Returns the box's text as a non-negative integer. Text that does not parse, including values
	/// past int.MaxValue, gives 0, and "-5" also becomes 0, while "12" gives 12.
	/// </summary>
	private static int GetInt32(TextBox textBox)
	{
		if (!int.TryParse(TextNormalizer.Normalize(textBox.Text), out var result)) {
			result = 0;
		}
		if (result < 0) {
			result = 0;
		}
		return result;
	}

	private void UpdateUI()
	{
		edtAAINumber.Enabled = rdbAtLeastAfterImport.Checked;
		cmbAAIInterval.Enabled = rdbAtLeastAfterImport.Checked;
		edtIOTNumber.Enabled = rdbIfOlderThan.Checked;
		cmbIOTInterval.Enabled = rdbIfOlderThan.Checked;
		// The flagged-mails choice only matters when something is deleted, so it is disabled while
		// None is selected.
		cbDeleteFlaggedMails.Enabled = !rdbNone.Checked;
	}

	private void RadioButton_CheckedChanged(object sender, EventArgs e)
	{
		UpdateUI();
	}

	private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Control characters below space, such as backspace, pass through so editing still works.
		// Any other non-digit key is swallowed.
		if (e.KeyChar >= ' ' && !char.IsDigit(e.KeyChar)) {
			e.Handled = true;
		}
	}

	private void TextBox_Leave(object sender, EventArgs e)
	{
		if (sender is TextBox textBox && textBox.Text.Trim() == string.Empty) {
			// A box left empty or holding only whitespace is reset to "0" when focus leaves it, so
			// it never shows blank.
			textBox.Text = "0";
		}
	}

	private void btnHelp_Click(object sender, EventArgs e)
	{
		HelpService.ProcessHelpRequest(this);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.btnOK = new RalviRio.Controls.MSButton();
		this.btnCancel = new RalviRio.Controls.MSButton();
		this.localizer = new ResourceLocalizer(this.components);
		this.rdbNone = new RalviRio.Controls.MSRadioButton();
		this.rdbImmediatelyAfterImport = new RalviRio.Controls.MSRadioButton();
		this.rdbAtLeastAfterImport = new RalviRio.Controls.MSRadioButton();
		this.rdbIfOlderThan = new RalviRio.Controls.MSRadioButton();
		this.edtAAINumber = new RalviRio.Controls.MSTextBox();
		this.cmbAAIInterval = new RalviRio.Controls.MSComboBox();
		this.lblAtLeastAfterImportR = new RalviRio.Controls.MSLabel();
		this.cmbIOTInterval = new RalviRio.Controls.MSComboBox();
		this.edtIOTNumber = new RalviRio.Controls.MSTextBox();
		this.btnHelp = new RalviRio.Controls.MSButton();
		this.pnlDeleteFlaggedMails = new RalviRio.Controls.MSPanel();
		this.cbDeleteFlaggedMails = new RalviRio.Controls.MSCheckBox();
		((System.ComponentModel.ISupportInitialize)this.localizer).BeginInit();
		this.pnlDeleteFlaggedMails.SuspendLayout();
		base.SuspendLayout();
		this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this.btnOK.DialogResult = DialogResult.OK;
		this.btnOK.Location = new System.Drawing.Point(122, 156);
		this.btnOK.Name = "btnOK";
		this.localizer.SetPropertyName(this.btnOK, "");
		this.localizer.SetResourceName(this.btnOK, "OK");
		this.btnOK.Size = new System.Drawing.Size(75, 23);
		this.btnOK.TabIndex = 8;
		this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this.btnCancel.DialogResult = DialogResult.Cancel;
		this.btnCancel.Location = new System.Drawing.Point(203, 156);
		this.btnCancel.Name = "btnCancel";
		this.localizer.SetPropertyName(this.btnCancel, "");
		this.localizer.SetResourceName(this.btnCancel, "Cancel");
		this.btnCancel.Size = new System.Drawing.Size(75, 23);
		this.btnCancel.TabIndex = 9;
		this.localizer.ResourcePrefix = "DeleteConditionDialog_";
		this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
		this.rdbNone.AutoSize = true;
		this.rdbNone.Checked = true;
		this.rdbNone.Location = new System.Drawing.Point(20, 16);
		this.rdbNone.Name = "rdbNone";
		this.localizer.SetPropertyName(this.rdbNone, "");
		this.localizer.SetResourceName(this.rdbNone, "None");
		this.rdbNone.Size = new System.Drawing.Size(66, 17);
		this.rdbNone.TabIndex = 0;
		this.rdbNone.TabStop = true;
		this.rdbNone.Tag = "";
		this.rdbNone.CheckedChanged += new System.EventHandler(RadioButton_CheckedChanged);
		this.rdbImmediatelyAfterImport.AutoSize = true;
		this.rdbImmediatelyAfterImport.Location = new System.Drawing.Point(20, 43);
		this.rdbImmediatelyAfterImport.Name = "rdbImmediatelyAfterImport";
		this.localizer.SetPropertyName(this.rdbImmediatelyAfterImport, "");
		this.localizer.SetResourceName(this.rdbImmediatelyAfterImport, "ImmediatelyAfterImport");
		this.rdbImmediatelyAfterImport.Size = new System.Drawing.Size(156, 17);
		this.rdbImmediatelyAfterImport.TabIndex = 1;
		this.rdbImmediatelyAfterImport.Tag = "";
		this.rdbImmediatelyAfterImport.CheckedChanged += new System.EventHandler(RadioButton_CheckedChanged);
		this.rdbAtLeastAfterImport.AutoSize = true;
		this.rdbAtLeastAfterImport.Location = new System.Drawing.Point(20, 70);
		this.rdbAtLeastAfterImport.Name = "rdbAtLeastAfterImport";
		this.localizer.SetPropertyName(this.rdbAtLeastAfterImport, "");
		this.localizer.SetResourceName(this.rdbAtLeastAfterImport, "AtLeastAfterImport");
		this.rdbAtLeastAfterImport.Size = new System.Drawing.Size(135, 17);
		this.rdbAtLeastAfterImport.TabIndex = 2;
		this.rdbAtLeastAfterImport.Tag = "";
		this.rdbAtLeastAfterImport.CheckedChanged += new System.EventHandler(RadioButton_CheckedChanged);
		this.rdbIfOlderThan.AutoSize = true;
		this.rdbIfOlderThan.Location = new System.Drawing.Point(20, 97);
		this.rdbIfOlderThan.Name = "rdbIfOlderThan";
		this.localizer.SetPropertyName(this.rdbIfOlderThan, "");
		this.localizer.SetResourceName(this.rdbIfOlderThan, "IfOlderThan");
		this.rdbIfOlderThan.Size = new System.Drawing.Size(99, 17);
		this.rdbIfOlderThan.TabIndex = 5;
		this.rdbIfOlderThan.Tag = "";
		this.rdbIfOlderThan.CheckedChanged += new System.EventHandler(RadioButton_CheckedChanged);
		this.edtAAINumber.Location = new System.Drawing.Point(105, 69);
		this.edtAAINumber.Name = "edtAAINumber";
		this.localizer.SetPropertyName(this.edtAAINumber, "");
		this.localizer.SetResourceName(this.edtAAINumber, "");
		this.edtAAINumber.Size = new System.Drawing.Size(36, 21);
		this.edtAAINumber.TabIndex = 3;
		this.edtAAINumber.Text = "1";
		this.edtAAINumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(TextBox_KeyPress);
		this.edtAAINumber.Leave += new System.EventHandler(TextBox_Leave);
		this.cmbAAIInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cmbAAIInterval.DropDownWidth = 65;
		this.cmbAAIInterval.Location = new System.Drawing.Point(147, 69);
		this.cmbAAIInterval.Name = "cmbAAIInterval";
		this.localizer.SetPropertyName(this.cmbAAIInterval, "");
		this.localizer.SetResourceName(this.cmbAAIInterval, "");
		this.cmbAAIInterval.Size = new System.Drawing.Size(65, 21);
		this.cmbAAIInterval.TabIndex = 4;
		this.lblAtLeastAfterImportR.AutoSize = true;
		this.lblAtLeastAfterImportR.Location = new System.Drawing.Point(218, 72);
		this.lblAtLeastAfterImportR.Name = "lblAtLeastAfterImportR";
		this.localizer.SetPropertyName(this.lblAtLeastAfterImportR, "");
		this.localizer.SetResourceName(this.lblAtLeastAfterImportR, "AtLeastAfterImportR");
		this.lblAtLeastAfterImportR.Size = new System.Drawing.Size(124, 13);
		this.lblAtLeastAfterImportR.TabIndex = 12;
		this.cmbIOTInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cmbIOTInterval.DropDownWidth = 65;
		this.cmbIOTInterval.Location = new System.Drawing.Point(199, 96);
		this.cmbIOTInterval.Name = "cmbIOTInterval";
		this.localizer.SetPropertyName(this.cmbIOTInterval, "");
		this.localizer.SetResourceName(this.cmbIOTInterval, "");
		this.cmbIOTInterval.Size = new System.Drawing.Size(65, 21);
		this.cmbIOTInterval.TabIndex = 7;
		this.edtIOTNumber.Location = new System.Drawing.Point(157, 96);
		this.edtIOTNumber.Name = "edtIOTNumber";
		this.localizer.SetPropertyName(this.edtIOTNumber, "");
		this.localizer.SetResourceName(this.edtIOTNumber, "");
		this.edtIOTNumber.Size = new System.Drawing.Size(36, 21);
		this.edtIOTNumber.TabIndex = 6;
		this.edtIOTNumber.Text = "1";
		this.edtIOTNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(TextBox_KeyPress);
		this.edtIOTNumber.Leave += new System.EventHandler(TextBox_Leave);
		this.btnHelp.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
		this.btnHelp.Location = new System.Drawing.Point(284, 156);
		this.btnHelp.Name = "btnHelp";
		this.localizer.SetPropertyName(this.btnHelp, "");
		this.localizer.SetResourceName(this.btnHelp, "Help");
		this.btnHelp.Size = new System.Drawing.Size(75, 23);
		this.btnHelp.TabIndex = 10;
		this.btnHelp.Click += new System.EventHandler(btnHelp_Click);
		this.pnlDeleteFlaggedMails.Controls.Add(this.cbDeleteFlaggedMails);
		this.pnlDeleteFlaggedMails.Location = new System.Drawing.Point(12, 123);
		this.pnlDeleteFlaggedMails.Name = "pnlDeleteFlaggedMails";
		this.localizer.SetPropertyName(this.pnlDeleteFlaggedMails, "");
		this.localizer.SetResourceName(this.pnlDeleteFlaggedMails, "");
		this.pnlDeleteFlaggedMails.SeparatorColor = null;
		this.pnlDeleteFlaggedMails.Size = new System.Drawing.Size(347, 21);
		this.pnlDeleteFlaggedMails.TabIndex = 13;
		this.cbDeleteFlaggedMails.AutoSize = true;
		this.cbDeleteFlaggedMails.Location = new System.Drawing.Point(8, 3);
		this.cbDeleteFlaggedMails.Name = "cbDeleteFlaggedMails";
		this.localizer.SetPropertyName(this.cbDeleteFlaggedMails, "");
		this.localizer.SetResourceName(this.cbDeleteFlaggedMails, "");
		this.cbDeleteFlaggedMails.Size = new System.Drawing.Size(126, 17);
		this.cbDeleteFlaggedMails.TabIndex = 0;
		this.cbDeleteFlaggedMails.Text = "[DeleteFlaggedMails]";
		this.cbDeleteFlaggedMails.UseVisualStyleBackColor = true;
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.BackColor = System.Drawing.SystemColors.Control;
		base.CancelButton = this.btnCancel;
		base.ClientSize = new System.Drawing.Size(371, 191);
		base.Controls.Add(this.pnlDeleteFlaggedMails);
		base.Controls.Add(this.btnHelp);
		base.Controls.Add(this.cmbIOTInterval);
		base.Controls.Add(this.edtIOTNumber);
		base.Controls.Add(this.lblAtLeastAfterImportR);
		base.Controls.Add(this.cmbAAIInterval);
		base.Controls.Add(this.edtAAINumber);
		base.Controls.Add(this.rdbIfOlderThan);
		base.Controls.Add(this.rdbAtLeastAfterImport);
		base.Controls.Add(this.rdbImmediatelyAfterImport);
		base.Controls.Add(this.rdbNone);
		base.Controls.Add(this.btnCancel);
		base.Controls.Add(this.btnOK);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "DeleteConditionDialog";
		this.localizer.SetPropertyName(this, "");
		this.localizer.SetResourceName(this, "Title");
		base.ShowInTaskbar = false;
		base.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		((System.ComponentModel.ISupportInitialize)this.localizer).EndInit();
		this.pnlDeleteFlaggedMails.ResumeLayout(false);
		this.pnlDeleteFlaggedMails.PerformLayout();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
