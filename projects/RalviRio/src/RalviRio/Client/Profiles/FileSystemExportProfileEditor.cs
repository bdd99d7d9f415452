/*
 * A user control that edits a file-system export profile: target folder, folder structure,
 * synchronize and signed export. The Synchronize box is stored inverted as CopyAlways, and it and
 * the signed-export box exclude each other. Each change to the folder text proposes a profile
 * name.
 */
using System;
using System.Windows.Forms;

using RalviRio;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public partial class FileSystemExportProfileEditor : ProfileEditorBase, IFinalCheck
	{
		public FileSystemExportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			BrowserLauncher.AutoCompleteDirectories(edtTargetDirectory);
		}

		// Read from profile object to UI
		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			FileSystemExportProfile fsep = (FileSystemExportProfile) profile;
			edtTargetDirectory.Text = fsep.TargetDirectory;
			chkSynchronize.Checked = (!fsep.CopyAlways);
			chkSignedExport.Checked = fsep.SignedExport;
			chkRetainFolder.Checked = fsep.RetainFolderStructure;
			// The handler is called directly, so a name is proposed even when the loaded text does
			// not change the box and no event fires.
			edtDirectory_TextChanged(edtTargetDirectory, EventArgs.Empty);
		}

		// Write from UI to profile object
		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			FileSystemExportProfile fsep = (FileSystemExportProfile) profile;
			fsep.TargetDirectory = NormStr(edtTargetDirectory.Text);
			fsep.CopyAlways = (!chkSynchronize.Checked);
			fsep.SignedExport = chkSignedExport.Checked;
			fsep.RetainFolderStructure = chkRetainFolder.Checked;
			Validate(fsep.TargetDirectory != null, edtTargetDirectory);
		}

		public bool DoFinalCheck()
		{
			return ShowInvalidPathInputReaction(edtTargetDirectory);
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
					edtTargetDirectory.Text = dlg.SelectedPath;
			}
		}

		private void edtDirectory_TextChanged(object sender, EventArgs e)
		{
			// suggest profile name - radically simplistic...
			string folder = NormStr(edtTargetDirectory.Text);
			// If SafeGetFileName gives null, the whole folder text is used; an empty result leaves
			// only the connector's display name.
			string suggest = PathHelper.SafeGetFileName(folder);
			if (suggest == null)
				suggest = folder;
			if (suggest == String.Empty)
				suggest = null;
			string profName = new FileSystemConnector().GetDisplayName();
			if (suggest != null)
				profName = profName + " " + suggest;
			SuggestProfileName(profName);
		}

		private void chkSynchronize_CheckedChanged(object sender, EventArgs e)
		{
			// Checking Synchronize clears and disables signed export. Clearing it runs that box's
			// handler, which re-enables Synchronize.
			if (chkSynchronize.Checked)
			{
				chkSignedExport.Checked = false;
				chkSignedExport.Enabled = false;
			}
			else
			{
				chkSignedExport.Enabled = true;
			}
		}

		private void chkSignedExport_CheckedChanged(object sender, EventArgs e)
		{
			if (chkSignedExport.Checked)
			{
				chkSynchronize.Checked = false;
				chkSynchronize.Enabled = false;
			}
			else
			{
				chkSynchronize.Enabled = true;
			}
		}

		private void edtTargetDirectory_KeyPress(object sender, KeyPressEventArgs e)
		{
			CheckValidInputChar(e);
		}
	}
}
