using System;

namespace RalviRio.Common.Modules
{
	partial class MessageExplorerListBox
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlSort = new System.Windows.Forms.Panel();
			this.btnSortCriteria = new System.Windows.Forms.Button();
			this.btnSortDirection = new System.Windows.Forms.Button();
			this.ribbonBottomDropShadow = new RalviRio.Controls.RibbonBottomDropShadow();
			this.listBox = new RalviRio.Common.Modules.MessageExplorerListBoxInternal();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.universal1 = new System.Windows.Forms.ToolStripMenuItem();
			this.universal2 = new System.Windows.Forms.ToolStripMenuItem();
			this.universal3 = new System.Windows.Forms.ToolStripMenuItem();
			this.pnlSort.SuspendLayout();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlSort
			// 
			this.pnlSort.BackColor = System.Drawing.Color.FromArgb(112, 120, 133);
			this.pnlSort.Controls.Add(this.btnSortCriteria);
			this.pnlSort.Controls.Add(this.btnSortDirection);
			this.pnlSort.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSort.Location = new System.Drawing.Point(0, 0);
			this.pnlSort.Name = "pnlSort";
			this.pnlSort.Size = new System.Drawing.Size(260, 21);
			this.pnlSort.TabIndex = 26;
			// 
			// btnSortCriteria
			// 
			this.btnSortCriteria.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSortCriteria.BackColor = System.Drawing.SystemColors.Control;
			this.btnSortCriteria.FlatAppearance.BorderSize = 0;
			this.btnSortCriteria.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSortCriteria.ForeColor = System.Drawing.Color.Black;
			this.btnSortCriteria.Location = new System.Drawing.Point(0, 0);
			this.btnSortCriteria.Name = "btnSortCriteria";
			this.btnSortCriteria.Size = new System.Drawing.Size(179, 21);
			this.btnSortCriteria.TabIndex = 1;
			this.btnSortCriteria.TabStop = false;
			this.btnSortCriteria.Text = "[Criteria]";
			this.btnSortCriteria.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSortCriteria.UseVisualStyleBackColor = false;
			this.btnSortCriteria.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnSortCriteria_MouseDown);
			// 
			// btnSortDirection
			// 
			this.btnSortDirection.BackColor = System.Drawing.SystemColors.Control;
			this.btnSortDirection.Dock = System.Windows.Forms.DockStyle.Right;
			this.btnSortDirection.FlatAppearance.BorderSize = 0;
			this.btnSortDirection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSortDirection.ForeColor = System.Drawing.Color.Black;
			this.btnSortDirection.Location = new System.Drawing.Point(180, 0);
			this.btnSortDirection.Name = "btnSortDirection";
			this.btnSortDirection.Size = new System.Drawing.Size(80, 21);
			this.btnSortDirection.TabIndex = 0;
			this.btnSortDirection.TabStop = false;
			this.btnSortDirection.Text = "[Direction]";
			this.btnSortDirection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSortDirection.UseVisualStyleBackColor = false;
			this.btnSortDirection.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnSortDirection_MouseDown);
			// 
			// ribbonBottomDropShadow
			// 
			this.ribbonBottomDropShadow.Dock = System.Windows.Forms.DockStyle.Top;
			this.ribbonBottomDropShadow.Location = new System.Drawing.Point(0, 21);
			this.ribbonBottomDropShadow.Name = "ribbonBottomDropShadow";
			this.ribbonBottomDropShadow.Size = new System.Drawing.Size(260, 5);
			this.ribbonBottomDropShadow.TabIndex = 27;
			this.ribbonBottomDropShadow.Text = "ribbonBottomDropShadow1";
			// 
			// listBox
			// 
			this.listBox.Count = 0;
			this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox.FocusedIndex = -1;
			this.listBox.Location = new System.Drawing.Point(0, 26);
			this.listBox.MultiSelect = true;
			this.listBox.Name = "listBox";
			this.listBox.PrefixOutgoing = null;
			this.listBox.SelectedIndex = -1;
			this.listBox.Size = new System.Drawing.Size(260, 454);
			this.listBox.TabIndex = 28;
			this.listBox.TopIndex = 0;
			this.listBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox_KeyDown);
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.universal1,
            this.universal2,
            this.universal3});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.Size = new System.Drawing.Size(81, 70);
			// 
			// universal1
			// 
			this.universal1.Name = "universal1";
			this.universal1.Size = new System.Drawing.Size(80, 22);
			this.universal1.Text = "1";
			this.universal1.Click += new System.EventHandler(this.universal_Click);
			// 
			// universal2
			// 
			this.universal2.Name = "universal2";
			this.universal2.Size = new System.Drawing.Size(80, 22);
			this.universal2.Text = "2";
			this.universal2.Click += new System.EventHandler(this.universal_Click);
			// 
			// universal3
			// 
			this.universal3.Name = "universal3";
			this.universal3.Size = new System.Drawing.Size(80, 22);
			this.universal3.Text = "3";
			this.universal3.Click += new System.EventHandler(this.universal_Click);
			// 
			// MessageExplorerListBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.listBox);
			this.Controls.Add(this.ribbonBottomDropShadow);
			this.Controls.Add(this.pnlSort);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "MessageExplorerListBox";
			this.Size = new System.Drawing.Size(260, 480);
			this.pnlSort.ResumeLayout(false);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel pnlSort;
		private System.Windows.Forms.Button btnSortCriteria;
		private System.Windows.Forms.Button btnSortDirection;
		private RalviRio.Controls.RibbonBottomDropShadow ribbonBottomDropShadow;
		private RalviRio.Common.Modules.MessageExplorerListBoxInternal listBox;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem universal1;
		private System.Windows.Forms.ToolStripMenuItem universal2;
		private System.Windows.Forms.ToolStripMenuItem universal3;

	}
}
