/*
 * Edits the PostgreSQL settings of a file group as one page of the create/attach dialog, and shows
 * itself only when the shared properties have Type "PostgreSQL". On showing, UpdateUI(true) copies
 * the stored properties into the controls. UpdateProperties writes them back into _properties and
 * the parent dialog, and the connectivity test and database list call it first so the server sees
 * what is on screen. Index and, for directory storage, content paths follow the file group name
 * until the user edits a path box. _buildingPaths marks writes made by this control, so its own
 * writes don't count as user edits.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Common.Dialogs;
using RalviRio.Client.AdminTools;
using RalviRio.Controls;

namespace RalviRio.Client.CreateAttachFilegroup
{
    public class PostgreSQLPropertiesControl : CreateAttachFileGroupBaseControl, IFinalCheck
    {
        /// <summary>
        /// True only while this control writes a path box itself; the path TextChanged handlers
        /// read it so those writes don't count as user edits.
        /// </summary>
        bool _buildingPaths;

        /// <summary>
        /// While true, a file group name change regenerates the path boxes; any path TextChanged
        /// outside _buildingPaths sets it false until PageShowing runs again.
        /// </summary>
        bool _buildPathFromName = true;

        // ----[ Constructor ]--------------------------------------------------------------

        public PostgreSQLPropertiesControl(CreateAttachFileGroupDialog dialog, FileGroupProperties properties, CreateAttachFileGroupDialogShowKind showKind)
            : base(dialog, properties, showKind)
        {
            InitializeComponent();
            // The two entries are resource strings, and the rest of the class tells the storage
            // kind apart by comparing the combo text with these same strings.
            cmbContentStoreType.Items.AddRange(new string[] { StringResources.CAFGDlgStorageTypePostgreSQL, StringResources.CAFGDlgStorageTypeDirectory});

            // Runs after InitializeComponent, so every control registered with the localizer
            // already exists.
            localizer.Execute(this.GetType().Assembly);

        }



        /// <summary>
        /// No dialog, properties or show kind are supplied here, and the store type list is left
        /// without entries.
        /// </summary>
        public PostgreSQLPropertiesControl()

        {
            InitializeComponent();
            localizer.Execute(this.GetType().Assembly);
        }



        // ----[ Methods ]------------------------------------------------------------------

        public override bool PageShowing(bool testOnly)
        {
            // Exact, case-sensitive match against the stored type string.
            bool isPostgreSql = (_properties.Type == "PostgreSQL");

            // With testOnly true the page only reports whether it applies, and leaves the controls
            // untouched.
            if (isPostgreSql && (testOnly == false))
            {
                UpdateUI(true);
                // Must follow UpdateUI: filling the path boxes there fires their TextChanged with
                // _buildingPaths false, which clears this flag. It ends up true only in Attach or
                // Create mode.
                _buildPathFromName = ((_showKind == CreateAttachFileGroupDialogShowKind.Attach) || (_showKind == CreateAttachFileGroupDialogShowKind.Create));
            }
            return isPostgreSql;
        }



        public override bool PageAccepting()
        {
            // Server, user, password, database, index path and file group name must all be
            // non-empty. A content path is required only for directory storage, so PostgreSQL
            // storage with an empty content box still passes.
            if (((string.IsNullOrEmpty(cmbDatabasename.Text) == false) &&
                 (string.IsNullOrEmpty(edtServername.Text) == false) &&
                 (string.IsNullOrEmpty(edtUsername.Text) == false) &&
                 (string.IsNullOrEmpty(edtPassword.Text) == false) &&
                 (((cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory) && (string.IsNullOrEmpty(edtContentPath.Text) == false)) || (cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypePostgreSQL)) &&
                 (string.IsNullOrEmpty(edtIndexPath.Text) == false) &&
                 (string.IsNullOrEmpty(fileGroupNameAndCurrentControl.FileGroupName) == false)))
            {
                return true;
            }

            return false;
        }



        string MakeContentPath(string basePath)
        {
            return StoragePathBuilder.ContentPathFromBasePath("PostgreSQL", basePath);
        }



        string MakeIndexPath(string basePath)
        {
            return StoragePathBuilder.IndexPathFromBasePath("PostgreSQL", basePath);
        }



        /// <summary>
        /// Collects one message per failed check and shows them together in a single error box.
        /// Returns true only when no check failed.
        /// </summary>
        public bool DoFinalCheck()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            bool errorFound = false;

            string msg;

            if (cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)

            { 

                if ((msg = ValidateFolder(edtContentPath, true)) != null)

                {

                    builder.AppendLine(msg);

                    errorFound = true;

                }

            }

            else

            {

                // For PostgreSQL storage the content box is handed to ImageListFactory.Validate
                // instead of ValidateFolder, and its result adds no message.
                ImageListFactory.Validate(true, new Control[] { edtContentPath });

            }



            // The index folder is checked for both storage kinds.
            if ((msg = ValidateFolder(edtIndexPath, true)) != null)
            {
                builder.AppendLine(msg);
                errorFound = true;
            }

            if (errorFound == true)
            {
                MessageDisplay.Error(this, builder.ToString());
            }

            return (errorFound == false);
        }



        // ----[ Event handlers ]-----------------------------------------------------------

        protected void UpdateUI(bool sync)
        {
            // With sync true the stored values overwrite the controls. Event handlers pass false,
            // which only refreshes enabled states and so keeps what the user typed.
            if (sync == true)
            {
                fileGroupNameAndCurrentControl.Init(_parentDialog.FileGroupName,
                                                    _parentDialog.FileGroupCurrent,
                                                    _showKind);

                edtServername.Text = _properties.ServerName;
                edtUsername.Text = _properties.UserName;
                edtPassword.Text = _properties.Password;
                cmbDatabasename.Text = _properties.DatabaseName;
                // An empty ContentPath means PostgreSQL storage. This pairs with UpdateProperties
                // storing null for that choice, so saving and reloading keeps the selection.
                if (string.IsNullOrEmpty(_properties.ContentPath))
                {
                    cmbContentStoreType.Text = StringResources.CAFGDlgStorageTypePostgreSQL;
                }
                else
                {
                    cmbContentStoreType.Text = StringResources.CAFGDlgStorageTypeDirectory;
                }
                edtContentPath.Text = _properties.ContentPath;
                if (!string.IsNullOrEmpty(_properties.IndexPath))
                {
                    edtIndexPath.Text = _properties.IndexPath;
                }
                else
                {
                    // With no stored index path, one is derived from the parent dialog's standard
                    // path.
                    edtIndexPath.Text = MakeIndexPath(_parentDialog.GetStandardPath());
                }
                chkUseTls.Checked = _properties.DatabaseUseTls == true;
                // Ignore-warnings is only shown checked when TLS is also enabled.
                chkIgnoreTlsWarnings.Checked = chkUseTls.Checked && _properties.DatabaseIgnoreTlsWarnings == true;
            }

            // View mode disables every input, whatever the stored values are.
            edtServername.Enabled = _showKind != CreateAttachFileGroupDialogShowKind.View;
            edtUsername.Enabled = _showKind != CreateAttachFileGroupDialogShowKind.View;
            edtPassword.Enabled = _showKind != CreateAttachFileGroupDialogShowKind.View;
            cmbDatabasename.Enabled = _showKind != CreateAttachFileGroupDialogShowKind.View;
            cmbContentStoreType.Enabled = _showKind != CreateAttachFileGroupDialogShowKind.View;
            // The content path box and its browse button are usable only for directory storage
            // outside View mode.
            edtContentPath.Enabled = ((_showKind != CreateAttachFileGroupDialogShowKind.View) && (cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory));
            edtIndexPath.Enabled = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            btnBrowseContent.Enabled = ((_showKind != CreateAttachFileGroupDialogShowKind.View) && (cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory));
            btnBrowseIndex.Enabled = (_showKind != CreateAttachFileGroupDialogShowKind.View);
            chkIgnoreTlsWarnings.Enabled = chkUseTls.Checked;
        }



        public override void UpdateProperties()
        {
            _properties.ServerName = edtServername.TextNormalized;
            _properties.UserName = edtUsername.TextNormalized;
            _properties.Password = edtPassword.TextNormalized;
            _properties.DatabaseName = cmbDatabasename.TextNormalized;
            _parentDialog.FileGroupName = fileGroupNameAndCurrentControl.FileGroupName;
            _parentDialog.FileGroupCurrent = fileGroupNameAndCurrentControl.FileGroupCurrent;
            // For PostgreSQL storage ContentPath becomes null, even though the text box may still
            // show a path.
            if (cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)
            {
                _properties.ContentPath = edtContentPath.TextNormalized;
            }
            else
            {
                _properties.ContentPath = null;
            }
            _properties.IndexPath = edtIndexPath.TextNormalized;
            _properties.DatabaseUseTls = chkUseTls.Checked;
            _properties.DatabaseIgnoreTlsWarnings = chkIgnoreTlsWarnings.Checked;
        }



        private void cmbContentStoreType_SelectedValueChanged(object sender, EventArgs e)
        {

            // Fills a default content path only when switching to directory storage while the
            // box's TextNormalized is null, so a typed path is kept. The finally resets
            // _buildingPaths even if path building throws.
            if ((cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory) && (edtContentPath.TextNormalized == null))
            {
                _buildingPaths = true;
                try
                {
                    edtContentPath.Text = MakeContentPath(_parentDialog.GetStandardPath());
                }
                finally
                {
                    _buildingPaths = false;
                }
            }

            // Refreshing enabled states here makes the content path box and browse button follow
            // the new selection.
            RaiseSettingsChanged();
            UpdateUI(false);
        }



        private void btnBrowseContent_Click(object sender, EventArgs e)
        {
            string path = ServerFolderBrowserDialog.ShowDialog(ParentForm,
                                                               ParentForm.Text,
                                                               _showKind == CreateAttachFileGroupDialogShowKind.Create,
                                                               null);
            // A null result leaves the box and the settings unchanged.
            if (path != null)
            {
                edtContentPath.Text = path;
                RaiseSettingsChanged();
                UpdateUI(false);
            }
        }



        private void btnBrowseIndex_Click(object sender, EventArgs e)
        {
            string path = ServerFolderBrowserDialog.ShowDialog(ParentForm,
                                                               ParentForm.Text,
                                                               _showKind == CreateAttachFileGroupDialogShowKind.Create,
                                                               null);
            if (path != null)
            {
                edtIndexPath.Text = path;
                RaiseSettingsChanged();
                UpdateUI(false);
            }
        }



        private void btnTest_Click(object sender, EventArgs e)
        {
            try
            {
                // Pushes the current field values into _properties, and the name into the parent
                // dialog, before the server call uses them.
                UpdateProperties();
                ProgressDialog.Show(this,
                                    btnTest.Text + "...",
                                    ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
                                    delegate (ProgressContext functions)
                                    {
                                        ClientContext.Current.Intf.FileGroupConnectivityCheck(_properties);
                                    });
                MessageDisplay.Information(this, StringResources.CAEFGDlgConnectivityCheckSucceeded);
            }
            catch (Exception x)
            {
                // Any exception reaching this method, from UpdateProperties or the progress call,
                // is shown here instead of the success message.
                MessageDisplay.Exception(this, x);
            }
        }



        private void edt_TextChanged(object sender, EventArgs e)
        {
            RaiseSettingsChanged();
        }



        private void edtContentPath_TextChanged(object sender, EventArgs e)
        {
            // A user edit stops automatic path building until PageShowing resets the flag. Writes
            // made by the control itself, with _buildingPaths set, don't.
            if (_buildingPaths == false)
            {
                _buildPathFromName = false;
            }
            RaiseSettingsChanged();
        }



        private void edtIndexPath_TextChanged(object sender, EventArgs e)
        {
            if (_buildingPaths == false)
            {
                _buildPathFromName = false;
            }
            RaiseSettingsChanged();
        }



        private void cmbDatabasename_DropDown(object sender, EventArgs e)
        {
            string[] databases = null;
            // Old entries are cleared before the server is asked, so a null result leaves the list
            // empty.
            cmbDatabasename.Items.Clear();
            // The listing uses the server and credentials currently typed, not the last saved
            // ones.
            UpdateProperties();
            ProgressDialog.Show(this,
                                StringResources.CAEFGDlgIdentifyDBs,
                                ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
                                delegate (ProgressContext functions)
                                {
                                    databases = ClientContext.Current.Intf.FileGroupListOfKnownDatabases(_properties);
                                });
            if (databases != null)
            {
                cmbDatabasename.Items.AddRange(databases);
                // Sorting is switched on after the names are added, so they are shown ordered
                // whatever order the server returned.
                cmbDatabasename.Sorted = true;
            }
        }



        private void fileGroupNameAndCurrentControl1_FileGroupNameChanged(object sender, EventArgs e)
        {
            // The name reaches the parent dialog before any GetStandardPath call below is made.
            _parentDialog.FileGroupName = fileGroupNameAndCurrentControl.FileGroupName;
            if (_buildPathFromName)
            {
                _buildingPaths = true;
                try
                {
                    // The content path is regenerated only for directory storage; the index path
                    // is always regenerated while auto-building is on.
                    if (cmbContentStoreType.Text == StringResources.CAFGDlgStorageTypeDirectory)
                    {
                        edtContentPath.Text = MakeContentPath(_parentDialog.GetStandardPath());
                    }
                    edtIndexPath.Text = MakeIndexPath(_parentDialog.GetStandardPath());
                }
                finally
                {
                    _buildingPaths = false;
                }
            }
            RaiseSettingsChanged();
        }



        private void chkUseTls_CheckedChanged(object sender, EventArgs e)
        {
            chkIgnoreTlsWarnings.Enabled = (chkUseTls.Checked);
            // Clearing ignore-warnings when TLS is turned off keeps the same rule UpdateUI applies
            // when loading.
            if (!chkUseTls.Checked)
            {
                chkIgnoreTlsWarnings.Checked = false;
            }
            RaiseSettingsChanged();
        }



        // ----[ Windows Form Designer support ]--------------------------------------------

        private IContainer components;
        /// <summary>
        /// Maps each control to a resource name under the "CAFGDialogPage3D_" prefix; entries with
        /// an empty resource name are given no resource.
        /// </summary>
        private ResourceLocalizer localizer;
        private MSButton btnBrowseIndex;
        private MSButton btnBrowseContent;
        private GroupLabel grpContent;
        private GroupLabel grpIndex;
        private MSLabel lblDatabasename;
        private MSLabel lblServername;
        private MSTextBox edtUsername;
        private MSLabel lblUsername;
        private MSTextBox edtPassword;
        private MSLabel lblPassword;
        private MSButton btnTest;
        private MSTextBox edtContentPath;
        private MSTextBox edtIndexPath;
        private MSLabel lblContentPath;
        private MSLabel lblIndexPath;
        private MSComboBox cmbContentStoreType;
        private MSLabel lblContentStoreType;
        private MSComboBox cmbDatabasename;
        private MSLabel lblStorageHelp;
        private GroupLabel groupLabel1;
        private MSTextBox edtServername;
        private FileGroupNameAndCurrentControl fileGroupNameAndCurrentControl;
        private MSCheckBox chkUseTls;
        private MSCheckBox chkIgnoreTlsWarnings;

        /// <summary>
        /// The localizer is created on components, so disposing components disposes it too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Wires each TextChanged, click and selection handler here. The handler choice matters:
        /// both path boxes use their own handlers, which can stop automatic path building, while
        /// the other fields share edt_TextChanged.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            localizer = new ResourceLocalizer(components);
            btnBrowseIndex = new MSButton();
            btnBrowseContent = new MSButton();
            grpContent = new GroupLabel();
            grpIndex = new GroupLabel();
            lblDatabasename = new MSLabel();
            lblServername = new MSLabel();
            edtUsername = new MSTextBox();
            lblUsername = new MSLabel();
            edtPassword = new MSTextBox();
            lblPassword = new MSLabel();
            btnTest = new MSButton();
            edtContentPath = new MSTextBox();
            edtIndexPath = new MSTextBox();
            lblContentPath = new MSLabel();
            lblIndexPath = new MSLabel();
            cmbContentStoreType = new MSComboBox();
            lblContentStoreType = new MSLabel();
            cmbDatabasename = new MSComboBox();
            lblStorageHelp = new MSLabel();
            groupLabel1 = new GroupLabel();
            edtServername = new MSTextBox();
            fileGroupNameAndCurrentControl = new FileGroupNameAndCurrentControl();
            chkUseTls = new MSCheckBox();
            chkIgnoreTlsWarnings = new MSCheckBox();
            ((ISupportInitialize)localizer).BeginInit();
            SuspendLayout();
            // 
            // localizer
            // 
            localizer.ResourcePrefix = "CAFGDialogPage3D_";
            localizer.ResourceSource = "RalviRio.Client.CreateAttachFilegroup.UI";
            // 
            // btnBrowseIndex
            // 
            btnBrowseIndex.Location = new System.Drawing.Point(392, 466);
            btnBrowseIndex.Name = "btnBrowseIndex";
            localizer.SetPropertyName(btnBrowseIndex, "");
            localizer.SetResourceName(btnBrowseIndex, "");
            btnBrowseIndex.Size = new System.Drawing.Size(30, 23);
            btnBrowseIndex.TabIndex = 23;
            btnBrowseIndex.Text = "...";
            btnBrowseIndex.Click += new EventHandler(btnBrowseIndex_Click);
            // 
            // btnBrowseContent
            // 
            btnBrowseContent.Location = new System.Drawing.Point(392, 400);
            btnBrowseContent.Name = "btnBrowseContent";
            localizer.SetPropertyName(btnBrowseContent, "");
            localizer.SetResourceName(btnBrowseContent, "");
            btnBrowseContent.Size = new System.Drawing.Size(30, 23);
            btnBrowseContent.TabIndex = 19;
            btnBrowseContent.Text = "...";
            btnBrowseContent.Click += new EventHandler(btnBrowseContent_Click);
            // 
            // grpContent
            // 
            grpContent.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpContent.Location = new System.Drawing.Point(0, 340);
            grpContent.Margin = new Padding(3, 7, 3, 9);
            grpContent.Name = "grpContent";
            localizer.SetPropertyName(grpContent, "");
            localizer.SetResourceName(grpContent, "Content");
            grpContent.Size = new System.Drawing.Size(450, 23);
            grpContent.TabIndex = 14;
            // 
            // grpIndex
            // 
            grpIndex.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            grpIndex.Location = new System.Drawing.Point(0, 433);
            grpIndex.Margin = new Padding(3, 7, 3, 9);
            grpIndex.Name = "grpIndex";
            localizer.SetPropertyName(grpIndex, "");
            localizer.SetResourceName(grpIndex, "Index");
            grpIndex.Size = new System.Drawing.Size(450, 23);
            grpIndex.TabIndex = 20;
            // 
            // lblDatabasename
            // 
            lblDatabasename.AutoSize = true;
            lblDatabasename.Location = new System.Drawing.Point(21, 312);
            lblDatabasename.Name = "lblDatabasename";
            localizer.SetPropertyName(lblDatabasename, "");
            localizer.SetResourceName(lblDatabasename, "Databasename");
            lblDatabasename.Size = new System.Drawing.Size(95, 13);
            lblDatabasename.TabIndex = 11;
            // 
            // lblServername
            // 
            lblServername.AutoSize = true;
            lblServername.Location = new System.Drawing.Point(21, 185);
            lblServername.Name = "lblServername";
            localizer.SetPropertyName(lblServername, "");
            localizer.SetResourceName(lblServername, "Servername");
            lblServername.Size = new System.Drawing.Size(81, 13);
            lblServername.TabIndex = 3;
            // 
            // edtUsername
            // 
            edtUsername.Location = new System.Drawing.Point(116, 255);
            edtUsername.Name = "edtUsername";
            localizer.SetPropertyName(edtUsername, "");
            localizer.SetResourceName(edtUsername, "");
            edtUsername.Size = new System.Drawing.Size(270, 21);
            edtUsername.TabIndex = 8;
            edtUsername.TextChanged += new EventHandler(edt_TextChanged);
            // 
            // lblUsername
            // 
            lblUsername.AutoSize = true;
            lblUsername.Location = new System.Drawing.Point(21, 258);
            lblUsername.Name = "lblUsername";
            localizer.SetPropertyName(lblUsername, "");
            localizer.SetResourceName(lblUsername, "Username");
            lblUsername.Size = new System.Drawing.Size(71, 13);
            lblUsername.TabIndex = 7;
            // 
            // edtPassword
            // 
            edtPassword.Location = new System.Drawing.Point(116, 282);
            edtPassword.Name = "edtPassword";
            localizer.SetPropertyName(edtPassword, "");
            localizer.SetResourceName(edtPassword, "");
            edtPassword.Size = new System.Drawing.Size(270, 21);
            edtPassword.TabIndex = 10;
            edtPassword.UseSystemPasswordChar = true;
            edtPassword.TextChanged += new EventHandler(edt_TextChanged);
            // 
            // lblPassword
            // 
            lblPassword.AutoSize = true;
            lblPassword.Location = new System.Drawing.Point(21, 285);
            lblPassword.Name = "lblPassword";
            localizer.SetPropertyName(lblPassword, "");
            localizer.SetResourceName(lblPassword, "Password");
            lblPassword.Size = new System.Drawing.Size(69, 13);
            lblPassword.TabIndex = 9;
            // 
            // btnTest
            // 
            btnTest.Location = new System.Drawing.Point(392, 307);
            btnTest.Name = "btnTest";
            localizer.SetPropertyName(btnTest, "");
            localizer.SetResourceName(btnTest, "TestConnection");
            btnTest.Size = new System.Drawing.Size(55, 23);
            btnTest.TabIndex = 13;
            btnTest.Click += new EventHandler(btnTest_Click);
            // 
            // edtContentPath
            // 
            edtContentPath.Location = new System.Drawing.Point(116, 402);
            edtContentPath.Name = "edtContentPath";
            localizer.SetPropertyName(edtContentPath, "");
            localizer.SetResourceName(edtContentPath, "");
            edtContentPath.Size = new System.Drawing.Size(270, 21);
            edtContentPath.TabIndex = 18;
            edtContentPath.TextChanged += new EventHandler(edtContentPath_TextChanged);
            // 
            // edtIndexPath
            // 
            edtIndexPath.Location = new System.Drawing.Point(116, 468);
            edtIndexPath.Name = "edtIndexPath";
            localizer.SetPropertyName(edtIndexPath, "");
            localizer.SetResourceName(edtIndexPath, "");
            edtIndexPath.Size = new System.Drawing.Size(270, 21);
            edtIndexPath.TabIndex = 22;
            edtIndexPath.TextChanged += new EventHandler(edtIndexPath_TextChanged);
            // 
            // lblContentPath
            // 
            lblContentPath.AutoSize = true;
            lblContentPath.Location = new System.Drawing.Point(21, 405);
            lblContentPath.Name = "lblContentPath";
            localizer.SetPropertyName(lblContentPath, "");
            localizer.SetResourceName(lblContentPath, "ContentPath");
            lblContentPath.Size = new System.Drawing.Size(84, 13);
            lblContentPath.TabIndex = 17;
            // 
            // lblIndexPath
            // 
            lblIndexPath.AutoSize = true;
            lblIndexPath.Location = new System.Drawing.Point(21, 471);
            lblIndexPath.Name = "lblIndexPath";
            localizer.SetPropertyName(lblIndexPath, "");
            localizer.SetResourceName(lblIndexPath, "IndexPath");
            lblIndexPath.Size = new System.Drawing.Size(73, 13);
            lblIndexPath.TabIndex = 21;
            // 
            // cmbContentStoreType
            // 
            cmbContentStoreType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbContentStoreType.FormattingEnabled = true;
            cmbContentStoreType.Location = new System.Drawing.Point(116, 375);
            cmbContentStoreType.Name = "cmbContentStoreType";
            localizer.SetPropertyName(cmbContentStoreType, "");
            localizer.SetResourceName(cmbContentStoreType, "");
            cmbContentStoreType.Size = new System.Drawing.Size(270, 21);
            cmbContentStoreType.TabIndex = 16;
            cmbContentStoreType.SelectedValueChanged += new EventHandler(cmbContentStoreType_SelectedValueChanged);
            // 
            // lblContentStoreType
            // 
            lblContentStoreType.AutoSize = true;
            lblContentStoreType.Location = new System.Drawing.Point(21, 378);
            lblContentStoreType.Name = "lblContentStoreType";
            localizer.SetPropertyName(lblContentStoreType, "");
            localizer.SetResourceName(lblContentStoreType, "ContentStoreType");
            lblContentStoreType.Size = new System.Drawing.Size(112, 13);
            lblContentStoreType.TabIndex = 15;
            // 
            // cmbDatabasename
            // 
            cmbDatabasename.FormattingEnabled = true;
            cmbDatabasename.Location = new System.Drawing.Point(116, 309);
            cmbDatabasename.Name = "cmbDatabasename";
            localizer.SetPropertyName(cmbDatabasename, "");
            localizer.SetResourceName(cmbDatabasename, "");
            cmbDatabasename.Size = new System.Drawing.Size(270, 21);
            cmbDatabasename.TabIndex = 12;
            cmbDatabasename.DropDown += new EventHandler(cmbDatabasename_DropDown);
            cmbDatabasename.TextChanged += new EventHandler(edt_TextChanged);
            // 
            // lblStorageHelp
            // 
            lblStorageHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblStorageHelp.Location = new System.Drawing.Point(0, 99);
            lblStorageHelp.Name = "lblStorageHelp";
            localizer.SetPropertyName(lblStorageHelp, "");
            localizer.SetResourceName(lblStorageHelp, "HelpText");
            lblStorageHelp.Size = new System.Drawing.Size(450, 48);
            lblStorageHelp.TabIndex = 1;
            // 
            // groupLabel1
            // 
            groupLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            groupLabel1.Location = new System.Drawing.Point(0, 147);
            groupLabel1.Margin = new Padding(3, 7, 3, 9);
            groupLabel1.Name = "groupLabel1";
            localizer.SetPropertyName(groupLabel1, "");
            localizer.SetResourceName(groupLabel1, "Database");
            groupLabel1.Size = new System.Drawing.Size(450, 23);
            groupLabel1.TabIndex = 2;
            // 
            // edtServername
            // 
            edtServername.Location = new System.Drawing.Point(116, 182);
            edtServername.Name = "edtServername";
            localizer.SetPropertyName(edtServername, "");
            localizer.SetResourceName(edtServername, "");
            edtServername.Size = new System.Drawing.Size(270, 21);
            edtServername.TabIndex = 4;
            edtServername.TextChanged += new EventHandler(edt_TextChanged);
            // 
            // fileGroupNameAndCurrentControl
            // 
            fileGroupNameAndCurrentControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            fileGroupNameAndCurrentControl.InputLeftPadding = 116;
            fileGroupNameAndCurrentControl.InputRightPadding = 64;
            fileGroupNameAndCurrentControl.Location = new System.Drawing.Point(0, 0);
            fileGroupNameAndCurrentControl.Name = "fileGroupNameAndCurrentControl";
            localizer.SetPropertyName(fileGroupNameAndCurrentControl, "");
            localizer.SetResourceName(fileGroupNameAndCurrentControl, "");
            fileGroupNameAndCurrentControl.Size = new System.Drawing.Size(450, 90);
            fileGroupNameAndCurrentControl.TabIndex = 0;
            fileGroupNameAndCurrentControl.FileGroupNameChanged += fileGroupNameAndCurrentControl1_FileGroupNameChanged;
            // 
            // chkUseTls
            // 
            chkUseTls.AutoSize = true;
            chkUseTls.Location = new System.Drawing.Point(116, 209);
            chkUseTls.Name = "chkUseTls";
            localizer.SetPropertyName(chkUseTls, "");
            localizer.SetResourceName(chkUseTls, "UseTls");
            chkUseTls.Size = new System.Drawing.Size(73, 17);
            chkUseTls.TabIndex = 5;
            chkUseTls.UseVisualStyleBackColor = true;
            chkUseTls.CheckedChanged += new EventHandler(chkUseTls_CheckedChanged);
            // 
            // chkIgnoreTlsWarnings
            // 
            chkIgnoreTlsWarnings.AutoSize = true;
            chkIgnoreTlsWarnings.Location = new System.Drawing.Point(116, 232);
            chkIgnoreTlsWarnings.Name = "chkIgnoreTlsWarnings";
            localizer.SetPropertyName(chkIgnoreTlsWarnings, "");
            localizer.SetResourceName(chkIgnoreTlsWarnings, "IgnoreTlsWarnings");
            chkIgnoreTlsWarnings.Size = new System.Drawing.Size(132, 17);
            chkIgnoreTlsWarnings.TabIndex = 6;
            chkIgnoreTlsWarnings.UseVisualStyleBackColor = true;
            // 
            // PostgreSQLPropertiesControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Controls.Add(chkIgnoreTlsWarnings);
            Controls.Add(chkUseTls);
            Controls.Add(fileGroupNameAndCurrentControl);
            Controls.Add(edtServername);
            Controls.Add(groupLabel1);
            Controls.Add(lblStorageHelp);
            Controls.Add(cmbDatabasename);
            Controls.Add(cmbContentStoreType);
            Controls.Add(lblIndexPath);
            Controls.Add(lblContentPath);
            Controls.Add(edtIndexPath);
            Controls.Add(edtContentPath);
            Controls.Add(lblServername);
            Controls.Add(edtUsername);
            Controls.Add(lblUsername);
            Controls.Add(edtPassword);
            Controls.Add(lblPassword);
            Controls.Add(btnTest);
            Controls.Add(btnBrowseIndex);
            Controls.Add(btnBrowseContent);
            Controls.Add(grpContent);
            Controls.Add(grpIndex);
            Controls.Add(lblDatabasename);
            Controls.Add(lblContentStoreType);
            Name = "PostgreSQLPropertiesControl";
            localizer.SetPropertyName(this, "");
            localizer.SetResourceName(this, "");
            Size = new System.Drawing.Size(450, 508);
            ((ISupportInitialize)localizer).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
