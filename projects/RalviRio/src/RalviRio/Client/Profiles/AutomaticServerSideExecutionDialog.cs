/*
 * Shows a modal dialog that edits the automatic settings of a ServerSideExecution2 and returns a
 * new instance, or null when cancelled. The static ShowDialog copies the template into the
 * controls, calls UpdateUI, and after OK reads the controls back. btnOK_Click closes the dialog
 * only when the pause parses as a non-negative integer, and the result-building code relies on
 * that check. UpdateUI keeps the OK button and both time pickers enabled in step with the inputs.
 */
using System;
using System.Windows.Forms;
using RalviRio.Client.Profiles;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	[HelpTopic("arch_schedule")]
	public class AutomaticServerSideExecutionDialog : MSForm
	{
		private System.ComponentModel.IContainer components;
		private MSButton btnOK;
		private MSButton btnCancel;
		private ResourceLocalizer localizer;
		private MSTextBox edtPauseBetweenExecutions;
		private MSButton btnHelp;
		private MSLabel msLabel1;
		private MSLabel msLabel2;
		private MSLabel msLabel3;
		private MSDateTimePicker dtpMaintenanceWindowsFrom;
		private MSDateTimePicker dtpMaintenanceWindowsTo;
		private MSCheckBox chkMaintenanceWindows;
		private MSLabel lblMaintenanceWindowsAnd;

		public AutomaticServerSideExecutionDialog()
		{
			InitializeComponent();

			localizer.Execute(GetType().Assembly);
		}

		public static ServerSideExecution2 ShowDialog(IWin32Window owner, ServerSideExecution2 template)
		{
			if (template == null)
			{
				throw new ArgumentNullException("template");
			}
			// Only automatic templates are accepted, which matches the result always being built
			// with true as its first argument.
			if (!template.Automatic)
			{
				throw new ArgumentOutOfRangeException("template");
			}

			using (AutomaticServerSideExecutionDialog dialog = new AutomaticServerSideExecutionDialog())
			{
				dialog.dtpMaintenanceWindowsFrom.MakeTimePicker();
				dialog.dtpMaintenanceWindowsTo.MakeTimePicker();

				dialog.edtPauseBetweenExecutions.Text = template.AutomaticPauseBetweenExecutions.ToString();

				dialog.chkMaintenanceWindows.Checked = template.AutomaticMaintenanceWindows != null;
				if (template.AutomaticMaintenanceWindows != null)
				{
					dialog.dtpMaintenanceWindowsFrom.SetTimeOfDay(template.AutomaticMaintenanceWindows.FromIncluding);
					dialog.dtpMaintenanceWindowsTo.SetTimeOfDay(template.AutomaticMaintenanceWindows.ToExcluding);
				}
				else
				{
					// With no window, both pickers start at midnight so that ticking the box later
					// shows a defined time.
					dialog.dtpMaintenanceWindowsFrom.SetTimeOfDay(TimeSpan.Zero);
					dialog.dtpMaintenanceWindowsTo.SetTimeOfDay(TimeSpan.Zero);
				}

				// Setting Checked in code does not raise the Click handler, so the enabled states
				// are brought in line here once every control is filled.
				dialog.UpdateUI();

				if (dialog.ShowDialog(owner) == DialogResult.OK)
				{
					// Reaching OK means btnOK_Click accepted this text, so the parse has a value
					// of zero or more; for example "30" gives 30.
					int pauseBetweenExecutions = TextNormalizer.ToInt32(dialog.edtPauseBetweenExecutions.Text).Value;
					MaintenanceTimeWindow maintenanceWindows;
					if (dialog.chkMaintenanceWindows.Checked)
					{
						maintenanceWindows = new MaintenanceTimeWindow(
							dialog.dtpMaintenanceWindowsFrom.GetTimeOfDay(),
							dialog.dtpMaintenanceWindowsTo.GetTimeOfDay());
					}
					else
					{
						maintenanceWindows = null;
					}
					return new ServerSideExecution2(
						true,
						pauseBetweenExecutions,
						maintenanceWindows);
				}
				else
				{
					return null;
				}
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			int? pauseBetweenExecutions = TextNormalizer.ToInt32(edtPauseBetweenExecutions.Text);
			// Rejects text that does not parse and negative numbers, so "-5" fails and "0" passes.
			if (!ImageListFactory.Validate(
				pauseBetweenExecutions != null && pauseBetweenExecutions.Value >= 0,
				edtPauseBetweenExecutions))
			{
				ImageListFactory.ShowValidationFailed(this);
				// DialogResult stays unset, so the modal dialog remains open for correction.
				return;
			}

			DialogResult = DialogResult.OK;
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpService.ProcessHelpRequest(this);
		}

		private void edtPauseBetweenExecutions_TextChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void chkMaintenanceWindows_Click(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			// This is only a coarse gate on the text; the non-negative range check runs when OK is
			// clicked.
			btnOK.Enabled = edtPauseBetweenExecutions.TextNormalized != null;
			dtpMaintenanceWindowsFrom.Enabled = chkMaintenanceWindows.Checked;
			dtpMaintenanceWindowsTo.Enabled = chkMaintenanceWindows.Checked;
		}

		/// <summary>
		///   Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The container also owns the localizer, which was created with it.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		///   Required method for Designer support - do not modify
		///   the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOK = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.edtPauseBetweenExecutions = new RalviRio.Controls.MSTextBox();
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.msLabel1 = new RalviRio.Controls.MSLabel();
			this.msLabel2 = new RalviRio.Controls.MSLabel();
			this.msLabel3 = new RalviRio.Controls.MSLabel();
			this.dtpMaintenanceWindowsFrom = new RalviRio.Controls.MSDateTimePicker();
			this.dtpMaintenanceWindowsTo = new RalviRio.Controls.MSDateTimePicker();
			this.chkMaintenanceWindows = new RalviRio.Controls.MSCheckBox();
			this.lblMaintenanceWindowsAnd = new RalviRio.Controls.MSLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(122, 156);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, null);
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(203, 156);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, null);
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 5;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "AutomaticServerSideExecutionDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// edtPauseBetweenExecutions
			// 
			this.edtPauseBetweenExecutions.Location = new System.Drawing.Point(190, 81);
			this.edtPauseBetweenExecutions.Name = "edtPauseBetweenExecutions";
			this.localizer.SetPropertyName(this.edtPauseBetweenExecutions, null);
			this.localizer.SetResourceName(this.edtPauseBetweenExecutions, null);
			this.edtPauseBetweenExecutions.Size = new System.Drawing.Size(36, 21);
			this.edtPauseBetweenExecutions.TabIndex = 0;
			this.edtPauseBetweenExecutions.Text = "1";
			this.edtPauseBetweenExecutions.TextChanged += new System.EventHandler(this.edtPauseBetweenExecutions_TextChanged);
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(284, 156);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, null);
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(75, 23);
			this.btnHelp.TabIndex = 6;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// msLabel1
			// 
			this.msLabel1.AutoSize = true;
			this.msLabel1.Location = new System.Drawing.Point(12, 84);
			this.msLabel1.Name = "msLabel1";
			this.localizer.SetPropertyName(this.msLabel1, null);
			this.localizer.SetResourceName(this.msLabel1, "BetweenExecutionsWait");
			this.msLabel1.Size = new System.Drawing.Size(139, 13);
			this.msLabel1.TabIndex = 11;
			// 
			// msLabel2
			// 
			this.msLabel2.AutoSize = true;
			this.msLabel2.Location = new System.Drawing.Point(232, 84);
			this.msLabel2.Name = "msLabel2";
			this.localizer.SetPropertyName(this.msLabel2, null);
			this.localizer.SetResourceName(this.msLabel2, "Seconds");
			this.msLabel2.Size = new System.Drawing.Size(63, 13);
			this.msLabel2.TabIndex = 12;
			// 
			// msLabel3
			// 
			this.msLabel3.Location = new System.Drawing.Point(12, 13);
			this.msLabel3.Name = "msLabel3";
			this.localizer.SetPropertyName(this.msLabel3, null);
			this.localizer.SetResourceName(this.msLabel3, "HelpText");
			this.msLabel3.Size = new System.Drawing.Size(347, 65);
			this.msLabel3.TabIndex = 13;
			// 
			// dtpMaintenanceWindowsFrom
			// 
			this.dtpMaintenanceWindowsFrom.CustomFormat = "h:MM tt";
			this.dtpMaintenanceWindowsFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpMaintenanceWindowsFrom.Location = new System.Drawing.Point(166, 108);
			this.dtpMaintenanceWindowsFrom.Name = "dtpMaintenanceWindowsFrom";
			this.localizer.SetPropertyName(this.dtpMaintenanceWindowsFrom, null);
			this.localizer.SetResourceName(this.dtpMaintenanceWindowsFrom, null);
			this.dtpMaintenanceWindowsFrom.ShowUpDown = true;
			this.dtpMaintenanceWindowsFrom.Size = new System.Drawing.Size(80, 21);
			this.dtpMaintenanceWindowsFrom.TabIndex = 2;
			// 
			// dtpMaintenanceWindowsTo
			// 
			this.dtpMaintenanceWindowsTo.CustomFormat = "h:MM tt";
			this.dtpMaintenanceWindowsTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpMaintenanceWindowsTo.Location = new System.Drawing.Point(279, 108);
			this.dtpMaintenanceWindowsTo.Name = "dtpMaintenanceWindowsTo";
			this.localizer.SetPropertyName(this.dtpMaintenanceWindowsTo, null);
			this.localizer.SetResourceName(this.dtpMaintenanceWindowsTo, null);
			this.dtpMaintenanceWindowsTo.ShowUpDown = true;
			this.dtpMaintenanceWindowsTo.Size = new System.Drawing.Size(80, 21);
			this.dtpMaintenanceWindowsTo.TabIndex = 3;
			// 
			// chkMaintenanceWindows
			// 
			this.chkMaintenanceWindows.AutoSize = true;
			this.chkMaintenanceWindows.Location = new System.Drawing.Point(15, 111);
			this.chkMaintenanceWindows.Name = "chkMaintenanceWindows";
			this.localizer.SetPropertyName(this.chkMaintenanceWindows, null);
			this.localizer.SetResourceName(this.chkMaintenanceWindows, "MaintenanceWindows");
			this.chkMaintenanceWindows.Size = new System.Drawing.Size(146, 17);
			this.chkMaintenanceWindows.TabIndex = 1;
			this.chkMaintenanceWindows.UseVisualStyleBackColor = true;
			this.chkMaintenanceWindows.Click += new System.EventHandler(this.chkMaintenanceWindows_Click);
			// 
			// lblMaintenanceWindowsAnd
			// 
			this.lblMaintenanceWindowsAnd.AutoSize = true;
			this.lblMaintenanceWindowsAnd.Location = new System.Drawing.Point(250, 112);
			this.lblMaintenanceWindowsAnd.Name = "lblMaintenanceWindowsAnd";
			this.localizer.SetPropertyName(this.lblMaintenanceWindowsAnd, null);
			this.localizer.SetResourceName(this.lblMaintenanceWindowsAnd, "MaintenanceWindowsAnd");
			this.lblMaintenanceWindowsAnd.Size = new System.Drawing.Size(146, 13);
			this.lblMaintenanceWindowsAnd.TabIndex = 17;
			// 
			// AutomaticServerSideExecutionDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(371, 191);
			this.Controls.Add(this.dtpMaintenanceWindowsTo);
			this.Controls.Add(this.dtpMaintenanceWindowsFrom);
			this.Controls.Add(this.msLabel3);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.edtPauseBetweenExecutions);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.msLabel2);
			this.Controls.Add(this.lblMaintenanceWindowsAnd);
			this.Controls.Add(this.chkMaintenanceWindows);
			this.Controls.Add(this.msLabel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AutomaticServerSideExecutionDialog";
			this.localizer.SetPropertyName(this, null);
			this.localizer.SetResourceName(this, "Title");
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion
	}
}
