/*
 * Binds one path text box to an MboxImportProfile and suggests a profile name from that path.
 * ReadFromProfile fills the box, WriteToProfile stores the normalized text back and flags the box,
 * and DoFinalCheck runs the path check on demand. Every change to the text, whether typed, browsed
 * or loaded, goes through edtDirectory_TextChanged, which rebuilds the suggested name.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.IO;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	[HelpTopic("arch_filesystem")]
	public class MboxImportProfileEditor : ProfileEditorBase, IFinalCheck
	{
		private System.ComponentModel.IContainer components;
		private RalviRio.Controls.MSTextBox edtPath;
		private RalviRio.Controls.MSLabel lblPath;
		private RalviRio.Controls.MSButton btnBrowse;
		private ResourceLocalizer localizer;

		public MboxImportProfileEditor()
		{
			this.InitializeComponent();

			this.localizer.Execute(this.GetType().Assembly);
			BrowserLauncher.AutoCompleteFiles(this.edtPath);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);

			MboxImportProfile fileProfile = (MboxImportProfile)profile;
			this.edtPath.Text = fileProfile.Path;

			// Called directly so the suggested name is rebuilt after loading, even if assigning
			// the same Text raised no TextChanged event.
			this.edtDirectory_TextChanged(this.edtPath, EventArgs.Empty);
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);

			MboxImportProfile fileProfile = (MboxImportProfile)profile;
			fileProfile.Path = NormStr(this.edtPath.Text);

			// The box is marked valid only when the normalized path is non-null.
			this.Validate(fileProfile.Path != null, this.edtPath);
		}

		public bool DoFinalCheck()
		{
			return ShowInvalidPathInputReaction(this.edtPath);
		}

		#region Events
		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.edtPath.Text = dialog.FileName;
				}
			}
		}

		/// <summary>
		/// Builds the suggested name as the connector display name plus the file name: for example,
		/// a path ending in "inbox.mbox" yields "&lt;display name&gt; inbox.mbox". If
		/// SafeGetFileName returns null, the whole normalized path is used instead. An empty result
		/// counts as no name, so only the display name is suggested.
		/// </summary>
		private void edtDirectory_TextChanged(object sender, EventArgs e)
		{
			string path = NormStr(this.edtPath.Text);
			string fileName = PathHelper.SafeGetFileName(path);
			if (fileName == null)
			{
				fileName = path;
			}
			if (fileName == string.Empty)
			{
				fileName = null;
			}

			string name = new MboxConnector().GetDisplayName();
			if (fileName != null)
			{
				name = name + " " + fileName;
			}
			SuggestProfileName(name);
		}

		private void edtPath_KeyPress(object sender, KeyPressEventArgs e)
		{
			ProfileEditorBase.CheckValidInputChar(e);
		}
		#endregion
		#region Designer-generated code
		#region Initialization and Disposal

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.edtPath = new RalviRio.Controls.MSTextBox();
			this.lblPath = new RalviRio.Controls.MSLabel();
			this.btnBrowse = new RalviRio.Controls.MSButton();
			this.localizer = new ResourceLocalizer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// edtPath
			// 
			this.edtPath.Location = new System.Drawing.Point(85, 2);
			this.edtPath.Name = "edtPath";
			this.localizer.SetPropertyName(this.edtPath, "");
			this.localizer.SetResourceName(this.edtPath, "");
			this.edtPath.Size = new System.Drawing.Size(194, 21);
			this.edtPath.TabIndex = 0;
			this.edtPath.TextChanged += new System.EventHandler(this.edtDirectory_TextChanged);
			this.edtPath.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtPath_KeyPress);
			// 
			// lblPath
			// 
			this.lblPath.AutoSize = true;
			this.lblPath.Location = new System.Drawing.Point(0, 5);
			this.lblPath.Name = "lblPath";
			this.localizer.SetPropertyName(this.lblPath, "");
			this.localizer.SetResourceName(this.lblPath, "Path");
			this.lblPath.Size = new System.Drawing.Size(45, 13);
			this.lblPath.TabIndex = 43;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(285, 0);
			this.btnBrowse.Name = "btnBrowse";
			this.localizer.SetPropertyName(this.btnBrowse, "");
			this.localizer.SetResourceName(this.btnBrowse, "Browse");
			this.btnBrowse.Size = new System.Drawing.Size(92, 23);
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "MboxImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// MboxImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.edtPath);
			this.Controls.Add(this.lblPath);
			this.Name = "MboxImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 32);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
}
