/*
 * Edits the settings of a proxy import profile: a server directory plus two delete options.
 * ReadFromProfile fills the controls, and WriteToProfile copies them back and validates the
 * directory. The updating flag is shared with the checkbox handler so that loading a profile does
 * not raise the delete warning. DoFinalCheck runs the base class's path check on the directory
 * box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Common.Dialogs;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles;

[HelpTopic("arch_inout")]
public class ProxyImportProfileEditor : ProfileEditorBase, IFinalCheck
{
	/// <summary>
	/// Set while ReadFromProfile assigns values, so checkbox change events coming from code rather
	/// than the user are ignored.
	/// </summary>
	private bool updating;

	private IContainer components;

	private MSTextBox edtDirectory;

	private MSLabel lblDirectory;

	private MSButton btnBrowse;

	private MSCheckBox chkDeleteAfterImport;

	private ResourceLocalizer localizer;

	private MSCheckBox chkDeleteUnmappable;

	private MSLabel lblDelete;

	public ProxyImportProfileEditor()
	{
		InitializeComponent();
		localizer.Execute(GetType().Assembly);
	}

	public override void ReadFromProfile(Profile2 profile)
	{
		base.ReadFromProfile(profile);
		updating = true;
		// The finally block clears updating even if the cast to ProxyImportProfile throws.
		try {
			ProxyImportProfile proxyImportProfile = (ProxyImportProfile)profile;
			edtDirectory.Text = proxyImportProfile.Directory;
			chkDeleteAfterImport.Checked = proxyImportProfile.DeleteAfterImport;
			// The Unmappable setting is stored as the string "delete" when on, and as null when
			// off.
			chkDeleteUnmappable.Checked = proxyImportProfile.Unmappable == "delete";
		}
		finally {
			updating = false;
		}
		SuggestProfileName(new ProxyConnector().GetDisplayName());
	}

	public override void WriteToProfile(Profile2 profile)
	{
		base.WriteToProfile(profile);
		ProxyImportProfile proxyImportProfile = (ProxyImportProfile)profile;
		proxyImportProfile.Directory = NormStr(edtDirectory.Text);
		proxyImportProfile.DeleteAfterImport = chkDeleteAfterImport.Checked;
		proxyImportProfile.Unmappable = (chkDeleteUnmappable.Checked ? "delete" : null);
		// Passes whether the normalized directory is non-null, with the directory box as the
		// control tied to that check.
		Validate(proxyImportProfile.Directory != null, new Control[1] { edtDirectory });
	}

	public bool DoFinalCheck()
	{
		return ShowInvalidPathInputReaction(edtDirectory);
	}

	private void btnBrowse_Click(object sender, EventArgs e)
	{
		// A null result leaves the current text unchanged.
		string preselectedFolderName = ServerFolderBrowserDialog.ShowDialog(this, StringResources.ProxyBrowse, false, edtDirectory.TextNormalized);
		if (preselectedFolderName != null) {
			edtDirectory.Text = preselectedFolderName;
		}
	}

	/// <summary>
	/// Serves both delete checkboxes, and warns only when the user checks one, not when unchecking
	/// it.
	/// </summary>
	private void chkDeleteXXX_CheckedChanged(object sender, EventArgs e)
	{
		if (!updating && ((CheckBox)sender).Checked) {
			MessageDisplay.Warning(this, StringResources.ProxyDeleteCheckedWarning);
		}
	}

	private void edtDirectory_KeyPress(object sender, KeyPressEventArgs e)
	{
		ProfileEditorBase.CheckValidInputChar(e);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.edtDirectory = new RalviRio.Controls.MSTextBox();
		this.lblDirectory = new RalviRio.Controls.MSLabel();
		this.btnBrowse = new RalviRio.Controls.MSButton();
		this.chkDeleteAfterImport = new RalviRio.Controls.MSCheckBox();
		this.localizer = new ResourceLocalizer(this.components);
		this.chkDeleteUnmappable = new RalviRio.Controls.MSCheckBox();
		this.lblDelete = new RalviRio.Controls.MSLabel();
		((System.ComponentModel.ISupportInitialize)this.localizer).BeginInit();
		base.SuspendLayout();
		this.edtDirectory.Location = new System.Drawing.Point(85, 1);
		this.edtDirectory.Name = "edtDirectory";
		this.localizer.SetPropertyName(this.edtDirectory, "");
		this.localizer.SetResourceName(this.edtDirectory, "");
		this.edtDirectory.Size = new System.Drawing.Size(194, 21);
		this.edtDirectory.TabIndex = 0;
		this.edtDirectory.KeyPress += new System.Windows.Forms.KeyPressEventHandler(edtDirectory_KeyPress);
		this.lblDirectory.AutoSize = true;
		this.lblDirectory.Location = new System.Drawing.Point(0, 4);
		this.lblDirectory.Name = "lblDirectory";
		this.localizer.SetPropertyName(this.lblDirectory, "");
		this.localizer.SetResourceName(this.lblDirectory, "Directory");
		this.lblDirectory.Size = new System.Drawing.Size(67, 13);
		this.lblDirectory.TabIndex = 43;
		this.btnBrowse.Location = new System.Drawing.Point(285, 0);
		this.btnBrowse.Name = "btnBrowse";
		this.localizer.SetPropertyName(this.btnBrowse, "");
		this.localizer.SetResourceName(this.btnBrowse, "Browse");
		this.btnBrowse.Size = new System.Drawing.Size(92, 23);
		this.btnBrowse.TabIndex = 1;
		this.btnBrowse.Click += new System.EventHandler(btnBrowse_Click);
		this.chkDeleteAfterImport.AutoSize = true;
		this.chkDeleteAfterImport.Location = new System.Drawing.Point(32, 54);
		this.chkDeleteAfterImport.Name = "chkDeleteAfterImport";
		this.localizer.SetPropertyName(this.chkDeleteAfterImport, "");
		this.localizer.SetResourceName(this.chkDeleteAfterImport, "DeleteAfterImport");
		this.chkDeleteAfterImport.Size = new System.Drawing.Size(130, 17);
		this.chkDeleteAfterImport.TabIndex = 2;
		this.chkDeleteAfterImport.CheckedChanged += new System.EventHandler(chkDeleteXXX_CheckedChanged);
		this.localizer.ResourcePrefix = "ProxyImportProfileEditor_";
		this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
		this.chkDeleteUnmappable.AutoSize = true;
		this.chkDeleteUnmappable.Cursor = System.Windows.Forms.Cursors.Default;
		this.chkDeleteUnmappable.Location = new System.Drawing.Point(32, 74);
		this.chkDeleteUnmappable.Name = "chkDeleteUnmappable";
		this.localizer.SetPropertyName(this.chkDeleteUnmappable, "");
		this.localizer.SetResourceName(this.chkDeleteUnmappable, "DeleteUnmappable");
		this.chkDeleteUnmappable.Size = new System.Drawing.Size(132, 17);
		this.chkDeleteUnmappable.TabIndex = 3;
		this.chkDeleteUnmappable.CheckedChanged += new System.EventHandler(chkDeleteXXX_CheckedChanged);
		this.lblDelete.AutoSize = true;
		this.lblDelete.Location = new System.Drawing.Point(0, 34);
		this.lblDelete.Name = "lblDelete";
		this.localizer.SetPropertyName(this.lblDelete, "");
		this.localizer.SetResourceName(this.lblDelete, "Delete");
		this.lblDelete.Size = new System.Drawing.Size(54, 13);
		this.lblDelete.TabIndex = 45;
		base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		base.Controls.Add(this.lblDelete);
		base.Controls.Add(this.chkDeleteUnmappable);
		base.Controls.Add(this.chkDeleteAfterImport);
		base.Controls.Add(this.btnBrowse);
		base.Controls.Add(this.edtDirectory);
		base.Controls.Add(this.lblDirectory);
		base.Name = "ProxyImportProfileEditor";
		this.localizer.SetPropertyName(this, "");
		this.localizer.SetResourceName(this, "");
		base.Size = new System.Drawing.Size(380, 104);
		((System.ComponentModel.ISupportInitialize)this.localizer).EndInit();
		base.ResumeLayout(false);
		base.PerformLayout();
	}
}
