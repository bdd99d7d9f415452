/*
 * A wizard page of the create/attach file group dialog for SQL Server file groups. It holds
 * server, credentials, database, where content is stored (in SQL Server or in a directory), index
 * path, and the group's name and current flag. PageShowing loads the shared _properties into the
 * fields. Edits raise settings-changed. UpdateProperties writes the fields back into _properties
 * and the parent dialog's name and current flag. PageAccepting and DoFinalCheck decide whether the
 * page may be left. While _buildPathFromName is set, renaming the group rewrites the path fields.
 * A path edit clears the flag, unless the write is wrapped in _buildingPaths. Server and database
 * lists and the connectivity test run inside a progress dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using RalviRio.Client.AdminTools;
using RalviRio.Common.Progress;
using RalviRio.Common.Dialogs;
using RalviRio.Controls;

namespace RalviRio.Client.CreateAttachFilegroup
{
    /// <summary>
    /// Filegroup properties control for SQL Server filegroups.
    /// </summary>
    public partial class SqlServerPropertiesControl : CreateAttachFileGroupBaseControl, IFinalCheck
    {
        /// <summary>
        /// Used while building the paths to prevent TextChanged events from setting _buildPathFromName to false.
        /// </summary>
        private bool _buildingPaths;

        /// <summary>
        /// True means the path fields still follow the file group name. The first path edit outside
        /// _buildingPaths sets it to false. Each non-test PageShowing sets it again, to true only
        /// for Attach and Create.
        /// </summary>
        private bool _buildPathFromName = true;

        /// <summary>
        /// Contains constructor parameters for CreateAttachFileGroupDialog methods.
        /// </summary>
        public SqlServerPropertiesControl(CreateAttachFileGroupDialog dialog, FileGroupProperties properties, CreateAttachFileGroupDialogShowKind showKind)
            : base(dialog, properties, showKind)
        {
            InitializeComponent();
            // Later checks compare cmbContentStoreType.Text with these same two localized strings,
            // so only these entries select a storage mode.
            this.cmbContentStoreType.Items.AddRange(new string[] { StringResources.CAFGDlgStorageTypeSqlServer, StringResources.CAFGDlgStorageTypeDirectory });
            localizer.Execute(this.GetType().Assembly);
        }

        /// <summary>
        /// This constructor adds no store-type items, so nothing matches either storage string
        /// until items are added.
        /// </summary>
        public SqlServerPropertiesControl()
        {
            InitializeComponent();
            localizer.Execute(this.GetType().Assembly);
        }

        #region ICreateAttachFileGroupDialogPage Members
        /// <summary>
        /// With testOnly true this only reports whether the page applies, which is when Type is
        /// "SQLServer"; the fields are left untouched.
        /// </summary>
        public override bool PageShowing(bool testOnly)
        {
            bool pageRelevant = (_properties.Type == "SQLServer");

            if (pageRelevant && !testOnly)
            {
                // The text assignments inside UpdateUI run the TextChanged handlers, including the
                // index-path default written outside _buildingPaths, which clears
                // _buildPathFromName. That is why the flag is set only afterwards. In Edit or View
                // it becomes false, so renaming never rewrites stored paths.
                this.UpdateUI(true);

                // set after the sync: its text changes (and the handlers they run) must not reset it
                _buildPathFromName = (_showKind == CreateAttachFileGroupDialogShowKind.Attach ||
                    _showKind == CreateAttachFileGroupDialogShowKind.Create);
            }

            return pageRelevant;
        }

        public override bool PageAccepting()
        {
            // Every field is required, except that the content path counts only in Directory mode.
            // For example, SQL Server mode with an empty content path is still accepted.
            return !string.IsNullOrEmpty(this.cmbDatabasename.Text) &&
                   !string.IsNullOrEmpty(this.cmbServername.Text) &&
                   !string.IsNullOrEmpty(this.edtUsername.Text) &&
                   !string.IsNullOrEmpty(this.edtPassword.Text) &&
                  ((this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory && !string.IsNullOrEmpty(this.edtContentPath.Text)) ||
                    this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeSqlServer) &&
                   !string.IsNullOrEmpty(this.edtIndexPath.Text) &&
                   !string.IsNullOrEmpty(this.fileGroupNameAndCurrentControl.FileGroupName);
        }
        #endregion

        /// <summary>
        /// Both paths come from the parent dialog's standard path through StoragePathBuilder with
        /// the "SQLServer" type.
        /// </summary>
        private string MakeContentPath(string basePath)
        {
            return StoragePathBuilder.ContentPathFromBasePath("SQLServer", basePath);
        }

        private string MakeIndexPath(string basePath)
        {
            return StoragePathBuilder.IndexPathFromBasePath("SQLServer", basePath);
        }

        /// <summary>
        /// Collects every folder error into one message instead of stopping at the first, and
        /// returns false if there was any.
        /// </summary>
        public bool DoFinalCheck()
        {
            StringBuilder errorList = new StringBuilder();
            bool foundErrors = false;

            string errorMsg;

            if (this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)
            {
                //================= Content Path Check ================= 
                errorMsg = ValidateFolder(this.edtContentPath, true);
                if (errorMsg != null)
                {
                    errorList.AppendLine(errorMsg);
                    foundErrors = true;
                }
            }
            else
            {
                 // Force validation as it may not occur if there is no focus change
                ImageListFactory.Validate(true, this.edtContentPath);
            }

            //================= Index Path Check ================= 
            errorMsg = ValidateFolder(this.edtIndexPath, true);
            if (errorMsg != null)
            {
                errorList.AppendLine(errorMsg);
                foundErrors = true;
            }

            if (foundErrors)
            {
                MessageDisplay.Error(this, errorList.ToString());
            }

            return !foundErrors;
        }

        /// <summary>
        /// Sync the UI with the current settings.
        /// </summary>
        protected void UpdateUI(bool sync)
        {
            // With sync true, the fields are reloaded from _properties first. With false, only the
            // enabled states are recomputed from the current store-type text.
            if (sync)
            {
                this.fileGroupNameAndCurrentControl.Init(_parentDialog.FileGroupName, _parentDialog.FileGroupCurrent, _showKind);

                this.cmbServername.Text = _properties.ServerName;
                this.edtUsername.Text = _properties.UserName;
                this.edtPassword.Text = _properties.Password;
                this.cmbDatabasename.Text = _properties.DatabaseName;
                // Empty ContentPath means SQL Server mode, and a non-empty one means Directory
                // mode. This matches UpdateProperties, which writes null in SQL Server mode, so a
                // round trip keeps the mode.
                if (string.IsNullOrEmpty(_properties.ContentPath))
                {
                    // We should only get here when creating an SQL Server filegroup, so default to SQL Server for ease for the user
                    this.cmbContentStoreType.Text = StringResources.CAFGDlgStorageTypeSqlServer;
                }
                else
                {
                    this.cmbContentStoreType.Text = StringResources.CAFGDlgStorageTypeDirectory;
                }
                this.edtContentPath.Text = _properties.ContentPath;

                if (!string.IsNullOrEmpty(_properties.IndexPath))
                {
                    this.edtIndexPath.Text = _properties.IndexPath;
                }
                else
                {
                    // An empty index path is defaulted from the standard path. Like the other
                    // assignments here, this runs outside _buildingPaths and goes through
                    // edtIndexPath_TextChanged.
                    this.edtIndexPath.Text = MakeIndexPath(_parentDialog.GetStandardPath());
                }
            }

            // View mode disables everything. The content path and its browse button are also
            // disabled unless Directory is selected.
            this.cmbServername.Enabled   = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            this.edtUsername.Enabled     = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            this.edtPassword.Enabled     = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            this.cmbDatabasename.Enabled = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            this.cmbContentStoreType.Enabled = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            this.edtContentPath.Enabled = (_showKind != CreateAttachFileGroupDialogShowKind.View) && (this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory);
            this.edtIndexPath.Enabled   = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            this.btnBrowseContent.Enabled = (_showKind != CreateAttachFileGroupDialogShowKind.View) && (this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory);
            this.btnBrowseIndex.Enabled   = (_showKind != CreateAttachFileGroupDialogShowKind.View);
        }

        /// <summary>
        /// Writes normalized text back. Content path is kept only in Directory mode and is cleared
        /// to null otherwise.
        /// </summary>
        public override void UpdateProperties()
        {
            _properties.ServerName = this.cmbServername.TextNormalized;
            _properties.UserName = this.edtUsername.TextNormalized;
            _properties.Password = this.edtPassword.TextNormalized;
            _properties.DatabaseName = this.cmbDatabasename.TextNormalized;
            _parentDialog.FileGroupName = this.fileGroupNameAndCurrentControl.FileGroupName;
            _parentDialog.FileGroupCurrent = this.fileGroupNameAndCurrentControl.FileGroupCurrent;

            if (this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)
            {
                _properties.ContentPath = this.edtContentPath.TextNormalized;
            }
            else
            {
                _properties.ContentPath = null;
            }

            _properties.IndexPath = this.edtIndexPath.TextNormalized;
        }

        /// <summary>
        /// Switching to Directory fills an empty content path from the standard path. Because the
        /// write is wrapped in _buildingPaths, the path keeps following the name. UpdateUI(false)
        /// then enables or disables the content fields for the new mode.
        /// </summary>
        private void cmbContentStoreType_SelectedValueChanged(object sender, EventArgs e)
        {
            if (this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)
            {
                if (this.edtContentPath.TextNormalized == null)
                {
                    _buildingPaths = true;
                    try
                    {
                        this.edtContentPath.Text = MakeContentPath(_parentDialog.GetStandardPath());
                    }
                    finally
                    {
                        _buildingPaths = false;
                    }
                }
            }

            this.RaiseSettingsChanged();
            this.UpdateUI(false);
        }

        private void btnBrowseContent_Click(object sender, EventArgs e)
        {
            // On null nothing changes. A chosen folder goes through edtContentPath_TextChanged,
            // which stops later renames from overwriting it.
            string selectedFolder = ServerFolderBrowserDialog.ShowDialog(this.ParentForm, this.ParentForm.Text, (_showKind == CreateAttachFileGroupDialogShowKind.Create), null);
            if (selectedFolder != null)
            {
                this.edtContentPath.Text = selectedFolder;
                this.RaiseSettingsChanged();
                this.UpdateUI(false);
            }
        }


        private void btnBrowseIndex_Click(object sender, EventArgs e)
        {
            string selectedFolder = ServerFolderBrowserDialog.ShowDialog(this.ParentForm, this.ParentForm.Text, (_showKind == CreateAttachFileGroupDialogShowKind.Create), null);
            if (selectedFolder != null)
            {
                this.edtIndexPath.Text = selectedFolder;
                this.RaiseSettingsChanged();
                this.UpdateUI(false);
            }
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                // Copies the current fields into _properties first, so the check uses what is on
                // screen rather than the last saved values. Any exception, including from the
                // check, is shown to the user.
                this.UpdateProperties();

                ProgressDialog.Show(this, this.btnTest.Text + "...", ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate (ProgressContext progressDialog)
                {
                    ClientContext.Current.Intf.FileGroupConnectivityCheck(_properties);
                });

                MessageDisplay.Information(this, StringResources.CAEFGDlgConnectivityCheckSucceeded);
            }
            catch (Exception ex)
            { 
                MessageDisplay.Exception(this, ex);
            }
        }

        private void edt_TextChanged(object sender, EventArgs e)
        {
            this.RaiseSettingsChanged();
        }

        private void edtIndexPath_TextChanged(object sender, EventArgs e)
        {
            // A path edit not made by this class's path building stops the paths following the
            // file group name.
            if (!_buildingPaths)
            {
                _buildPathFromName = false;
            }

            this.RaiseSettingsChanged();
        }

        private void edtContentPath_TextChanged(object sender, EventArgs e)
        {
            if (!_buildingPaths)
            {
                _buildPathFromName = false;
            }

            this.RaiseSettingsChanged();
        }
        /// <summary>
        /// Lists SQL Server instances visible on the network, shown as "server" or
        /// "server\instance". For example, ServerName "DB01" with InstanceName "SQLEXPRESS" gives
        /// "DB01\SQLEXPRESS". A DBNull instance turns into empty text, so no suffix is added.
        /// Existing items are replaced only when a table came back.
        /// </summary>
        private void cmbServername_DropDown(object sender, EventArgs e)
        {
            DataTable dt = null;

            // Get the data sources, could take a while.
            ProgressDialog.Show(this, StringResources.CAEFGDlgIdentifySqlServers, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate(ProgressContext progressDialog)
            {
                dt = SqlDataSourceEnumerator.Instance.GetDataSources();
            });

            if (dt != null)
            {
                cmbServername.Items.Clear();
                foreach (DataRow dr in dt.Rows)
                {
                    String serverName = dr["ServerName"].ToString();

                    // Not all SQL Servers have instances.
                    // Only add the '\\' if necessary for what the user will see.
                    if (dr["InstanceName"] != null && dr["InstanceName"].ToString().Length > 0)
                    {
                        serverName += @"\" + dr["InstanceName"];
                    }

                    cmbServername.Items.Add(serverName);
                }

                cmbServername.Sorted = true;
            }
        }

        private void cmbDatabasename_DropDown(object sender, EventArgs e)
        {
            String[] databases = null;

            // The database list is fetched with the server and credentials currently typed, so
            // they are copied into _properties first. Items are replaced only when a result came
            // back.
            this.UpdateProperties();

            // Attempt a connection, could take a while.
            ProgressDialog.Show(this, StringResources.CAEFGDlgIdentifyDBs, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate(ProgressContext progressDialog)
            {
                databases = ClientContext.Current.Intf.FileGroupListOfKnownDatabases(_properties);
            });
            
           
            if (databases != null)
            {
                cmbDatabasename.Items.Clear();
                cmbDatabasename.Items.AddRange(databases);
                cmbDatabasename.Sorted = true;
            }
        }

        private void fileGroupNameAndCurrentControl1_FileGroupNameChanged(object sender, EventArgs e)
        {
            // The parent dialog gets the new name before GetStandardPath is called for the rebuilt
            // paths.
            _parentDialog.FileGroupName = this.fileGroupNameAndCurrentControl.FileGroupName;

            // The content path is rebuilt only in Directory mode. Both writes are wrapped in
            // _buildingPaths so their TextChanged handlers keep the paths following the name.
            if ((_buildPathFromName))
            {
                _buildingPaths = true;
                try
                {
                    if (this.cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)
                    {
                        this.edtContentPath.Text = MakeContentPath(_parentDialog.GetStandardPath());
                    }

                    this.edtIndexPath.Text = MakeIndexPath(_parentDialog.GetStandardPath());
                }
                finally
                {
                    _buildingPaths = false;
                }
            }

            this.RaiseSettingsChanged();
        }
    }
}
