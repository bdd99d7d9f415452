/*
 * Asks the user to confirm an action described by a text and an icon, and asks for a reason when
 * auditing is on for the given event type. The constructor fills in the description and grows the
 * form by the label's change in height. ShowDialog hides the reason panel and enables OK when
 * auditing is off. Otherwise OK stays disabled until non-blank text is typed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Common.Dialogs
{
	internal sealed class EnterReasonDialog : MSForm
	{
		/// <summary>
		/// Starts true to match the designer, where the panel is visible, so only hiding changes
		/// the layout.
		/// </summary>
		private bool showReason = true;

		public EnterReasonDialog()
		{
			//! Do not use this constructor to instantiate a form - This is only used for the designer -
			if (!DesignMode && !UiSelfTest.__UISelfTestContext)
			{
				throw new InvalidOperationException();
			}

			InitializeComponent();
			localizer.Execute(GetType().Assembly);
		}

		public EnterReasonDialog(string description, Image icon)
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			this.ActiveControl = edtReason;
			pbIcon.Image = icon;
			this.Text = ProductInfo.GetFullAppName(false);

			// Example: a 13-pixel label that wraps to 39 pixels under its 348-pixel width limit
			// gives a delta of 26, moving the panel and growing the form by 26.
			var height = lblText.Height;
			lblText.Text = description;
			var heightDelta = lblText.Height - height;
			pnlReason.Top += heightDelta;
			Height += heightDelta;
		}

		public static bool ShowDialog(IWin32Window owner, string description, Image icon, AuditEventType auditEventType, out string reason)
		{
			using (var dialog = new EnterReasonDialog(description, icon))
			{
				var showReason = ClientContext.Current.Intf.AuditEnabled(auditEventType);
				dialog.SetReasonLayout(showReason);
				dialog.btnOK.Enabled = !showReason;
				var result = dialog.ShowDialog(owner) == DialogResult.OK;
				// The normalized reason is returned even when the dialog is cancelled.
				reason = TextNormalizer.Normalize(dialog.edtReason.Text);
				return result;
			}
		}

		private void SetReasonLayout(bool showReason)
		{
			if (this.showReason == showReason)
			{
				return;
			}
			this.showReason = showReason;
			SuspendLayout();

			pnlReason.Visible = showReason;
			// Hiding the 87-pixel designer panel shrinks the form by 79; showing it again adds the
			// same amount.
			Height = Height + (showReason ? 1 : -1) * (pnlReason.Height - 8);

			ResumeLayout();
		}

		private void edtReason_TextChanged(object sender, EventArgs e)
		{
			// Only runs when the text changes, so with the panel hidden OK keeps the enabled state
			// set in ShowDialog.
			btnOK.Enabled = !String.IsNullOrWhiteSpace(edtReason.Text);
		}

		private IContainer components;
		private PictureBox pbIcon;
		private MSLabel lblText;
		private MSButton btnOK;
		private MSButton btnCancel;
		private Panel pnlReason;
		private MSLabel lblReason;
		private ResourceLocalizer localizer;
		private MSTextBox edtReason;
		private MSLabel msLabel1;
		private GroupLabel glReasonCaption;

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
			this.components = new Container();
			this.pbIcon = new PictureBox();
			this.lblText = new MSLabel();
			this.btnOK = new MSButton();
			this.btnCancel = new MSButton();
			this.pnlReason = new Panel();
			this.msLabel1 = new MSLabel();
			this.edtReason = new MSTextBox();
			this.glReasonCaption = new GroupLabel();
			this.lblReason = new MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			((ISupportInitialize)this.pbIcon).BeginInit();
			this.pnlReason.SuspendLayout();
			((ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// pbIcon
			// 
			this.pbIcon.Location = new Point(13, 13);
			this.pbIcon.Name = "pbIcon";
			this.localizer.SetPropertyName(this.pbIcon, "");
			this.localizer.SetResourceName(this.pbIcon, "");
			this.pbIcon.Size = new Size(48, 48);
			this.pbIcon.TabIndex = 12;
			this.pbIcon.TabStop = false;
			// 
			// lblText
			// 
			this.lblText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblText.AutoSize = true;
			this.lblText.Location = new Point(85, 17);
			this.lblText.MaximumSize = new Size(348, 0);
			this.lblText.Name = "lblText";
			this.localizer.SetPropertyName(this.lblText, "");
			this.localizer.SetResourceName(this.lblText, "");
			this.lblText.Size = new Size(72, 13);
			this.lblText.TabIndex = 16;
			this.lblText.Text = "[Set In Code]";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Enabled = false;
			this.btnOK.Location = new Point(265, 135);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "Yes");
			this.btnOK.Size = new Size(80, 23);
			this.btnOK.TabIndex = 18;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(351, 135);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "No");
			this.btnCancel.Size = new Size(80, 23);
			this.btnCancel.TabIndex = 19;
			// 
			// pnlReason
			// 
			this.pnlReason.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlReason.Controls.Add(this.msLabel1);
			this.pnlReason.Controls.Add(this.edtReason);
			this.pnlReason.Controls.Add(this.glReasonCaption);
			this.pnlReason.Controls.Add(this.lblReason);
			this.pnlReason.Location = new Point(85, 42);
			this.pnlReason.Name = "pnlReason";
			this.localizer.SetPropertyName(this.pnlReason, "");
			this.localizer.SetResourceName(this.pnlReason, "");
			this.pnlReason.Size = new Size(348, 87);
			this.pnlReason.TabIndex = 20;
			// 
			// msLabel1
			// 
			this.msLabel1.AutoSize = true;
			this.msLabel1.Location = new Point(0, 25);
			this.msLabel1.Name = "msLabel1";
			this.localizer.SetPropertyName(this.msLabel1, "");
			this.localizer.SetResourceName(this.msLabel1, "Reason");
			this.msLabel1.Size = new Size(59, 13);
			this.msLabel1.TabIndex = 12;
			// 
			// edtReason
			// 
			this.edtReason.AcceptsReturn = true;
			this.edtReason.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.edtReason.Location = new Point(87, 25);
			this.edtReason.Multiline = true;
			this.edtReason.Name = "edtReason";
			this.localizer.SetPropertyName(this.edtReason, "");
			this.localizer.SetResourceName(this.edtReason, "");
			this.edtReason.Size = new Size(258, 53);
			this.edtReason.TabIndex = 0;
			this.edtReason.TextChanged += new EventHandler(this.edtReason_TextChanged);
			// 
			// glReasonCaption
			// 
			this.glReasonCaption.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.glReasonCaption.Location = new Point(-1, 0);
			this.glReasonCaption.Name = "glReasonCaption";
			this.localizer.SetPropertyName(this.glReasonCaption, "");
			this.localizer.SetResourceName(this.glReasonCaption, "ReasonCaption");
			this.glReasonCaption.Size = new Size(345, 23);
			this.glReasonCaption.TabIndex = 23;
			// 
			// lblReason
			// 
			this.lblReason.AutoSize = true;
			this.lblReason.Location = new Point(1, 3);
			this.lblReason.Name = "lblReason";
			this.localizer.SetPropertyName(this.lblReason, "");
			this.localizer.SetResourceName(this.lblReason, "");
			this.lblReason.Size = new Size(0, 13);
			this.lblReason.TabIndex = 11;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "EnterReasonDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// EnterReasonDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(439, 167);
			this.Controls.Add(this.pnlReason);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblText);
			this.Controls.Add(this.pbIcon);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnterReasonDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			((ISupportInitialize)this.pbIcon).EndInit();
			this.pnlReason.ResumeLayout(false);
			this.pnlReason.PerformLayout();
			((ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
