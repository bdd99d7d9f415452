
namespace RalviRio.Client.Profiles
{
	partial class EmailGeneratorImportProfileEditor
	{
		/// <summary> 
		/// Erforderliche Designervariable.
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
			this.edtUrl = new RalviRio.Controls.MSTextBox();
			this.lblUrl = new RalviRio.Controls.MSLabel();
			this.edtFolderCountLevel1 = new RalviRio.Controls.MSTextBox();
			this.lblFolderCountLevel1 = new RalviRio.Controls.MSLabel();
			this.edtFolderCountLevel2 = new RalviRio.Controls.MSTextBox();
			this.lblFolderCountLevel2 = new RalviRio.Controls.MSLabel();
			this.edtFolderCountLevel3 = new RalviRio.Controls.MSTextBox();
			this.lblFolderCountLevel3 = new RalviRio.Controls.MSLabel();
			this.SuspendLayout();
			// 
			// edtUrl
			// 
			this.edtUrl.Location = new System.Drawing.Point(85, 0);
			this.edtUrl.Name = "edtUrl";
			this.edtUrl.Size = new System.Drawing.Size(206, 21);
			this.edtUrl.TabIndex = 0;
			// 
			// lblUrl
			//
			this.lblUrl.AutoSize = true;
			this.lblUrl.Location = new System.Drawing.Point(0, 3);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size(82, 13);
			this.lblUrl.TabIndex = 35;
			this.lblUrl.Text = "Generator URL:";
			// 
			// edtFolderCountLevel1
			// 
			this.edtFolderCountLevel1.Location = new System.Drawing.Point(85, 27);
			this.edtFolderCountLevel1.Name = "edtFolderCountLevel1";
			this.edtFolderCountLevel1.Size = new System.Drawing.Size(50, 21);
			this.edtFolderCountLevel1.TabIndex = 2;
			// 
			// lblFolderCountLevel1
			// 
			this.lblFolderCountLevel1.AutoSize = true;
			this.lblFolderCountLevel1.Location = new System.Drawing.Point(0, 30);
			this.lblFolderCountLevel1.Name = "lblFolderCountLevel1";
			this.lblFolderCountLevel1.Size = new System.Drawing.Size(83, 13);
			this.lblFolderCountLevel1.TabIndex = 38;
			this.lblFolderCountLevel1.Text = "Level 1 Folders:";
			// 
			// edtFolderCountLevel2
			// 
			this.edtFolderCountLevel2.Location = new System.Drawing.Point(85, 54);
			this.edtFolderCountLevel2.Name = "edtFolderCountLevel2";
			this.edtFolderCountLevel2.Size = new System.Drawing.Size(50, 21);
			this.edtFolderCountLevel2.TabIndex = 2;
			// 
			// lblFolderCountLevel2
			// 
			this.lblFolderCountLevel2.AutoSize = true;
			this.lblFolderCountLevel2.Location = new System.Drawing.Point(0, 57);
			this.lblFolderCountLevel2.Name = "lblFolderCountLevel2";
			this.lblFolderCountLevel2.Size = new System.Drawing.Size(83, 13);
			this.lblFolderCountLevel2.TabIndex = 40;
			this.lblFolderCountLevel2.Text = "Level 2 Folders:";
			// 
			// edtFolderCountLevel3
			// 
			this.edtFolderCountLevel3.Location = new System.Drawing.Point(85, 81);
			this.edtFolderCountLevel3.Name = "edtFolderCountLevel3";
			this.edtFolderCountLevel3.Size = new System.Drawing.Size(50, 21);
			this.edtFolderCountLevel3.TabIndex = 3;
			// 
			// lblFolderCountLevel3
			// 
			this.lblFolderCountLevel3.AutoSize = true;
			this.lblFolderCountLevel3.Location = new System.Drawing.Point(0, 84);
			this.lblFolderCountLevel3.Name = "lblFolderCountLevel3";
			this.lblFolderCountLevel3.Size = new System.Drawing.Size(83, 13);
			this.lblFolderCountLevel3.TabIndex = 42;
			this.lblFolderCountLevel3.Text = "Level 3 Folders:";

			// 
			// EmailGeneratorImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.edtFolderCountLevel3);
			this.Controls.Add(this.lblFolderCountLevel3);
			this.Controls.Add(this.edtFolderCountLevel2);
			this.Controls.Add(this.lblFolderCountLevel2);
			this.Controls.Add(this.edtFolderCountLevel1);
			this.Controls.Add(this.lblFolderCountLevel1);
			this.Controls.Add(this.edtUrl);
			this.Controls.Add(this.lblUrl);
			this.Name = "EmailGeneratorImportProfileEditor";
			this.Size = new System.Drawing.Size(380, 106);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private RalviRio.Controls.MSTextBox edtUrl;
		private RalviRio.Controls.MSLabel lblUrl;
		private RalviRio.Controls.MSTextBox edtFolderCountLevel1;
		private RalviRio.Controls.MSLabel lblFolderCountLevel1;
		private RalviRio.Controls.MSTextBox edtFolderCountLevel2;
		private RalviRio.Controls.MSLabel lblFolderCountLevel2;
		private RalviRio.Controls.MSTextBox edtFolderCountLevel3;
		private RalviRio.Controls.MSLabel lblFolderCountLevel3;
	}
}
