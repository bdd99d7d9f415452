using System;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;
using RalviRio.Common;
using RalviRio.Controls;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
	public partial class PageManagementShell
		: MSUserControl, IPage2
	{
		public PageManagementShell()
		{
			InitializeComponent();
		}

		#region IPage2

		PageOptions IPage2.Options
		{
			get
			{
				return PageOptions.Recyclable;
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnCancel = new System.Windows.Forms.Button();
			this.console = new RalviRio.Controls.ConsoleControl();
			new LocalizedComponent(this.components);
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Font = new System.Drawing.Font("Lucida Console", 8.25F);
			this.btnCancel.Location = new System.Drawing.Point(550, 312);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.TabStop = false;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Visible = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// console
			// 
			this.console.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(20)))));
			this.console.Dock = System.Windows.Forms.DockStyle.Fill;
			this.console.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.console.ForeColor = System.Drawing.Color.LightSteelBlue;
			this.console.Location = new System.Drawing.Point(0, 0);
			this.console.Name = "console";
			this.console.Prompt = "> ";
			this.console.ShellTextBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(27)))), ((int)(((byte)(88)))));
			this.console.ShellTextFont = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.console.ShellTextForeColor = System.Drawing.Color.White;
			this.console.Size = new System.Drawing.Size(650, 343);
			this.console.TabIndex = 2;
			this.console.CommandEntered += new ButtonEventHandler(this.console_CommandEntered);
			// 
			// PageManagementShell
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.Black;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.console);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageManagementShell";
			this.Size = new System.Drawing.Size(650, 343);
			this.ResumeLayout(false);

		}

		#region Event members

		private void btnCancel_Click(object sender, EventArgs e)
		{
			ClientContext.Current.Intf.TerminalCancelAsync(this.activeTerminalID);
		}

		#endregion

		#region Control members

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private RalviRio.Controls.ConsoleControl console;
		#endregion
	}
}
