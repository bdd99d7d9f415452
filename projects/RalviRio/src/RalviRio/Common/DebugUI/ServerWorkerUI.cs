/*
 * Debug window that polls the list of server workers every 500 ms through a timer and shows one
 * grid row per worker. For the selected row it shows that worker's full JSON in a read-only text
 * box. Each tick replaces the cached array and rebuilds the grid, using each worker's array index
 * as its row key, and UpdateDetails uses that key to find the worker again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Common.DebugUI
{
	internal sealed class ServerWorkerUI : MSForm
	{
		private System.ComponentModel.IContainer components;

		public ServerWorkerUI()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs before any timer tick has filled the cached array.
			UpdateDetails();
		}

		private void ServerWorkerUI_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Closing the form disposes it, so a closed instance cannot be shown again.
			Dispose();
		}

		private void grid_SelectedKeyChanged(object sender, EventArgs e)
		{
			UpdateDetails();
		}

		private void btnRefresh_Click(object sender, EventArgs e)
		{
			// Only re-renders the details from the last fetched array; new data arrives only on a
			// timer tick.
			UpdateDetails();
		}

		/// <summary>
		/// Snapshot from the latest tick. Row keys are indexes into this array, so key 2 shows
		/// _list[2].
		/// </summary>
		private ServerWorker[] _list = new ServerWorker[0];

		private void UpdateDetails()
		{
			object key = grid.SelectedKey;
		    // Any key that is not an int, such as when nothing is selected, clears the details
		    // box.
		    if (key is int)
			{
				int index = (int)key;
				edtDetails.Text = JsonSerializer2.ToString(_list[index]);
			}
			else
				edtDetails.Text = null;
		}

		#region Windows Form Designer Code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.grid = new RalviRio.Controls.SimpleDataGrid();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.edtDetails = new RalviRio.Controls.MSTextBox();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.btnRefresh = new RalviRio.Controls.MSButton();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// grid
			// 
			this.grid.ColumnTextAligns = null;
			this.grid.ColumnWidths = "100;100;100;75;125;150;75";
			this.grid.Dock = System.Windows.Forms.DockStyle.Top;
			this.grid.Location = new System.Drawing.Point(8, 8);
			this.grid.Name = "grid";
			this.grid.Size = new System.Drawing.Size(768, 230);
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 0;
			this.grid.Text = "User Name|Machine Name|Status Type|Title|Status Text|Progress %";
			this.grid.SelectedKeyChanged += new System.EventHandler(this.grid_SelectedKeyChanged);
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(8, 238);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(768, 6);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnRefresh);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(8, 522);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(768, 31);
			this.panel1.TabIndex = 2;
			// 
			// edtDetails
			// 
			this.edtDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.edtDetails.HideSelection = false;
			this.edtDetails.Location = new System.Drawing.Point(8, 244);
			this.edtDetails.Multiline = true;
			this.edtDetails.Name = "edtDetails";
			this.edtDetails.ReadOnly = true;
			this.edtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.edtDetails.Size = new System.Drawing.Size(768, 278);
			this.edtDetails.TabIndex = 1;
			this.edtDetails.TabStop = false;
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 500;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = global::RalviRio.Resources.Icons.Refresh16;
			this.btnRefresh.Location = new System.Drawing.Point(738, 6);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(30, 25);
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// ServerWorkerUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(784, 561);
			this.Controls.Add(this.edtDetails);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.grid);
			this.MinimizeBox = false;
			this.Name = "ServerWorkerUI";
			this.Padding = new System.Windows.Forms.Padding(8);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ServerWorkerUI";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ServerWorkerUI_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		private void timer_Tick(object sender, EventArgs e)
		{
			_list = ClientContext.Current.Intf.ServerWorkerList();
			// Rows are rebuilt from scratch on every tick.
			grid.Rows.Clear();
			int i = -1;
			foreach (ServerWorker info in _list)
			{
				i++;
				// The first argument, i, is the row key that UpdateDetails reads back as an index
				// into _list.
				grid.Rows.Add(i, -1, -1,
					new string[]
						{
							info.UserName,
							info.MachineName,
							EnumLabels.ToName<CompletionState>(info.StatusType),
							info.Title,
							info.StatusText,
							info.ProgressPercentage.ToString()
						});
			}
			grid.Populate();
		}

		private SimpleDataGrid grid;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel1;
		private MSButton btnRefresh;
		private MSTextBox edtDetails;
		private System.Windows.Forms.Timer timer;
	}
}
