/*
 * A WinForms control for editing three directory paths for a file group: a database (base)
 * directory, a content directory and an index directory. The content and index boxes follow the
 * database box until the user edits them. Initialize must run first. It takes the mode from
 * showKind (null means auto-create), fills the boxes, decides which boxes follow the database
 * path, and lays out the controls. Later typing in the database box goes through
 * edtDirectoryChanged to FillContentAndIndexFromDatabase, which re-derives the following boxes.
 * The buildingFromName and buildingFromDatabase flags mark writes made by code, so those writes
 * are not taken as user edits.
 */
namespace RalviRio.Client.CreateAttachFilegroup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using RalviRio.Client.AdminTools;
    using RalviRio.Common.Dialogs;

    public class SyncedDirectoriesEditsControl : RalviRio.Controls.MSUserControl
    {
        /// <summary>
        /// Null selects auto-create mode. Every use of showKind.Value below is guarded by a
        /// short-circuit test of autoCreate first, because Value throws when the nullable is empty.
        /// </summary>
        CreateAttachFileGroupDialogShowKind? showKind;
        bool autoCreate;
        /// <summary>
        /// Cleared by the first box change that does not come from FileGroupName. After that,
        /// setting FileGroupName has no effect.
        /// </summary>
        bool buildDirectoriesFromName = true;
        /// <summary>
        /// When true, FillContentAndIndexFromDatabase rewrites the content box from the database
        /// path. It is cleared when the user edits the content box directly.
        /// </summary>
        bool buildContentFromDatabase = true;
        bool buildIndexFromDatabase = true;
        /// <summary>
        /// Set in Initialize when the given content path equals a non-empty database path. While
        /// set, the derived content path is the database path itself rather than a
        /// StoragePathBuilder path.
        /// </summary>
        bool copyContentFromDatabase;
        bool copyIndexFromDatabase;
        string basePath;
        /// <summary>
        /// Controls shown only while chkUseSeparateDirectories is checked. In auto-create mode,
        /// Initialize also adds the two name labels.
        /// </summary>
        List<Control> hideControlsForSinglePath;
        /// <summary>
        /// True while FileGroupName writes the boxes, so edtDirectoryChanged ignores those writes
        /// entirely.
        /// </summary>
        bool buildingFromName;
        /// <summary>
        /// True while FillContentAndIndexFromDatabase writes the boxes, so those writes neither
        /// clear the follow flags nor trigger another sync.
        /// </summary>
        bool buildingFromDatabase;

        IContainer components;
        RalviRio.Controls.MSCheckBox chkUseSeparateDirectories;
        RalviRio.Controls.MSButton btnBrowseIndexDirectory;
        RalviRio.Controls.MSLabel lblIndexDirectoryName;
        RalviRio.Controls.MSTextBox edtIndexDirectory;
        RalviRio.Controls.MSLabel lblIndexDirectory;
        RalviRio.Controls.MSLabel lblContentDirectoryName;
        RalviRio.Controls.MSButton btnBrowseContentDirectory;
        RalviRio.Controls.MSTextBox edtContentDirectory;
        RalviRio.Controls.MSLabel lblContentDirectory;
        RalviRio.Controls.MSLabel lblBaseDirectoryName;
        RalviRio.Controls.MSButton btnBrowseBaseDirectory;
        RalviRio.Controls.MSTextBox edtDatabaseDirectory;
        RalviRio.Controls.MSLabel lblDatabaseDirectory;
        ResourceLocalizer localizer;

        public SyncedDirectoriesEditsControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the localizer is created there.
            localizer.Execute(this.GetType().Assembly);
            this.hideControlsForSinglePath = new List<Control>(new Control[] { this.lblContentDirectory, this.edtContentDirectory, this.btnBrowseContentDirectory, this.lblIndexDirectory, this.edtIndexDirectory, this.btnBrowseIndexDirectory });
        }

        /// <summary>
        /// Each text assignment below fires edtDirectoryChanged. Setting the database box first can
        /// derive content and index values, which the next two assignments then overwrite with the
        /// given paths. Those edits clear the follow flags, so the flags are recomputed further
        /// down.
        /// </summary>
        public void Initialize(CreateAttachFileGroupDialogShowKind? showKind, string basePath, string databasePath, string contentPath, string indexPath)
        {
            this.showKind = showKind;
            this.autoCreate = (showKind == null);
            this.basePath = basePath;
            if (this.autoCreate)
            {
                hideControlsForSinglePath.Add(this.lblContentDirectoryName);
                hideControlsForSinglePath.Add(this.lblIndexDirectoryName);
            }

            this.edtDatabaseDirectory.Text = databasePath;
            this.edtContentDirectory.Text = contentPath;
            this.edtIndexDirectory.Text = indexPath;

            // Example: database "D:\fg" and content "D:\fg" set the flag. An empty database path
            // leaves it false even when the content path is empty too.
            copyContentFromDatabase = !String.IsNullOrEmpty(databasePath) && databasePath == contentPath;
            copyIndexFromDatabase = !String.IsNullOrEmpty(databasePath) && databasePath == indexPath;

            ImageListFactory.Validate(true, this.edtDatabaseDirectory, this.edtContentDirectory, this.edtIndexDirectory);

            // In auto-create mode, a box follows the database when its path equals the database
            // path. In Edit mode, it follows when it matches the canonical layout
            // StoragePathBuilder reports.
            if (autoCreate || showKind.Value == CreateAttachFileGroupDialogShowKind.Edit)
            {
                bool multiContent = this.autoCreate ?
                    PathHelper2.PathsAreEqual(contentPath, databasePath) :
                    StoragePathBuilder.IsCanonicalContentPath("FileSystemInternal", contentPath, databasePath);
                bool multiIndex = this.autoCreate ?
                    PathHelper2.PathsAreEqual(indexPath, databasePath) :
                    StoragePathBuilder.IsCanonicalIndexPath("FileSystemInternal", indexPath, databasePath);

                // Unchecking fires CheckedChanged, which hides the separate boxes. Otherwise the
                // checkbox keeps its designer state of checked and is locked, so the separate
                // paths stay visible.
                if (multiContent && multiIndex)
                {
                    this.chkUseSeparateDirectories.Checked = false;
                }
                else
                {
                    this.chkUseSeparateDirectories.Enabled = false;
                }

                // Set after the checkbox change, because SetDirectoriesVisible(false) forces both
                // flags to true.
                buildContentFromDatabase = multiContent || copyContentFromDatabase;
                buildIndexFromDatabase = multiIndex || copyIndexFromDatabase;
            }
            else
            {
                // Create and View kinds start in the single-path view, with both boxes following
                // the database box.
                this.chkUseSeparateDirectories.Checked = false;
                buildContentFromDatabase = true;
                buildIndexFromDatabase = true;
            }

            // Worked at 96 dpi with the designer width of 471: button Left = 471 - 11 - 30 = 430,
            // name labels at 430 - 101 = 329, text boxes 329 - 148 = 181 wide.
            this.btnBrowseBaseDirectory.Left = this.Width - DpiScaler.Apply(11) - this.btnBrowseBaseDirectory.Width;
            this.btnBrowseContentDirectory.Left = this.btnBrowseBaseDirectory.Left;
            this.btnBrowseIndexDirectory.Left = this.btnBrowseBaseDirectory.Left;

            this.lblBaseDirectoryName.Left = this.btnBrowseBaseDirectory.Left - DpiScaler.Apply(101);
            this.lblContentDirectoryName.Left = this.lblBaseDirectoryName.Left;
            this.lblIndexDirectoryName.Left = this.lblBaseDirectoryName.Left;

            this.edtDatabaseDirectory.Width = this.lblBaseDirectoryName.Left - this.edtDatabaseDirectory.Left;
            this.edtContentDirectory.Width = this.edtDatabaseDirectory.Width;
            this.edtIndexDirectory.Width = this.edtDatabaseDirectory.Width;

            if (!autoCreate)
            {
                // Without the name labels, each box extends to 10 scaled pixels before its browse
                // button, e.g. 430 - 148 - 10 = 272.
                int distance = DpiScaler.Apply(10);
                this.lblBaseDirectoryName.Visible = false;
                this.edtDatabaseDirectory.Width = this.btnBrowseBaseDirectory.Left - this.edtDatabaseDirectory.Left - distance;
                this.lblContentDirectoryName.Visible = false;
                this.edtContentDirectory.Width = this.btnBrowseContentDirectory.Left - this.edtContentDirectory.Left - distance;
                this.lblIndexDirectoryName.Visible = false;
                this.edtIndexDirectory.Width = this.btnBrowseIndexDirectory.Left - this.edtIndexDirectory.Left - distance;

                this.chkUseSeparateDirectories.Text = StringResources.UseDifferentDirectories;

                // The View kind makes every path read-only and disables every browse button.
                this.edtDatabaseDirectory.ReadOnly = (showKind == CreateAttachFileGroupDialogShowKind.View);
                this.edtContentDirectory.ReadOnly = (showKind == CreateAttachFileGroupDialogShowKind.View);
                this.edtIndexDirectory.ReadOnly = (showKind == CreateAttachFileGroupDialogShowKind.View);

                this.btnBrowseBaseDirectory.Enabled = (showKind != CreateAttachFileGroupDialogShowKind.View);
                this.btnBrowseContentDirectory.Enabled = (showKind != CreateAttachFileGroupDialogShowKind.View);
                this.btnBrowseIndexDirectory.Enabled = (showKind != CreateAttachFileGroupDialogShowKind.View);
            }
            else
            {
                this.chkUseSeparateDirectories.Text = StringResources.UseDifferentBaseDirectories;
            }

            SetDatabaseLabelText();
            // Restored here because the text assignments above went through edtDirectoryChanged
            // and cleared it.
            buildDirectoriesFromName = true;
        }

        ///<summary>Builds the directory boxes from the file group name. Only has an effect as long as the directory boxes have not been edited.</summary>
        public string FileGroupName
        {
            set
            {
                // Only Create mode outside auto-create builds paths from the name, and only until
                // a box has been edited.
                if (!buildDirectoriesFromName || autoCreate || showKind.Value != CreateAttachFileGroupDialogShowKind.Create)
                {
                    return;
                }

                // Content and index are written explicitly below, so edtDirectoryChanged must skip
                // its resync. Because of that early return it also raises no SettingsChanged. The
                // finally block resets the flag even if a path builder throws.
                buildingFromName = true;

                try
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        this.edtDatabaseDirectory.Text = CreateAttachFileGroupDialog.GetStandardDatabasePath(this.basePath, value);
                        this.edtContentDirectory.Text = StoragePathBuilder.ContentPathFromBasePath("FileSystemInternal", this.edtDatabaseDirectory.Text);
                        this.edtIndexDirectory.Text = StoragePathBuilder.IndexPathFromBasePath("FileSystemInternal", this.edtDatabaseDirectory.Text);
                    }
                    else
                    {
                        this.edtDatabaseDirectory.Text = "";
                        this.edtContentDirectory.Text = "";
                        this.edtIndexDirectory.Text = "";
                    }
                }
                finally
                {
                    buildingFromName = false;
                }
            }
        }

        public string DatabasePath
        {
            get
            {
                return this.edtDatabaseDirectory.TextNormalized;
            }
        }

        public string ContentPath
        {
            get
            {
                return this.edtContentDirectory.TextNormalized;
            }
        }

        public string IndexPath
        {
            get
            {
                return this.edtIndexDirectory.TextNormalized;
            }
        }

        /// <summary>
        /// True only when all three paths are non-empty. Hidden boxes still count, since they are
        /// filled from the database path.
        /// </summary>
        public bool Accepting()
        {
            return (!String.IsNullOrEmpty(this.DatabasePath)) &&
                (!String.IsNullOrEmpty(this.ContentPath)) &&
                (!String.IsNullOrEmpty(this.IndexPath));
        }

        public string DoFinalCheck()
        {
            // The extra logical check passed to ValidateFolder applies only to the Create kind
            // outside auto-create.
            bool logicalCheck = (!autoCreate && showKind.Value == CreateAttachFileGroupDialogShowKind.Create);
            System.Text.StringBuilder errorMessage = new System.Text.StringBuilder();
            string message = null;

            if ((message = CreateAttachFileGroupBaseControl.ValidateFolder(this.edtDatabaseDirectory, true, logicalCheck)) != null)
            {
                errorMessage.AppendLine(message);
            }

            // Content and index are validated on their own only when separate directories are in
            // use. Otherwise they go through ImageListFactory.Validate.
            if (this.chkUseSeparateDirectories.Checked)
            {
                if ((message = CreateAttachFileGroupBaseControl.ValidateFolder(this.edtContentDirectory, true, logicalCheck)) != null)
                {
                    errorMessage.AppendLine(message);
                }

                if ((message = CreateAttachFileGroupBaseControl.ValidateFolder(this.edtIndexDirectory, true, logicalCheck)) != null)
                {
                    errorMessage.AppendLine(message);
                }
            }
            else
            {
                ImageListFactory.Validate(true, this.edtContentDirectory, this.edtIndexDirectory);
            }

            // Each failure message sits on its own line. Null means every check passed.
            return errorMessage.Length > 0 ? errorMessage.ToString() : null;
        }

        /// <summary>
        /// forceSync overrides the follow flags. It is used when the single-path view must mirror
        /// the database box whatever the user typed earlier.
        /// </summary>
        void FillContentAndIndexFromDatabase(bool forceSync = false)
        {
            buildingFromDatabase = true;

            try
            {
                string databasePath = this.edtDatabaseDirectory.TextNormalized;

                // An empty database path clears every following box, so no stale derived path is
                // left behind.
                if (String.IsNullOrEmpty(databasePath))
                {
                    if (forceSync || this.buildContentFromDatabase)
                    {
                        this.edtContentDirectory.Text = "";
                    }

                    if (forceSync || this.buildIndexFromDatabase)
                    {
                        this.edtIndexDirectory.Text = "";
                    }

                    return;
                }
                // Do not set path to content box if path contains invalid characters
                else if (databasePath.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
                {
                    return;
                }

                if (forceSync || this.buildContentFromDatabase)
                {
                    // Example: outside auto-create with copyContentFromDatabase false, the content
                    // box gets StoragePathBuilder's content path under the database path.
                    // Otherwise it gets the database path unchanged.
                    this.edtContentDirectory.Text = (!autoCreate && !copyContentFromDatabase) ? StoragePathBuilder.ContentPathFromBasePath("FileSystemInternal", databasePath) : databasePath;
                }

                if (forceSync || this.buildIndexFromDatabase)
                {
                    this.edtIndexDirectory.Text = (!autoCreate && !copyIndexFromDatabase) ? StoragePathBuilder.IndexPathFromBasePath("FileSystemInternal", databasePath) : databasePath;
                }
            }
            finally
            {
                buildingFromDatabase = false;
            }
        }

        void SetDatabaseLabelText()
        {
            this.lblDatabaseDirectory.Text = this.chkUseSeparateDirectories.Checked ? StringResources.BaseDirectory : StringResources.BaseDirectorySimple;
        }

        /// <summary>
        /// Hiding the separate boxes resets both follow flags and refills them, so hidden values
        /// always track the database path. The label text changes with the checkbox state.
        /// </summary>
        void SetDirectoriesVisible(bool visible)
        {
            foreach (Control control in this.hideControlsForSinglePath)
            {
                control.Visible = visible;
            }
            if (!visible)
            {
                this.buildContentFromDatabase = true;
                this.buildIndexFromDatabase = true;
                FillContentAndIndexFromDatabase();
            }
            SetDatabaseLabelText();
        }

        void SyncDirectoryBoxes()
        {
            // When unchecked, the sync is forced. When checked, only boxes still following the
            // database are refreshed.
            FillContentAndIndexFromDatabase(!this.chkUseSeparateDirectories.Checked);
        }

        private void chkUseSeparateDirectories_CheckedChanged(object sender, EventArgs e)
        {
            SetDirectoriesVisible(chkUseSeparateDirectories.Checked);
        }

        private bool BrowseForFolder(string title, RalviRio.Controls.MSTextBox edtDirectory)
        {
            // The folder browser is asked to confirm creation only in Create mode outside
            // auto-create. A chosen path is written to the box, which fires edtDirectoryChanged
            // just as typing does. A cancelled dialog returns null and leaves the box as it was.
            bool confirmCreation = (!this.autoCreate && this.showKind.Value == CreateAttachFileGroupDialogShowKind.Create);
            string newPath = ServerFolderBrowserDialog.ShowDialog(this, title, confirmCreation, edtDirectory.TextNormalized);

            if (newPath != null)
            {
                edtDirectory.Text = newPath;
                return true;
            }
            return false;
        }

        private void btnBrowseBaseDirectory_Click(object sender, EventArgs e)
        {
            // The label text, without its colons, serves as the browse dialog title.
            BrowseForFolder(this.lblDatabaseDirectory.Text.Trim(':'), this.edtDatabaseDirectory);
        }

        private void btnBrowseContentDirectory_Click(object sender, EventArgs e)
        {
            BrowseForFolder(this.lblContentDirectory.Text.Trim(':'), this.edtContentDirectory);
        }

        private void btnBrowseIndexDirectory_Click(object sender, EventArgs e)
        {
            BrowseForFolder(this.lblIndexDirectory.Text.Trim(':'), this.edtIndexDirectory);
        }

        /// <summary>
        /// A user edit of the content or index box stops that box following the database. An edit
        /// of the database box re-derives the others. Any change other than a name build ends name
        /// building and raises SettingsChanged.
        /// </summary>
        private void edtDirectoryChanged(object sender, EventArgs e)
        {
            if (buildingFromName)
            {
                return;
            }
            buildDirectoriesFromName = false;
            if (!buildingFromDatabase)
            {
                if (sender == edtContentDirectory)
                {
                    this.buildContentFromDatabase = false;
                }
                if (sender == this.edtIndexDirectory)
                {
                    this.buildIndexFromDatabase = false;
                }
                if (sender == this.edtDatabaseDirectory)
                {
                    SyncDirectoryBoxes();
                }
            }
            RaiseSettingsChanged();
        }

        public event EventHandler SettingsChanged;

        void RaiseSettingsChanged()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Control characters pass so that editing keys keep working. A printable character found
        /// in Path.GetInvalidPathChars is swallowed. Text that arrives by other means is handled by
        /// the check in FillContentAndIndexFromDatabase.
        /// </summary>
        private void edtDirectory_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Char.IsControl(e.KeyChar))
            {
                return;
            }

            string keyString = e.KeyChar.ToString();
            if (keyString.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
            {
                e.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the localizer.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The checkbox starts checked, so when Initialize unchecks it,
        /// CheckedChanged fires. The localizer's BeginInit and EndInit bracket the property and
        /// resource names it is given.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.chkUseSeparateDirectories = new RalviRio.Controls.MSCheckBox();
            this.btnBrowseIndexDirectory = new RalviRio.Controls.MSButton();
            this.lblIndexDirectoryName = new RalviRio.Controls.MSLabel();
            this.edtIndexDirectory = new RalviRio.Controls.MSTextBox();
            this.lblIndexDirectory = new RalviRio.Controls.MSLabel();
            this.lblContentDirectoryName = new RalviRio.Controls.MSLabel();
            this.btnBrowseContentDirectory = new RalviRio.Controls.MSButton();
            this.edtContentDirectory = new RalviRio.Controls.MSTextBox();
            this.lblContentDirectory = new RalviRio.Controls.MSLabel();
            this.lblBaseDirectoryName = new RalviRio.Controls.MSLabel();
            this.btnBrowseBaseDirectory = new RalviRio.Controls.MSButton();
            this.edtDatabaseDirectory = new RalviRio.Controls.MSTextBox();
            this.lblDatabaseDirectory = new RalviRio.Controls.MSLabel();
            this.localizer = new ResourceLocalizer(this.components);
            ((ISupportInitialize)this.localizer).BeginInit();
            this.SuspendLayout();
            //
            // chkUseSeparateDirectories
            //
            this.chkUseSeparateDirectories.AutoSize = true;
            this.chkUseSeparateDirectories.Checked = true;
            this.chkUseSeparateDirectories.CheckState = CheckState.Checked;
            this.chkUseSeparateDirectories.Location = new Point(4, 3);
            this.chkUseSeparateDirectories.Name = "chkUseSeparateDirectories";
            this.localizer.SetPropertyName(this.chkUseSeparateDirectories, "");
            this.localizer.SetResourceName(this.chkUseSeparateDirectories, "");
            this.chkUseSeparateDirectories.Size = new Size(127, 17);
            this.chkUseSeparateDirectories.TabIndex = 1;
            this.chkUseSeparateDirectories.Text = "[use separate paths]";
            this.chkUseSeparateDirectories.UseVisualStyleBackColor = true;
            this.chkUseSeparateDirectories.CheckedChanged += new EventHandler(this.chkUseSeparateDirectories_CheckedChanged);
            //
            // btnBrowseIndexDirectory
            //
            this.btnBrowseIndexDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowseIndexDirectory.Location = new Point(430, 82);
            this.btnBrowseIndexDirectory.Name = "btnBrowseIndexDirectory";
            this.localizer.SetPropertyName(this.btnBrowseIndexDirectory, "");
            this.localizer.SetResourceName(this.btnBrowseIndexDirectory, "");
            this.btnBrowseIndexDirectory.Size = new Size(30, 23);
            this.btnBrowseIndexDirectory.TabIndex = 7;
            this.btnBrowseIndexDirectory.Text = "...";
            this.btnBrowseIndexDirectory.Click += new EventHandler(this.btnBrowseIndexDirectory_Click);
            //
            // lblIndexDirectoryName
            //
            this.lblIndexDirectoryName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblIndexDirectoryName.AutoSize = true;
            this.lblIndexDirectoryName.Location = new Point(329, 87);
            this.lblIndexDirectoryName.Name = "lblIndexDirectoryName";
            this.localizer.SetPropertyName(this.lblIndexDirectoryName, "");
            this.localizer.SetResourceName(this.lblIndexDirectoryName, "");
            this.lblIndexDirectoryName.Size = new Size(86, 13);
            this.lblIndexDirectoryName.TabIndex = 50;
            this.lblIndexDirectoryName.Text = "\\<Name>\\Index";
            //
            // edtIndexDirectory
            //
            this.edtIndexDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtIndexDirectory.Location = new Point(148, 84);
            this.edtIndexDirectory.Name = "edtIndexDirectory";
            this.localizer.SetPropertyName(this.edtIndexDirectory, "");
            this.localizer.SetResourceName(this.edtIndexDirectory, "");
            this.edtIndexDirectory.Size = new Size(178, 21);
            this.edtIndexDirectory.TabIndex = 6;
            this.edtIndexDirectory.TextChanged += new EventHandler(this.edtDirectoryChanged);
            this.edtIndexDirectory.KeyPress += new KeyPressEventHandler(this.edtDirectory_KeyPress);
            //
            // lblIndexDirectory
            //
            this.lblIndexDirectory.AutoSize = true;
            this.lblIndexDirectory.Location = new Point(21, 87);
            this.lblIndexDirectory.Name = "lblIndexDirectory";
            this.localizer.SetPropertyName(this.lblIndexDirectory, "");
            this.localizer.SetResourceName(this.lblIndexDirectory, "IndexDirectory");
            this.lblIndexDirectory.Size = new Size(95, 13);
            this.lblIndexDirectory.TabIndex = 49;
            //
            // lblContentDirectoryName
            //
            this.lblContentDirectoryName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblContentDirectoryName.AutoSize = true;
            this.lblContentDirectoryName.Location = new Point(329, 60);
            this.lblContentDirectoryName.Name = "lblContentDirectoryName";
            this.localizer.SetPropertyName(this.lblContentDirectoryName, "");
            this.localizer.SetResourceName(this.lblContentDirectoryName, "");
            this.lblContentDirectoryName.Size = new Size(97, 13);
            this.lblContentDirectoryName.TabIndex = 48;
            this.lblContentDirectoryName.Text = "\\<Name>\\Content";
            //
            // btnBrowseContentDirectory
            //
            this.btnBrowseContentDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowseContentDirectory.Location = new Point(430, 56);
            this.btnBrowseContentDirectory.Name = "btnBrowseContentDirectory";
            this.localizer.SetPropertyName(this.btnBrowseContentDirectory, "");
            this.localizer.SetResourceName(this.btnBrowseContentDirectory, "");
            this.btnBrowseContentDirectory.Size = new Size(30, 23);
            this.btnBrowseContentDirectory.TabIndex = 5;
            this.btnBrowseContentDirectory.Text = "...";
            this.btnBrowseContentDirectory.Click += new EventHandler(this.btnBrowseContentDirectory_Click);
            //
            // edtContentDirectory
            //
            this.edtContentDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtContentDirectory.Location = new Point(148, 57);
            this.edtContentDirectory.Name = "edtContentDirectory";
            this.localizer.SetPropertyName(this.edtContentDirectory, "");
            this.localizer.SetResourceName(this.edtContentDirectory, "");
            this.edtContentDirectory.Size = new Size(178, 21);
            this.edtContentDirectory.TabIndex = 4;
            this.edtContentDirectory.TextChanged += new EventHandler(this.edtDirectoryChanged);
            this.edtContentDirectory.KeyPress += new KeyPressEventHandler(this.edtDirectory_KeyPress);
            //
            // lblContentDirectory
            //
            this.lblContentDirectory.AutoSize = true;
            this.lblContentDirectory.Location = new Point(21, 60);
            this.lblContentDirectory.Name = "lblContentDirectory";
            this.localizer.SetPropertyName(this.lblContentDirectory, "");
            this.localizer.SetResourceName(this.lblContentDirectory, "ContentDirectory");
            this.lblContentDirectory.Size = new Size(106, 13);
            this.lblContentDirectory.TabIndex = 47;
            //
            // lblBaseDirectoryName
            //
            this.lblBaseDirectoryName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblBaseDirectoryName.AutoSize = true;
            this.lblBaseDirectoryName.Location = new Point(329, 33);
            this.lblBaseDirectoryName.Name = "lblBaseDirectoryName";
            this.localizer.SetPropertyName(this.lblBaseDirectoryName, "");
            this.localizer.SetResourceName(this.lblBaseDirectoryName, "");
            this.lblBaseDirectoryName.Size = new Size(54, 13);
            this.lblBaseDirectoryName.TabIndex = 46;
            this.lblBaseDirectoryName.Text = "\\<Name>";
            //
            // btnBrowseBaseDirectory
            //
            this.btnBrowseBaseDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowseBaseDirectory.Location = new Point(430, 29);
            this.btnBrowseBaseDirectory.Name = "btnBrowseBaseDirectory";
            this.localizer.SetPropertyName(this.btnBrowseBaseDirectory, "");
            this.localizer.SetResourceName(this.btnBrowseBaseDirectory, "");
            this.btnBrowseBaseDirectory.Size = new Size(30, 23);
            this.btnBrowseBaseDirectory.TabIndex = 3;
            this.btnBrowseBaseDirectory.Text = "...";
            this.btnBrowseBaseDirectory.Click += new EventHandler(this.btnBrowseBaseDirectory_Click);
            //
            // edtDatabaseDirectory
            //
            this.edtDatabaseDirectory.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.edtDatabaseDirectory.Location = new Point(148, 30);
            this.edtDatabaseDirectory.Name = "edtDatabaseDirectory";
            this.localizer.SetPropertyName(this.edtDatabaseDirectory, "");
            this.localizer.SetResourceName(this.edtDatabaseDirectory, "");
            this.edtDatabaseDirectory.Size = new Size(178, 21);
            this.edtDatabaseDirectory.TabIndex = 2;
            this.edtDatabaseDirectory.TextChanged += new EventHandler(this.edtDirectoryChanged);
            this.edtDatabaseDirectory.KeyPress += new KeyPressEventHandler(this.edtDirectory_KeyPress);
            //
            // lblDatabaseDirectory
            //
            this.lblDatabaseDirectory.AutoSize = true;
            this.lblDatabaseDirectory.Location = new Point(21, 33);
            this.lblDatabaseDirectory.Name = "lblDatabaseDirectory";
            this.localizer.SetPropertyName(this.lblDatabaseDirectory, "");
            this.localizer.SetResourceName(this.lblDatabaseDirectory, "");
            this.lblDatabaseDirectory.Size = new Size(82, 13);
            this.lblDatabaseDirectory.TabIndex = 45;
            this.lblDatabaseDirectory.Text = "[BaseDirectory]";
            //
            // localizer
            //
            this.localizer.ResourcePrefix = "CAFGDialogPage4B_";
            this.localizer.ResourceSource = "RalviRio.Client.CreateAttachFilegroup.UI";
            //
            // SyncedDirectoriesEditsControl
            //
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.chkUseSeparateDirectories);
            this.Controls.Add(this.btnBrowseIndexDirectory);
            this.Controls.Add(this.lblIndexDirectoryName);
            this.Controls.Add(this.edtIndexDirectory);
            this.Controls.Add(this.lblIndexDirectory);
            this.Controls.Add(this.lblContentDirectoryName);
            this.Controls.Add(this.btnBrowseContentDirectory);
            this.Controls.Add(this.edtContentDirectory);
            this.Controls.Add(this.lblContentDirectory);
            this.Controls.Add(this.lblBaseDirectoryName);
            this.Controls.Add(this.btnBrowseBaseDirectory);
            this.Controls.Add(this.edtDatabaseDirectory);
            this.Controls.Add(this.lblDatabaseDirectory);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "SyncedDirectoriesEditsControl";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new Size(471, 115);
            ((ISupportInitialize)this.localizer).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
