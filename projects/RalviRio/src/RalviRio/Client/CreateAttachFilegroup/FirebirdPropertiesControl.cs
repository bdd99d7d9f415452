/*
 * Wizard page for file groups whose type is "FileSystemInternal", with a name/current control and
 * a synced directories editor. When the page is really shown, UpdateUI fills both controls. Empty
 * stored paths get defaults derived from the dialog's standard path. Name edits go to the dialog
 * and the directories editor, and both child controls raise SettingsChanged. Acceptance needs a
 * name plus the editor's approval. UpdateProperties writes the edited values back to the dialog
 * and the shared properties.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;
using RalviRio.Controls;

namespace RalviRio.Client.CreateAttachFilegroup
{
	public class FirebirdPropertiesControl : CreateAttachFileGroupBaseControl, IFinalCheck
	{
		private IContainer components;

		private ResourceLocalizer localizer;

		private MSLabel lblStorageHelp;

		private FileGroupNameAndCurrentControl fileGroupNameAndCurrentControl;

		private GroupLabel groupLabel1;

		private SyncedDirectoriesEditsControl syncedDirectoriesEdits;

		public FirebirdPropertiesControl(CreateAttachFileGroupDialog dialog, FileGroupProperties properties, CreateAttachFileGroupDialogShowKind showKind)
			: base(dialog, properties, showKind)
		{
			// This must run before localizer.Execute, because InitializeComponent creates the
			// localizer and sets its prefix and source.
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
		}

		public FirebirdPropertiesControl()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
		}

		/// <summary>
		/// Builds the default content path from a base path for the internal type; it is used only
		/// when the stored ContentPath is empty.
		/// </summary>
		private string MakeContentPath(string basePath)
		{
			return StoragePathBuilder.ContentPathFromBasePath("FileSystemInternal", basePath);
		}

		private string MakeIndexPath(string basePath)
		{
			return StoragePathBuilder.IndexPathFromBasePath("FileSystemInternal", basePath);
		}

		public override bool PageShowing(bool testOnly)
		{
			// With testOnly true, the dialog can ask whether the page applies without reloading
			// the editors. Only a real show resets them from _properties.
			bool isInternal = _properties.Type == "FileSystemInternal";
			if (isInternal && !testOnly)
			{
				UpdateUI(sync: true);
			}
			return isInternal;
		}

		public override bool PageAccepting()
		{
			// An empty name rejects the page without consulting the directories editor.
			return !string.IsNullOrEmpty(fileGroupNameAndCurrentControl.FileGroupName) && syncedDirectoriesEdits.Accepting();
		}

		public bool DoFinalCheck()
		{
			// Errors are collected into a single message box; the directories editor's check is
			// the only source here. The method returns true when that check returns null.
			StringBuilder stringBuilder = new StringBuilder();
			bool hasErrors = false;
			string error = null;
			if ((error = syncedDirectoriesEdits.DoFinalCheck()) != null)
			{
				hasErrors = true;
				stringBuilder.AppendLine(error);
			}
			if (hasErrors)
			{
				MessageDisplay.Error(this, stringBuilder.ToString());
			}
			return !hasErrors;
		}

		protected void UpdateUI(bool sync)
		{
			// With sync false, the method changes nothing.
			if (sync)
			{
				// Each blank stored path falls back to a default. The database path falls back to
				// GetStandardPath(), and the content and index paths fall back to paths built from
				// it. For example, with a stored ContentPath but empty DatabasePath and IndexPath,
				// the content path is kept and the other two are derived.
				syncedDirectoriesEdits.Initialize(_showKind, CreateAttachFileGroupDialog.MasterDatabasePath, string.IsNullOrEmpty(_properties.DatabasePath) ? _parentDialog.GetStandardPath() : _properties.DatabasePath, string.IsNullOrEmpty(_properties.ContentPath) ? MakeContentPath(_parentDialog.GetStandardPath()) : _properties.ContentPath, string.IsNullOrEmpty(_properties.IndexPath) ? MakeIndexPath(_parentDialog.GetStandardPath()) : _properties.IndexPath);
				fileGroupNameAndCurrentControl.Init(_parentDialog.FileGroupName, _parentDialog.FileGroupCurrent, _showKind);
			}
		}

		public override void UpdateProperties()
		{
			_parentDialog.FileGroupName = fileGroupNameAndCurrentControl.FileGroupName;
			_parentDialog.FileGroupCurrent = fileGroupNameAndCurrentControl.FileGroupCurrent;
			// The database name is fixed regardless of any input on this page.
			_properties.DatabaseName = "RalviRioFileGroup";
			_properties.DatabasePath = syncedDirectoriesEdits.DatabasePath;
			_properties.ContentPath = syncedDirectoriesEdits.ContentPath;
			_properties.IndexPath = syncedDirectoriesEdits.IndexPath;
		}

		private void fileGroupNameAndCurrentControl1_FileGroupNameChanged(object sender, EventArgs e)
		{
			// The dialog and the directories editor receive each name change before listeners are
			// notified.
			_parentDialog.FileGroupName = fileGroupNameAndCurrentControl.FileGroupName;
			syncedDirectoriesEdits.FileGroupName = fileGroupNameAndCurrentControl.FileGroupName;
			RaiseSettingsChanged();
		}

		private void syncedDirectoriesEdits_SettingsChanged(object sender, EventArgs e)
		{
			RaiseSettingsChanged();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.groupLabel1 = new RalviRio.Controls.GroupLabel();
			this.fileGroupNameAndCurrentControl = new RalviRio.Client.CreateAttachFilegroup.FileGroupNameAndCurrentControl();
			this.lblStorageHelp = new RalviRio.Controls.MSLabel();
			this.syncedDirectoriesEdits = new RalviRio.Client.CreateAttachFilegroup.SyncedDirectoriesEditsControl();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "CAFGDialogPage3B_";
			this.localizer.ResourceSource = "RalviRio.Client.CreateAttachFilegroup.UI";
			// 
			// groupLabel1
			// 
			this.groupLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.groupLabel1.Location = new System.Drawing.Point(0, 99);
			this.groupLabel1.Name = "groupLabel1";
			this.localizer.SetPropertyName(this.groupLabel1, "");
			this.localizer.SetResourceName(this.groupLabel1, "StorageLocations");
			this.groupLabel1.Size = new System.Drawing.Size(432, 23);
			this.groupLabel1.TabIndex = 1;
			// 
			// fileGroupNameAndCurrentControl
			// 
			this.fileGroupNameAndCurrentControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.fileGroupNameAndCurrentControl.InputLeftPadding = 148;
			this.fileGroupNameAndCurrentControl.InputRightPadding = 14;
			this.fileGroupNameAndCurrentControl.Location = new System.Drawing.Point(0, 0);
			this.fileGroupNameAndCurrentControl.Name = "fileGroupNameAndCurrentControl";
			this.localizer.SetPropertyName(this.fileGroupNameAndCurrentControl, "");
			this.localizer.SetResourceName(this.fileGroupNameAndCurrentControl, "");
			this.fileGroupNameAndCurrentControl.Size = new System.Drawing.Size(450, 86);
			this.fileGroupNameAndCurrentControl.TabIndex = 0;
			this.fileGroupNameAndCurrentControl.FileGroupNameChanged += new System.EventHandler(this.fileGroupNameAndCurrentControl1_FileGroupNameChanged);
			// 
			// lblStorageHelp
			// 
			this.lblStorageHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblStorageHelp.Location = new System.Drawing.Point(0, 125);
			this.lblStorageHelp.Name = "lblStorageHelp";
			this.localizer.SetPropertyName(this.lblStorageHelp, "");
			this.localizer.SetResourceName(this.lblStorageHelp, "HelpText");
			this.lblStorageHelp.Size = new System.Drawing.Size(450, 48);
			this.lblStorageHelp.TabIndex = 2;
			// 
			// syncedDirectoriesEdits
			// 
			this.syncedDirectoriesEdits.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.syncedDirectoriesEdits.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.syncedDirectoriesEdits.Location = new System.Drawing.Point(0, 176);
			this.syncedDirectoriesEdits.Name = "syncedDirectoriesEdits";
			this.localizer.SetPropertyName(this.syncedDirectoriesEdits, "");
			this.localizer.SetResourceName(this.syncedDirectoriesEdits, "");
			this.syncedDirectoriesEdits.Size = new System.Drawing.Size(448, 115);
			this.syncedDirectoriesEdits.TabIndex = 3;
			this.syncedDirectoriesEdits.SettingsChanged += new System.EventHandler(this.syncedDirectoriesEdits_SettingsChanged);
			// 
			// FirebirdPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.syncedDirectoriesEdits);
			this.Controls.Add(this.groupLabel1);
			this.Controls.Add(this.fileGroupNameAndCurrentControl);
			this.Controls.Add(this.lblStorageHelp);
			this.Name = "FirebirdPropertiesControl";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(450, 298);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
