namespace RalviRio.Client.Profiles
{
    public partial class SeaMonkeyImportProfileEditor
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmbProfile = new RalviRio.Controls.MSComboBox();
            this.lblProfile = new RalviRio.Controls.MSLabel();
            this.localizer = new ResourceLocalizer(this.components);
            this.btnBrowse = new RalviRio.Controls.MSButton();
            LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // cmbProfile
            // 
            this.cmbProfile.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cmbProfile.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.cmbProfile.DropDownWidth = 206;
            this.cmbProfile.Location = new System.Drawing.Point(85, 1);
            this.cmbProfile.Name = "cmbProfile";
            this.localizer.SetPropertyName(this.cmbProfile, "");
            this.localizer.SetResourceName(this.cmbProfile, "");
            this.cmbProfile.Size = new System.Drawing.Size(206, 21);
            this.cmbProfile.TabIndex = 0;
            this.cmbProfile.SelectedIndexChanged += new System.EventHandler(this.cmbProfile_SelectedIndexChanged);
            // 
            // lblProfile
            // 
            this.lblProfile.AutoSize = true;
            this.lblProfile.Location = new System.Drawing.Point(0, 4);
            this.lblProfile.Name = "lblProfile";
            this.localizer.SetPropertyName(this.lblProfile, "");
            this.localizer.SetResourceName(this.lblProfile, "Profile");
            this.lblProfile.Size = new System.Drawing.Size(53, 13);
            this.lblProfile.TabIndex = 26;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "SeaMonkeyImportProfileEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // btnBrowse
            // 
            this.btnBrowse.BackColor = System.Drawing.SystemColors.Control;
            this.btnBrowse.Location = new System.Drawing.Point(300, 0);
            this.btnBrowse.Name = "btnBrowse";
            this.localizer.SetPropertyName(this.btnBrowse, "");
            this.localizer.SetResourceName(this.btnBrowse, "Browse");
            this.btnBrowse.Size = new System.Drawing.Size(80, 23);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // localizedComponent
            // 
            this.localizer.SetPropertyName(localizedComponent, "");
            this.localizer.SetResourceName(localizedComponent, "");
            // 
            // SeaMonkeyImportProfileEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblProfile);
            this.Controls.Add(this.cmbProfile);
            this.Name = "SeaMonkeyImportProfileEditor";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 30);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private RalviRio.Controls.MSComboBox cmbProfile;
        private RalviRio.Controls.MSLabel lblProfile;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSButton btnBrowse;
    }
}
