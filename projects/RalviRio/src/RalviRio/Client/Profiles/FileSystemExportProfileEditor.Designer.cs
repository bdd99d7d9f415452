using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	partial class FileSystemExportProfileEditor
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

		#region Windows Form Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			edtTargetDirectory = new MSTextBox();
			lblDirectory = new MSLabel();
			btnBrowse = new MSButton();
			localizer = new ResourceLocalizer(components);
			chkSynchronize = new MSCheckBox();
			chkSignedExport = new MSCheckBox();
			chkRetainFolder = new MSCheckBox();
			((ISupportInitialize) (localizer)).BeginInit();
			SuspendLayout();
			//
			// edtTargetDirectory
			//
			edtTargetDirectory.Location = new Point(85, 1);
			edtTargetDirectory.Name = "edtTargetDirectory";
			localizer.SetPropertyName(edtTargetDirectory, "");
			localizer.SetResourceName(edtTargetDirectory, "");
			edtTargetDirectory.Size = new Size(194, 21);
			edtTargetDirectory.TabIndex = 1;
			edtTargetDirectory.TextChanged += new EventHandler(this.edtDirectory_TextChanged);
			edtTargetDirectory.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtTargetDirectory_KeyPress);
			//
			// lblDirectory
			//
			lblDirectory.AutoSize = true;
			lblDirectory.Location = new Point(0, 4);
			lblDirectory.Name = "lblDirectory";
			localizer.SetPropertyName(lblDirectory, "");
			localizer.SetResourceName(lblDirectory, "TargetFolder");
			lblDirectory.Size = new Size(76, 13);
			lblDirectory.TabIndex = 0;
			//
			// btnBrowse
			//
			btnBrowse.Location = new Point(285, 0);
			btnBrowse.Name = "btnBrowse";
			localizer.SetPropertyName(btnBrowse, "");
			localizer.SetResourceName(btnBrowse, "Browse");
			btnBrowse.Size = new Size(92, 23);
			btnBrowse.TabIndex = 2;
			btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
			//
			// localizer
			//
			localizer.ResourcePrefix = "FileSystemExportProfileEditor_";
			localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			//
			// chkSynchronize
			//
			chkSynchronize.AutoSize = true;
			chkSynchronize.Location = new Point(85, 62);
			chkSynchronize.Name = "chkSynchronize";
			localizer.SetPropertyName(chkSynchronize, "");
			localizer.SetResourceName(chkSynchronize, "Synchronize");
			chkSynchronize.Size = new Size(148, 25);
			chkSynchronize.TabIndex = 4;
			chkSynchronize.CheckedChanged += new System.EventHandler(this.chkSynchronize_CheckedChanged);
			//
			// chkSignedExport
			//
			chkSignedExport.AutoSize = true;
			chkSignedExport.Location = new Point(85, 89);
			chkSignedExport.Name = "chkSignedExport";
			localizer.SetPropertyName(chkSignedExport, "");
			localizer.SetResourceName(chkSignedExport, "SignedExport");
			chkSignedExport.Size = new Size(157, 25);
			chkSignedExport.TabIndex = 5;
			chkSignedExport.CheckedChanged += new System.EventHandler(this.chkSignedExport_CheckedChanged);
			//
			// chkRetainFolder
			//
			chkRetainFolder.AutoSize = true;
			chkRetainFolder.Location = new Point(85, 35);
			chkRetainFolder.Name = "chkRetainFolder";
			localizer.SetPropertyName(chkRetainFolder, "");
			localizer.SetResourceName(chkRetainFolder, "RetainFolder");
			chkRetainFolder.Size = new Size(160, 25);
			chkRetainFolder.TabIndex = 3;
			//
			// FileSystemExportProfileEditor
			//
			AutoScaleDimensions = new SizeF(96F, 96F);
			AutoScaleMode = AutoScaleMode.Dpi;
			Controls.Add(chkRetainFolder);
			Controls.Add(chkSignedExport);
			Controls.Add(chkSynchronize);
			Controls.Add(this.btnBrowse);
			Controls.Add(edtTargetDirectory);
			Controls.Add(lblDirectory);
			Name = "FileSystemExportProfileEditor";
			localizer.SetPropertyName(this, "");
			localizer.SetResourceName(this, "");
			Size = new Size(380, 115);
			((ISupportInitialize) (localizer)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		private MSTextBox edtTargetDirectory;
		private MSLabel lblDirectory;
		private MSButton btnBrowse;
		private ResourceLocalizer localizer;
		private MSCheckBox chkSynchronize;
		private MSCheckBox chkRetainFolder;
		private MSCheckBox chkSignedExport;
	}
}
