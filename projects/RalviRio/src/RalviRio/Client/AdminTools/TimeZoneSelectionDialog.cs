/*
 * A modal dialog lets the user pick a time zone from the catalog supplied by the client interface.
 * It shows the current date and time in the selected zone, refreshed every second by the timer.
 * Show seeds the selection from its ref argument and writes the chosen ID back only when the user
 * confirms with OK. The combo box uses each item's ID as its value, so TimeZoneID reads and writes
 * the selection through SelectedValue. In UI self-test mode the constructor stops after
 * localization and leaves the list unbound.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
	public class TimeZoneSelectionDialog : RalviRio.Controls.MSForm
	{
		private System.ComponentModel.IContainer components;
		private FormLocalizer localizer;
		private System.Windows.Forms.ComboBox cmbTimeZone;
		private System.Windows.Forms.Panel pnlButtons;
		private RalviRio.Controls.MSButton btnOk;
		private RalviRio.Controls.MSButton btnCancel;
		private RalviRio.Controls.MSLabel lblSelectedTimeZone;
		private RalviRio.Controls.MSLabel lblThisTZ;
		private System.Windows.Forms.Timer timer;

		/// <summary>
		/// Returns false and leaves timeZoneID unchanged when the dialog closes with anything other
		/// than OK.
		/// </summary>
		public static bool Show(IWin32Window owner, ref string timeZoneID)
		{
			using (var dlg = new TimeZoneSelectionDialog()) {
				// This runs after the constructor, so it replaces the default local or UTC
				// selection.
				dlg.TimeZoneID = timeZoneID;

				if (dlg.ShowDialog(owner) != DialogResult.OK) {
					return false;
				}

				timeZoneID = dlg.TimeZoneID;
				return true;
			}
		}

		#region Constructor

		public TimeZoneSelectionDialog()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);

			if (UiSelfTest.__UISelfTestContext) {
				// UI Self-Test Context, quit here
				return;
			}

			var intf = ClientContext.Current.Intf;
			TimeZoneCatalog timeZoneList = intf.TimeZoneList();
			cmbTimeZone.DataSource = timeZoneList;
			cmbTimeZone.DisplayMember = "DisplayName";
			cmbTimeZone.ValueMember = "ID";
			// The machine's local zone is preferred, then the entry flagged Utc. If neither
			// exists, the combo keeps its default selection.
			TimeZoneItem localTz = timeZoneList.FirstOrDefault(x => x.ID == TimeZoneInfo.Local.Id);
			if (localTz == null) {
				localTz = timeZoneList.FirstOrDefault(x => x.Utc);
			}
			if (localTz != null) {
				cmbTimeZone.SelectedItem = localTz;
			}
			// Fills the label at once instead of waiting for the first timer tick.
			UpdateTime();
		}

		#endregion

		#region Properties

		public string TimeZoneID {
			// Null when nothing is selected.
			get { return cmbTimeZone.SelectedValue as string; }
			set { cmbTimeZone.SelectedValue = value; }
		}

		#endregion

		#region Event Handlers

		private void timer_Tick(object sender, EventArgs e)
		{
			UpdateTime();
		}

		#endregion

		#region Private methods

		private void UpdateTime()
		{
			string id = TimeZoneID;
			TimeZoneInfo tz;
			try {
				// A catalog ID may not exist on this machine, so lookup failures clear the label
				// instead of throwing.
				tz = id == null ? null : TimeZoneInfo.FindSystemTimeZoneById(id);
			} catch (TimeZoneNotFoundException) {
				tz = null;
			} catch (InvalidTimeZoneException) {
				tz = null;
			}
			if (tz == null) {
				lblThisTZ.Text = string.Empty;
				return;
			}
			DateTime now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz);
			lblThisTZ.Text = now.ToShortDateString() + " " + now.ToLongTimeString();
		}

		#endregion

		#region Designer

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new FormLocalizer(this.components);
			this.cmbTimeZone = new System.Windows.Forms.ComboBox();
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnOk = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.lblSelectedTimeZone = new RalviRio.Controls.MSLabel();
			this.lblThisTZ = new RalviRio.Controls.MSLabel();
			this.timer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlButtons.SuspendLayout();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "TimeZoneSelectionDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// cmbTimeZone
			// 
			this.cmbTimeZone.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.cmbTimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbTimeZone.FormattingEnabled = true;
			this.cmbTimeZone.Location = new System.Drawing.Point(16, 15);
			this.cmbTimeZone.Name = "cmbTimeZone";
			this.localizer.SetPropertyName(this.cmbTimeZone, "");
			this.localizer.SetResourceName(this.cmbTimeZone, "");
			this.cmbTimeZone.Size = new System.Drawing.Size(375, 21);
			this.cmbTimeZone.TabIndex = 0;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnOk);
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 81);
			this.pnlButtons.Name = "pnlButtons";
			this.localizer.SetPropertyName(this.pnlButtons, "");
			this.localizer.SetResourceName(this.pnlButtons, "");
			this.pnlButtons.Size = new System.Drawing.Size(403, 45);
			this.pnlButtons.TabIndex = 61;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(225, 10);
			this.btnOk.Name = "btnOk";
			this.localizer.SetPropertyName(this.btnOk, "");
			this.localizer.SetResourceName(this.btnOk, "TimeZoneOK");
			this.btnOk.Size = new System.Drawing.Size(80, 23);
			this.btnOk.TabIndex = 0;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(311, 10);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "TimeZoneCancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 1;
			// 
			// lblSelectedTimeZone
			// 
			this.lblSelectedTimeZone.AutoSize = true;
			this.lblSelectedTimeZone.Location = new System.Drawing.Point(49, 51);
			this.lblSelectedTimeZone.Name = "lblSelectedTimeZone";
			this.localizer.SetPropertyName(this.lblSelectedTimeZone, "");
			this.localizer.SetResourceName(this.lblSelectedTimeZone, "SelectedTimeZone");
			this.lblSelectedTimeZone.Size = new System.Drawing.Size(73, 13);
			this.lblSelectedTimeZone.TabIndex = 62;
			// 
			// lblThisTZ
			// 
			this.lblThisTZ.AutoSize = true;
			this.lblThisTZ.Location = new System.Drawing.Point(225, 51);
			this.lblThisTZ.Name = "lblThisTZ";
			this.localizer.SetPropertyName(this.lblThisTZ, "");
			this.localizer.SetResourceName(this.lblThisTZ, "");
			this.lblThisTZ.Size = new System.Drawing.Size(37, 13);
			this.lblThisTZ.TabIndex = 64;
			this.lblThisTZ.Text = "[Time]";
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 1000;
			this.localizer.SetPropertyName(this.timer, "");
			this.localizer.SetResourceName(this.timer, "");
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// TimeZoneSelectionDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(403, 126);
			this.Controls.Add(this.lblThisTZ);
			this.Controls.Add(this.lblSelectedTimeZone);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.cmbTimeZone);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TimeZoneSelectionDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "TimeZoneDialogHeading");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlButtons.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
